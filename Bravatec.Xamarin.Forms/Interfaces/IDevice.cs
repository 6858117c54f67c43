using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// The device's own services, got from the DependencyService; each platform implements it.
    /// </summary>
    public interface IDevice
    {
        /// <summary>
        /// The screen's height.
        /// </summary>
        double GetHeight();

        /// <summary>
        /// The screen's width.
        /// </summary>
        double GetWidth();

        /// <summary>
        /// The path of the folder that downloads and saved media go to.
        /// </summary>
        string GetLocalGalleryPath();

        /// <summary>
        /// Saves the image to the device's gallery.
        /// </summary>
        void SaveImageSourceToDevice(ImageSource imageSource);

        /// <summary>
        /// Shows the count on the app's icon (0 clears it).
        /// </summary>
        void SetNotificationBadgeCount(int? count);

        /// <summary>
        /// The count shown on the app's icon, or null where the device can't read it.
        /// </summary>
        int? GetNotificationBadgeCount();
    }
}
