/*
 * Lays out a tab strip: row 0 is a 35-unit horizontally scrolling bar of label headers, and row 1
 * stacks every tab's content in the same cell and shows only the selected one. Three sequences
 * must stay index-aligned: l_Tabs entry i, header i in sl_TabButtons, and grid child i + 1, since
 * child 0 is the scroll view. Tapping a header selects by its label, except that an incident form
 * with no incident type chosen blocks the switch with an alert. Removing a tab only hides it, so
 * the alignment holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class SideScrollingTabControl : Grid
    {
        private DataManager DataManager;
        private StackLayout sl_TabButtons;//Holds tab 'buttons' horizontally;
        /// <summary>
        /// Each position here matches the header and content positions used by SelectTab, RemoveTab
        /// and ReAddTab.
        /// </summary>
        private List<KeyValuePair<string, View>> l_Tabs = new List<KeyValuePair<string, View>>();
        object _data;
        string s_EventHubDataPrefix = "";
        public SideScrollingTabControl(DataManager dataManager, string EventHubDataPrefix, object data = null)
        {
            DataManager = dataManager;
            s_EventHubDataPrefix = EventHubDataPrefix;
            _data = data;
            //Set defaults
            this.Padding = 0;
            this.RowSpacing = 0;
            this.ColumnSpacing = 0;

            RowDefinitions.Add(new RowDefinition() { Height = new GridLength(35, GridUnitType.Absolute) });
            RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

            sl_TabButtons = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center, Spacing = 0 };

                ScrollView sv_TabButtons = new ScrollView() { Content = sl_TabButtons, BackgroundColor = DataManager.Options.TabBackground, Padding=0, Orientation = ScrollOrientation.Horizontal };
                
                    Children.Add(sv_TabButtons);
        }
          
        public void AddTab(string Label, View Content, bool Selected = false)
        {
            l_Tabs.Add(new KeyValuePair<string, View>(Label, Content));

            // The label doubles as the header's ClassId, which SelectTab matches on, so tabs
            // sharing a label are selected together.
            Grid g_Btn = new Grid() { ClassId = Label, Padding = new Thickness(15,5), BackgroundColor = Selected ? DataManager.Options.SelectedTabBackground : DataManager.Options.TabBackground };
            {
                g_Btn.Children.Add(new Label() { Text = Label, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, FontSize = 12, TextColor = Selected ? DataManager.Options.SelectedTabText : DataManager.Options.TabText });
                sl_TabButtons.Children.Add(g_Btn);
            }

            Content.IsVisible = Selected;
            // Content for tab index i lands in row 1 as grid child i + 1, after all earlier tabs'
            // content.
            Children.Add(Content, 0, 1);

            g_Btn.GestureRecognizers.Add(new TapGestureRecognizer {Command = new Command((x) => { 
                if (_data != null && _data is IncidentAddEdit && ((IncidentAddEdit) _data).cbo_TypeOfIncident.SelectedIndex == 0)
                {
                    Application.Current.MainPage.DisplayAlert("Required Field","Please select 'Type of incident'","OK");
                }
                else
                {
                    SelectTab(g_Btn.ClassId);
                }
              
            })
            }
                    );
        }
        public void RemoveTab(string s_Index)
        {
                // With no match, FirstOrDefault yields an empty pair; every stored content is
                // non-null, so its IndexOf is -1 and nothing happens.
                var _Tab = l_Tabs.FirstOrDefault(f=> f.Key == s_Index);

                int ii = l_Tabs.IndexOf(_Tab);
            if (ii >= 0)
            {
                Grid g_Btn = (Grid)sl_TabButtons.Children[ii];
                _Tab.Value.IsVisible = false;
                g_Btn.IsVisible = false;
            }
        
        }
        public void ReAddTab(string s_Index)
        {
            var _Tab = l_Tabs.FirstOrDefault(f => f.Key == s_Index);

            int ii = l_Tabs.IndexOf(_Tab);
            if (ii >= 0)
            {
                Grid g_Btn = (Grid)sl_TabButtons.Children[ii];

                _Tab.Value.IsVisible = true;
                g_Btn.IsVisible = true;
            }



        }

        internal void SelectTab(string ClassId)
        {
            for (int i = 0; i < l_Tabs.Count; i++)
            {
                // Example: with tabs A, B, C and ClassId "B", i = 1 gets the selected colors and
                // Children[2] is shown, while Children[1] and Children[3] are hidden.
                Grid g_Btn = (Grid)sl_TabButtons.Children[i];
                ((Grid)sl_TabButtons.Children[i]).BackgroundColor = g_Btn.ClassId == ClassId ? DataManager.Options.SelectedTabBackground : DataManager.Options.TabBackground;
                ((Label)((Grid)sl_TabButtons.Children[i]).Children[0]).TextColor = g_Btn.ClassId == ClassId ? DataManager.Options.SelectedTabText : DataManager.Options.TabText;
                Children[i + 1].IsVisible = g_Btn.ClassId == ClassId;
            }
        }
        public void ClearTabs()
        {
            sl_TabButtons.Children.Clear();
            for (int i = 0; i < l_Tabs.Count; i++)
            {
                // Index 1 is always the first remaining content view, so removing it once per tab
                // leaves only the scroll view; this loop must run before l_Tabs is cleared.
                Children.RemoveAt(1);
            }
            l_Tabs.Clear();
        }
    }
}
