using System;

namespace Bravatec.Xamarin.Shell
{
    public class ListDataItem
    {
        public string Key { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// Whole numbers are shown as they are, other numbers as a percentage and booleans as Yes/No
        /// </summary>
        public string ValueFormatted
        {
            get
            {
                if (Value == null) return "";

                double NumberValue;
                if (double.TryParse(Value, out NumberValue))
                {
                    // Whole numbers other than 1 are shown unchanged; 1 and fractions are read as
                    // ratios, so "0.25" becomes "25%" and "1" becomes "100%".
                    if (NumberValue % 1 == 0 && NumberValue != 1) return Value;
                    // Rounds to three decimals after scaling, so "0.123456" gives "12.346%".
                    return Math.Round(NumberValue * 100, 3) + "%";
                }

                bool BoolValue;
                if (bool.TryParse(Value, out BoolValue)) return BoolValue ? "Yes" : "No";

                return Value;
            }
        }
    }
}
