using System;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A course a single user has passed, and when.
    /// </summary>
    public class GetSingleUserPassDatesResult
    {
        /// <summary>Single id.</summary>
        public int SingleId { get; set; }

        /// <summary>Product id.</summary>
        public int ProductId { get; set; }

        /// <summary>Pass date.</summary>
        public DateTime PassDate { get; set; }
    }
}
