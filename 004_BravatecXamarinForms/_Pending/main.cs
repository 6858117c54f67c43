// Placeholders for the data rows that the contracts branch writes; deleted when it is merged.
using System.Collections.Generic;

namespace Bravatec.Xamarin.Forms
{
    public class MultiUser
    {
        public int MultiUserId { get; set; }
        public string UserName { get; set; }
    }

    public class MultiUserExtended : MultiUser
    {
        public List<Generic_Configuration> GenericConfigMultiLevel { get; set; }
    }

    public class Single
    {
        public int SingleId { get; set; }
        public string UserName { get; set; }
    }

    public class Generic_Configuration
    {
        public int Generic_Configuration_Key_Id { get; set; }
        public string Value { get; set; }
    }

    public class ValidProduct { }
    public class Generic_Dependency { }
    public class NotificationBubble { }
    public class EventBooking { }
    public delegate bool BooleanDelegate();
}
