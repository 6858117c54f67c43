/*
 * Carries the network status before and after a change, as two settable strings, to event
 * handlers.
 */
namespace Bravatec.Xamarin.Shell
{
    using System;
    using global::Xamarin.Forms;
    using Bravatec.Xamarin.Forms;
    using Bravatec.Xamarin.Forms.Service;

    public class NetworkStatusChangeEventArgs : EventArgs
    {
        public string OldStatus { get; set; }
        public string NewStatus { get; set; }
    }
}
