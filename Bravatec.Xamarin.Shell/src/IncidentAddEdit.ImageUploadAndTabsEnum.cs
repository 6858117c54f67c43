/*
 * Lets the user attach a photo to an incident, either taken with the rear camera or picked from
 * the gallery, and passes the resulting file to HandleImageUpload. The button handler logs the
 * tap, offers the available sources, initializes the media plugin, checks support (and, for the
 * camera, permission) and then hands the file on. The private Tabs enum names the sections of the
 * incident form.
 */
using System;
using Bravatec.Xamarin.Forms.Menu;
using System.Net.Http;
using System.IO;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Geolocator;
using FFImageLoading.Forms;
using Bravatec.Xamarin.Forms.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;


namespace Bravatec.Xamarin.Shell
{
    public partial class IncidentAddEdit : MenuContainerPage
    {
        async void Image_Upload_Button_Clicked(object sender, EventArgs e)
        {
            DataManager.RecordActivity((int)DataManager.ActivityTypes.ButtonNavigation, "Incidents - Add Edit - Upload Image Button");
            var availableActions = new string[] { "Camera", "Gallery" };

            // Windows platforms are offered only Gallery, so the Camera case cannot be reached
            // there.
            if ((Device.OS == TargetPlatform.WinPhone) || (Device.OS == TargetPlatform.Windows))
            {
                availableActions = new string[] { "Gallery" };
            }
            // The sheet returns the tapped label; "Cancel" or a dismissal matches no case, so
            // nothing further happens.
            var action = await DisplayActionSheet("Upload Image", "Cancel", null, availableActions);
            switch (action)
            {
                case "Camera":
                    // Initialization is awaited before the capability flags are read, so the
                    // checks below reflect the device.
                    await Plugin.Media.CrossMedia.Current.Initialize();

                    if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                    {
                        await DisplayAlert("Error", "Cannot access device camera", "Close");
                        return;
                    }

                    // Permission is requested only when not already granted; if the platform asks
                    // for a rationale, the notice is shown before the system prompt.
                    var cameraPermissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
                    if (cameraPermissionStatus != PermissionStatus.Granted)
                    {
                        if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Camera))
                        {
                            await DisplayAlert("Notice", "This app requires access to your camera. Please allow this permission in your settings.", "OK");
                        }

                        var resultsCamera = await CrossPermissions.Current.RequestPermissionsAsync(new Permission[] { Permission.Camera });
                        // The request's result replaces the earlier status, so the check below
                        // sees the user's answer.
                        cameraPermissionStatus = resultsCamera[Permission.Camera];
                    }

                    // A denial shows the notice and takes no photo.
                    if (cameraPermissionStatus != PermissionStatus.Granted)
                    {
                        await DisplayAlert("Notice", "This app requires access to your camera. Please allow this permission in your settings.", "OK");
                    }
                    else
                    {
                        // Quality 25 on the plugin's 0–100 scale keeps uploads small; the photo is
                        // also saved to the device album under "incidents".
                        var file = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                        {
                            DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Rear,
                            CompressionQuality = 25,
                            SaveToAlbum = true,
                            PhotoSize = Plugin.Media.Abstractions.PhotoSize.Custom,
                            Directory = "incidents"
                        });
                        this.HandleImageUpload(file);
                    }

                    break;
                case "Gallery":
                    await Plugin.Media.CrossMedia.Current.Initialize();

                    if (!Plugin.Media.CrossMedia.Current.IsPickPhotoSupported)
                    {
                        await DisplayAlert("Notice", "Photo picking is not supported on your device.", "Close");
                    }
                    else
                    {
                        // The gallery path uses the same compression but runs no permission check
                        // of its own.
                        var file = await CrossMedia.Current.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions
                        {
                            CompressionQuality = 25,
                            PhotoSize = Plugin.Media.Abstractions.PhotoSize.Custom
                        });
                        this.HandleImageUpload(file);
                    }
                    break;
            }
        }

        /// <summary>
        /// Members take the default values in declaration order, from General = 0 to Other = 13.
        /// </summary>
        private enum Tabs
        {
            General,
            Description,
            Details,
            VisitDetails,
            InjuredParty,
            OffendingParty,
            Injuries,
            Witnesses,
            ComplaintDetails,
            Guest,
            Pub,
            FollowUp,
            Documents,
            Other
        }

    }
}
