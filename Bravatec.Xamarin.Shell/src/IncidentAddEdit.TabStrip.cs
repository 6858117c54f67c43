/*
 * Rebuilds the incident page's tab strip from scratch as fourteen tabs, from General through
 * Other, in a fixed order. Each tab pairs a content StackLayout, kept in a field so later rebuilds
 * reuse it, with a new ScrollView wrapper. Each tab is added to the strip before its matching
 * Build*Tab method fills its layout. The SelectedTab argument decides which tab is marked
 * selected.
 */
using Bravatec.Xamarin.Forms.Controls;
using Bravatec.Xamarin.Forms.Menu;
using Bravatec.Xamarin.Forms.Menu.Enums;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public partial class IncidentAddEdit : MenuContainerPage
    {
        /// <summary>
        /// SelectedTab is compared with each tab's enum value, so at most one AddTab call gets
        /// true; if SelectedTab matches none of the fourteen, every tab is added unselected.
        /// </summary>
        private void BuildTabs(Tabs SelectedTab)
        {
            // The strip is emptied first so that repeated calls replace the tabs instead of
            // appending a second set after the first.
            t_Tabs.ClearTabs();

            // The null-coalescing assignment builds the layout only on the first call; later calls
            // keep the same StackLayout instance and any state it carries. Only General omits
            // IsVisible = false, so it is the only layout created visible.
            sl_General = sl_General ?? new StackLayout { BackgroundColor = DataManager.Options.PageBackground, Orientation = StackOrientation.Vertical, Padding = 15, Spacing = 5 };
            // The ScrollView wrapper is new on every call, while the StackLayout inside it is the
            // retained field. Layout padding 15 with scroll padding 0 keeps the inset on the
            // content, not the scroller.
            t_Tabs.AddTab("General", new ScrollView { Content = sl_General, Orientation = ScrollOrientation.Vertical, Padding = 0 }, SelectedTab == Tabs.General);
            // Filling runs after AddTab, so the tab already holds this layout when BuildGeneralTab
            // adds to it.
            BuildGeneralTab();

            // IsVisible = false is set only when the layout is first created; on a rebuild the
            // reused layout keeps whatever visibility it had, and the initializer is skipped.
            sl_Description = sl_Description ?? new StackLayout { IsVisible = false, BackgroundColor = DataManager.Options.PageBackground, Orientation = StackOrientation.Vertical, Padding = 15, Spacing = 5 };
            t_Tabs.AddTab("Description", new ScrollView { Content = sl_Description, Orientation = ScrollOrientation.Vertical, Padding = 0 }, SelectedTab == Tabs.Description);
            BuildDescriptionTab();

            sl_Details = sl_Details ?? new StackLayout { IsVisible = false, BackgroundColor = DataManager.Options.PageBackground, Orientation = StackOrientation.Vertical, Padding = 15, Spacing = 5 };
            t_Tabs.AddTab("Details", new ScrollView { Content = sl_Details, Orientation = ScrollOrientation.Vertical, Padding = 0 }, SelectedTab == Tabs.Details);
            BuildDetailsTab();
            
            // The order of the AddTab calls is the order of the tabs in the strip, so moving a
            // block moves its tab; Visit Details always follows Details.
            sl_VisitDetails = sl_VisitDetails ?? new StackLayout { IsVisible = false, BackgroundColor = DataManager.Options.PageBackground, Orientation = StackOrientation.Vertical, Padding = 15, Spacing = 5 };
            t_Tabs.AddTab("Visit Details", new ScrollView { Content = sl_VisitDetails, Orientation = ScrollOrientation.Vertical, Padding = 0 }, SelectedTab == Tabs.VisitDetails);
            BuildVisitDetailsTab();

            sl_InjuredParty = sl_InjuredParty ?? new StackLayout { IsVisible = false, BackgroundColor = DataManager.Options.PageBackground, Orientation = StackOrientation.Vertical, Padding = 15, Spacing = 5 };
            t_Tabs.AddTab("Injured Party", new ScrollView { Content = sl_InjuredParty, Orientation = ScrollOrientation.Vertical, Padding = 0 }, SelectedTab == Tabs.InjuredParty);
            BuildInjuredPartyTab();

            sl_OffendingParty = sl_OffendingParty ?? new StackLayout { IsVisible = false, BackgroundColor = DataManager.Options.PageBackground, Orientation = StackOrientation.Vertical, Padding = 15, Spacing = 5 };
            t_Tabs.AddTab("Offending Party", new ScrollView { Content = sl_OffendingParty, Orientation = ScrollOrientation.Vertical, Padding = 0 }, SelectedTab == Tabs.OffendingParty);
            BuildOffendingPartyTab();

            sl_Injuries = sl_Injuries ?? new StackLayout { IsVisible = false, BackgroundColor = DataManager.Options.PageBackground, Orientation = StackOrientation.Vertical, Padding = 15, Spacing = 5 };
            t_Tabs.AddTab("Injuries", new ScrollView { Content = sl_Injuries, Orientation = ScrollOrientation.Vertical, Padding = 0 }, SelectedTab == Tabs.Injuries);
            BuildInjuriesTab();

            sl_Witnesses = sl_Witnesses ?? new StackLayout { IsVisible = false, BackgroundColor = DataManager.Options.PageBackground, Orientation = StackOrientation.Vertical, Padding = 15, Spacing = 5 };
            t_Tabs.AddTab("Witnesses", new ScrollView { Content = sl_Witnesses, Orientation = ScrollOrientation.Vertical, Padding = 0 }, SelectedTab == Tabs.Witnesses);
            BuildWitnessesTab();

            sl_ComplaintDetails = sl_ComplaintDetails ?? new StackLayout { IsVisible = false, BackgroundColor = DataManager.Options.PageBackground, Orientation = StackOrientation.Vertical, Padding = 15, Spacing = 5 };
            t_Tabs.AddTab("Complaint Details", new ScrollView { Content = sl_ComplaintDetails, Orientation = ScrollOrientation.Vertical, Padding = 0 }, SelectedTab == Tabs.ComplaintDetails);
            // The tab is titled "Complaint Details" and its layout is sl_ComplaintDetails, but the
            // method that fills it is BuildComplaintsTab.
            BuildComplaintsTab();

            sl_Guest = sl_Guest ?? new StackLayout { IsVisible = false, BackgroundColor = DataManager.Options.PageBackground, Orientation = StackOrientation.Vertical, Padding = 15, Spacing = 5 };
            t_Tabs.AddTab("Guest", new ScrollView { Content = sl_Guest, Orientation = ScrollOrientation.Vertical, Padding = 0 }, SelectedTab == Tabs.Guest);
            BuildGuestTab();

            sl_Pub = sl_Pub ?? new StackLayout { IsVisible = false, BackgroundColor = DataManager.Options.PageBackground, Orientation = StackOrientation.Vertical, Padding = 15, Spacing = 5 };
            t_Tabs.AddTab("Pub", new ScrollView { Content = sl_Pub, Orientation = ScrollOrientation.Vertical, Padding = 0 }, SelectedTab == Tabs.Pub);
            BuildPubTab();

            sl_FollowUp = sl_FollowUp ?? new StackLayout { IsVisible = false, BackgroundColor = DataManager.Options.PageBackground, Orientation = StackOrientation.Vertical, Padding = 15, Spacing = 5 };
            t_Tabs.AddTab("Follow-Up", new ScrollView { Content = sl_FollowUp, Orientation = ScrollOrientation.Vertical, Padding = 0 }, SelectedTab == Tabs.FollowUp);
            BuildFollowUpTab();

            sl_Documents = sl_Documents ?? new StackLayout { IsVisible = false, BackgroundColor = DataManager.Options.PageBackground, Orientation = StackOrientation.Vertical, Padding = 15, Spacing = 5 };
            t_Tabs.AddTab("Documents", new ScrollView { Content = sl_Documents, Orientation = ScrollOrientation.Vertical, Padding = 0 }, SelectedTab == Tabs.Documents);
            BuildDocumentsTab();

            // Other is the last tab, so it is added and filled after every other section; each
            // earlier Build*Tab call has already run by this point.
            sl_Other = sl_Other ?? new StackLayout { IsVisible = false, BackgroundColor = DataManager.Options.PageBackground, Orientation = StackOrientation.Vertical, Padding = 15, Spacing = 5 };
            t_Tabs.AddTab("Other", new ScrollView { Content = sl_Other, Orientation = ScrollOrientation.Vertical, Padding = 0 }, SelectedTab == Tabs.Other);
            BuildOtherTab();
        }
    }
}
