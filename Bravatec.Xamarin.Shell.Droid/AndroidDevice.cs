using System;
using System.IO;
using System.Net.Http;
using Android.Content;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;

[assembly: Dependency(typeof(Bravatec.Xamarin.Shell.Droid.AndroidDevice))]

namespace Bravatec.Xamarin.Shell.Droid
{
    /// <summary>
    /// The Android device's own services: the screen's size, the gallery and downloads folders, and the
    /// notification count on the app's icon (kept with the app's settings, as the launcher keeps it).
    /// </summary>
    public class AndroidDevice : IDevice
    {
        #region Fields
        private const string s_BadgeCountKey = "BadgeCount";
        private static readonly HttpClient hc_Client = new HttpClient();
        #endregion

        #region Screen
        /// <summary>
        /// The screen's height, in Xamarin.Forms units.
        /// </summary>
        public double GetHeight()
        {
            return Device.Info.ScaledScreenSize.Height;
        }

        /// <summary>
        /// The screen's width, in Xamarin.Forms units.
        /// </summary>
        public double GetWidth()
        {
            return Device.Info.ScaledScreenSize.Width;
        }
        #endregion

        #region Storage
        /// <summary>
        /// The downloads folder, where downloaded media go.
        /// </summary>
        public string GetLocalGalleryPath()
        {
            return Android.App.Application.Context.GetExternalFilesDir(Android.OS.Environment.DirectoryDownloads).AbsolutePath;
        }

        /// <summary>
        /// Saves the image (from an address, a file or a stream) as a new file in the pictures folder.
        /// </summary>
        public void SaveImageSourceToDevice(ImageSource imageSource)
        {
            byte[] ba_Image;
            string s_Extension = "";
            if (imageSource is UriImageSource)
            {
                Uri u_Image = ((UriImageSource)imageSource).Uri;
                ba_Image = hc_Client.GetByteArrayAsync(u_Image).GetAwaiter().GetResult();
                s_Extension = Path.GetExtension(u_Image.AbsolutePath);
            }
            else if (imageSource is FileImageSource)
            {
                string s_File = ((FileImageSource)imageSource).File;
                ba_Image = File.ReadAllBytes(s_File);
                s_Extension = Path.GetExtension(s_File);
            }
            else if (imageSource is StreamImageSource)
            {
                using (Stream st_Image = ((IStreamImageSource)imageSource).GetStreamAsync().GetAwaiter().GetResult())
                using (MemoryStream ms_Image = new MemoryStream())
                {
                    st_Image.CopyTo(ms_Image);
                    ba_Image = ms_Image.ToArray();
                }
            }
            else
            {
                throw new NotSupportedException("The image has no source to save.");
            }
            string s_Folder = Android.App.Application.Context.GetExternalFilesDir(Android.OS.Environment.DirectoryPictures).AbsolutePath;
            File.WriteAllBytes(Path.Combine(s_Folder, "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmssfff") + (string.IsNullOrEmpty(s_Extension) ? ".png" : s_Extension)), ba_Image);
        }
        #endregion

        #region Badge
        /// <summary>
        /// Shows the count on the app's icon (null or 0 clears it).
        /// </summary>
        public void SetNotificationBadgeCount(int? count)
        {
            Badge().Edit().PutString(s_BadgeCountKey, (count ?? 0).ToString()).Commit();
        }

        /// <summary>
        /// The count on the app's icon.
        /// </summary>
        public int? GetNotificationBadgeCount()
        {
            return int.Parse(Badge().GetString(s_BadgeCountKey, "0"));
        }

        private static ISharedPreferences Badge()
        {
            return Android.App.Application.Context.GetSharedPreferences("BRAVATECBadge", FileCreationMode.Private);
        }
        #endregion
    }
}
