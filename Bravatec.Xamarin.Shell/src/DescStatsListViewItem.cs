/*
 * Turns one person's hierarchy stats into a four-segment bar with its name text and item colours.
 * Assigning Mode reorders the four percentages and their matching colours so that the chosen
 * category comes first. The Col*Width and Col*Colour getters then read those cached values for
 * each segment. Until Mode is first set, all four values stay 0.0, so every segment has zero
 * width.
 */
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Shell;

namespace Bravatec.Xamarin.Shell
{
    public class DescStatsListViewItem : MIRIVOMobileHierarchyStatsQueryResult
    {
        /// <summary>
        /// Backing field for Mode, read only by CalcValsAndColours to pick which percentage goes
        /// first.
        /// </summary>
        private StatsDescendants.DrawMode dm_Mode;

        public StatsDescendants.DrawMode Mode
        {
            get
            {
                return dm_Mode;
            }

            set
            {
                dm_Mode = value;
                // The percentages are copied at this point, so later changes to them show only
                // after Mode is assigned again.
                CalcValsAndColours();
            }
        }

        //data item colours
        public Color TextColour { get; set; }

        public Color BackgroundColour { get; set; }

        public Color DividerColour { get; set; }

        public string NameText
        {
            get { return this.Firstname + " " + this.Surname; }
        }

        /// <summary>
        /// Values and colours for segments 1 to 4 in display order, written only by
        /// CalcValsAndColours.
        /// </summary>
        private double d_Val1 = 0.0;
        private double d_Val2 = 0.0;
        private double d_Val3 = 0.0;
        private double d_Val4 = 0.0;
        private Color c_Col1;
        private Color c_Col2;
        private Color c_Col3;
        private Color c_Col4;

        /// <summary>
        /// Each case moves the chosen percentage into slot 1 and keeps the others in a fixed
        /// rotation: complete, fail, part complete, not started. Each colour moves with its
        /// percentage, so a category keeps its colour whatever its position. A mode that no case
        /// names leaves the previous values in place.
        /// </summary>
        private void CalcValsAndColours()
        {
            switch (dm_Mode)
            {
                // Default falls through to Passed, so both give the same order.
                case StatsDescendants.DrawMode.Default:
                case StatsDescendants.DrawMode.Passed:
                    d_Val1 = CompletePercentage;
                    d_Val2 = FailPercentage;
                    d_Val3 = PartCompletePercentage;
                    d_Val4 = NotStartedPercentage;
                    c_Col1 = Color.FromHex("5DD255");
                    c_Col2 = Color.FromHex("FF0000");
                    c_Col3 = Color.FromHex("FFC300");
                    c_Col4 = Color.FromHex("808080");
                    break;
                // For example, complete 50, fail 30, part 20 and not started 0 give slots 30, 20,
                // 0 and 50.
                case StatsDescendants.DrawMode.Failed:
                    d_Val1 = FailPercentage;
                    d_Val2 = PartCompletePercentage;
                    d_Val3 = NotStartedPercentage;
                    d_Val4 = CompletePercentage;
                    c_Col1 = Color.FromHex("FF0000");
                    c_Col2 = Color.FromHex("FFC300");
                    c_Col3 = Color.FromHex("808080");
                    c_Col4 = Color.FromHex("5DD255");
                    break;
                case StatsDescendants.DrawMode.Incomplete:
                    d_Val1 = PartCompletePercentage;
                    d_Val2 = NotStartedPercentage;
                    d_Val3 = CompletePercentage;
                    d_Val4 = FailPercentage;
                    c_Col1 = Color.FromHex("FFC300");
                    c_Col2 = Color.FromHex("808080");
                    c_Col3 = Color.FromHex("5DD255");
                    c_Col4 = Color.FromHex("FF0000");
                    break;
                case StatsDescendants.DrawMode.NotStarted:
                    d_Val1 = NotStartedPercentage;
                    d_Val2 = CompletePercentage;
                    d_Val3 = FailPercentage;
                    d_Val4 = PartCompletePercentage;
                    c_Col1 = Color.FromHex("808080");
                    c_Col2 = Color.FromHex("5DD255");
                    c_Col3 = Color.FromHex("FF0000");
                    c_Col4 = Color.FromHex("FFC300");
                    break;
            }
        }

        /// <summary>
        /// A zero value gives an absolute width of 0, which collapses the column. Any other value
        /// is a star weight, so columns share the space by ratio: 30, 20 and 50 give 30%, 20% and
        /// 50%.
        /// </summary>
        public GridLength Col1Width
        {
            get
            {
                if (d_Val1 == 0.0) return new GridLength(0, GridUnitType.Absolute);
                else return new GridLength(d_Val1, GridUnitType.Star);
            }
        }

        public GridLength Col2Width
        {
            get
            {
                if (d_Val2 == 0.0) return new GridLength(0, GridUnitType.Absolute);
                else return new GridLength(d_Val2, GridUnitType.Star);
            }
        }

        public GridLength Col3Width
        {
            get
            {
                if (d_Val3 == 0.0) return new GridLength(0, GridUnitType.Absolute);
                else return new GridLength(d_Val3, GridUnitType.Star);
            }
        }

        public GridLength Col4Width
        {
            get
            {
                if (d_Val4 == 0.0) return new GridLength(0, GridUnitType.Absolute);
                else return new GridLength(d_Val4, GridUnitType.Star);
            }
        }

        /// <summary>
        /// Returns the colour CalcValsAndColours paired with d_Val1.
        /// </summary>
        public Color Col1Colour
        {
            get { return c_Col1; }
        }

        public Color Col2Colour
        {
            get { return c_Col2; }
        }

        public Color Col3Colour
        {
            get { return c_Col3; }
        }

        public Color Col4Colour
        {
            get { return c_Col4; }
        }
    }
}
