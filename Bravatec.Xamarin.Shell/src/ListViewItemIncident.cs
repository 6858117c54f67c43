/*
 * Row model for an incident list: extends Incidents with settable title, description and colours,
 * plus a fixed zero spacing.
 */
using System;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class ListViewItemIncident : Bravatec.Xamarin.Forms.Incidents
    {
        public String TitleText { get; set; }
        public String DescriptionText { get; set; }
        public Color TextColour { get; set; }
        public Color BackgroundColour { get; set; }
        public GridLength Spacing { get { return new GridLength(0, GridUnitType.Absolute); } }
        public Color DividerColour { get; set; }
    }
}
