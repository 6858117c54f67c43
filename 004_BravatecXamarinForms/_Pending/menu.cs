// Stand-in: placeholders for the members the menu uses of types other helpers write
// (Options, DataManager, data contracts, BooleanDelegate). Deleted at merge.
using System.Collections.Generic;

namespace Bravatec.Xamarin.Forms
{
    public class DataManager
    {
        public MultiUserExtended MultiUser { get; set; }
    }

    public class MultiUserExtended
    {
        public List<Generic_Configuration> GenericConfigMultiLevel { get; set; }
    }

    public class Generic_Configuration
    {
        public int Generic_Configuration_Key_Id { get; set; }
        public string Value { get; set; }
    }

    public class NotificationBubble
    {
    }

    public class EventBooking
    {
    }

    public delegate bool BooleanDelegate();
}
