using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Holds the attached property that marks a view or tab with the cognitive service it shows.
    /// </summary>
    public static class ServiceTypeData
    {
        /// <summary>
        /// The <see cref="ServiceType"/> of a view. It holds nothing until set.
        /// </summary>
        public static readonly BindableProperty ServiceTypeProperty =
            BindableProperty.CreateAttached("ServiceType", typeof(object), typeof(ServiceTypeData), null);
    }
}
