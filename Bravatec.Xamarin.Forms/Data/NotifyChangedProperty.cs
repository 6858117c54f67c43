using System.ComponentModel;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Base of bindable data objects: raises PropertyChanged when a subclass reports a change.
    /// </summary>
    public class NotifyChangedProperty : INotifyPropertyChanged
    {
        /// <summary>Raised when a property changes.</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Reports that the named property has changed.</summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
