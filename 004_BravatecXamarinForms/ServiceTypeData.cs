using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Holds the attached property that marks a view or tab with the cognitive service it shows.
    /// </summary>
    public static class ServiceTypeData
    {
        /// <summary>
        /// The service type of a view; callers store and read the shell's ServiceType values. It holds
        /// nothing until set.
        /// </summary>
        public static readonly BindableProperty ServiceTypeProperty =
            BindableProperty.CreateAttached("ServiceType", typeof(object), typeof(ServiceTypeData), null);
    }
}
