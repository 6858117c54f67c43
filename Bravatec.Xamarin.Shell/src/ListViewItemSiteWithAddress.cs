/*
 * Row model for a site list: title and description read the site's name and address, with settable
 * colours and a fixed zero spacing.
 */
using System;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class ListViewItemSiteWithAddress : Bravatec.Xamarin.Forms.Site_View
    {
        public String TitleText { get { return SiteName; } }
        public String DescriptionText { get { return Address; } }
        public Color TextColour { get; set; }
        public Color BackgroundColour { get; set; }
        public GridLength Spacing { get { return new GridLength(0, GridUnitType.Absolute); } }
        public Color DividerColour { get; set; }
    }
}
