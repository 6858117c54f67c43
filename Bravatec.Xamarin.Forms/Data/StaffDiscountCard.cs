namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A user's staff discount card.
    /// </summary>
    public class StaffDiscountCard
    {
        /// <summary>Id.</summary>
        public int Id { get; set; }

        /// <summary>Card type.</summary>
        public string Card_Type { get; set; }

        /// <summary>Discount card number.</summary>
        public string Discount_Card_Number { get; set; }

        /// <summary>The stored image of the card.</summary>
        public int? Cloud_Object_Id { get; set; }
    }
}
