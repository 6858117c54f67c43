/*
 * Turns one site's four status percentages from the inherited query result into a four-segment bar
 * that a list row can bind to. Setting Mode copies the percentages and their matching colours into
 * four slots, putting the selected status first and the others after it in a fixed rotation. The
 * ColNWidth and ColNColour properties then read those slots. Mode must be set after the
 * percentages are filled in, because the values are copied at that moment and are not read again
 * later.
 */
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class SiteStatsListViewItem : MIRIVOMobileSiteHierarchyStatsQueryResult
    {
        /// <summary>
        /// Changed only through the Mode setter, so the slots are always recomputed when it
        /// changes.
        /// </summary>
        StatsSites.DrawMode dm_Mode;

        /// <summary>
        /// Every slot starts at 0, so all four widths are zero until Mode is set.
        /// </summary>
        double d_Val1 = 0;
        double d_Val2 = 0;
        double d_Val3 = 0;
        double d_Val4 = 0;

        /// <summary>
        /// Each colour is paired by index with the value of the same number.
        /// </summary>
        Color c_Col1;
        Color c_Col2;
        Color c_Col3;
        Color c_Col4;

        public SiteStatsListViewItem()
        {

        }

        public StatsSites.DrawMode Mode
        {
            get { return dm_Mode; }
            set
            {
                dm_Mode = value;

                // Recomputes every slot from the current percentages, even when the mode is
                // unchanged.
                CalcValsAndColours();
            }
        }

        public Color TextColour { get; set; }
        public Color BackgroundColour { get; set; }

        public Color DividerColour { get; set; }

        public string NameText { get { return Sitename; } }

        private void CalcValsAndColours()
        {
            // A DrawMode with no matching case leaves the slots as they were. Example: for Failed
            // with Fail 20, PartComplete 30, NotStarted 0 and Complete 50, the widths come out as
            // 20*, 30*, absolute 0 and 50*.
            switch (dm_Mode)
            {
                // Default and Passed use the same order, with Complete first.
                case StatsSites.DrawMode.Default:
                case StatsSites.DrawMode.Passed:
                    d_Val1 = CompletePercentage;
                    d_Val2 = FailPercentage;
                    d_Val3 = PartCompletePercentage;
                    d_Val4 = NotStartedPercentage;

                    c_Col1 = Color.FromHex("5DD255");
                    c_Col2 = Color.FromHex("FF0000");
                    c_Col3 = Color.FromHex("FFC300");
                    c_Col4 = Color.FromHex("808080");
                    break;
                case StatsSites.DrawMode.Failed:
                    d_Val1 = FailPercentage;
                    d_Val2 = PartCompletePercentage;
                    d_Val3 = NotStartedPercentage;
                    d_Val4 = CompletePercentage;

                    c_Col1 = Color.FromHex("FF0000");
                    c_Col2 = Color.FromHex("FFC300");
                    c_Col3 = Color.FromHex("808080");
                    c_Col4 = Color.FromHex("5DD255");
                    break;
                case StatsSites.DrawMode.Incomplete:
                    d_Val1 = PartCompletePercentage;
                    d_Val2 = NotStartedPercentage;
                    d_Val3 = CompletePercentage;
                    d_Val4 = FailPercentage;

                    c_Col1 = Color.FromHex("FFC300");
                    c_Col2 = Color.FromHex("808080");
                    c_Col3 = Color.FromHex("5DD255");
                    c_Col4 = Color.FromHex("FF0000");
                    break;
                case StatsSites.DrawMode.NotStarted:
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

        public GridLength Col1Width
        {
            get
            {
                // A zero percentage gives an absolute width of 0, so that segment takes no space.
                // Any other value becomes a star weight, so each segment gets its share of the sum
                // of all four values.
                if (d_Val1 == 0.0)
                    return new GridLength(0.0, GridUnitType.Absolute);
                else
                    return new GridLength(d_Val1, GridUnitType.Star);
            }
        }

        public GridLength Col2Width
        {
            get
            {
                if (d_Val2 == 0.0)
                    return new GridLength(0.0, GridUnitType.Absolute);
                else
                    return new GridLength(d_Val2, GridUnitType.Star);
            }
        }

        public GridLength Col3Width
        {
            get
            {
                if (d_Val3 == 0.0)
                    return new GridLength(0.0, GridUnitType.Absolute);
                else
                    return new GridLength(d_Val3, GridUnitType.Star);
            }
        }

        public GridLength Col4Width
        {
            get
            {
                if (d_Val4 == 0.0)
                    return new GridLength(0.0, GridUnitType.Absolute);
                else
                    return new GridLength(d_Val4, GridUnitType.Star);
            }
        }

        public Color Col1Colour { get { return c_Col1; } }
        public Color Col2Colour { get { return c_Col2; } }
        public Color Col3Colour { get { return c_Col3; } }
        public Color Col4Colour { get { return c_Col4; } }
    }
}
