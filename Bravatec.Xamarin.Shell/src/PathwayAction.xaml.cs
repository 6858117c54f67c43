/*
 * Fills the page's sl_List with one of two lists, both scoped to the current folder of the parent
 * PathwayCarousel. DrawAuthorisations gathers the user assigns that apply to that folder's pathway
 * group and keeps one per user. It marks finished items in l_ItemsComplete, then adds one row per
 * assign, plus an authorise control, from a one-shot timer. DrawEventList builds one tappable row
 * per event item, with a completion tick taken from DataManager.l_EventCourseNamesPassed. Both
 * methods end the same way: they stop ai_Loading, fade sl_List in from opacity 0 and set
 * Pageloaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Bravatec.Xamarin.Shell;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Forms.Maps;

namespace Bravatec.Xamarin.Shell
{
    public partial class PathwayAction : MenuContainerPage
    {

        /// <summary>
        /// Rebuilds sl_List as the authorisation view. The parent page must be a PathwayCarousel
        /// with pf_CurrentFolder set, because the cast and every filter below rely on it. The
        /// header and fade-in happen straight away, but the assign rows are only appended when the
        /// 500 ms timer fires, so Pageloaded is already true before any rows exist.
        /// </summary>
        internal void DrawAuthorisations()
        {
            // Clearing first lets this method be called again without stacking a second header or
            // duplicate rows. Opacity 0 hides the rebuild until the FadeTo at the end.
            sl_List.Children.Clear();
            sl_List.Opacity = 0;

            // The three column widths (star, 50 absolute, auto) line up with the N/A and Authorise
            // header labels placed in columns 1 and 2.
            Grid GridHeader1 = new Grid
            {
                HeightRequest = 20,
                Padding = new Thickness(5, 0, 5, 5),
                ColumnSpacing = 5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                ColumnDefinitions =
                        {
                            new ColumnDefinition{Width=new GridLength(1, GridUnitType.Star)},
                            new ColumnDefinition{Width=new GridLength(50, GridUnitType.Absolute)},
                            new ColumnDefinition{Width=new GridLength (1, GridUnitType.Auto)}
                        }
            };

            // Opacity 0 keeps this label and lbl_Authorise in the layout so they reserve their
            // column widths, but neither is seen.
            lbl_NA = new Label
            {
                Text = "N/A",
                Opacity = 0,
                FontSize = 11,
                TextColor = DataManager.Options.DarkText,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            lbl_Authorise = new Label
            {
                Text = "Authorise",
                Opacity = 0,
                FontSize = 11,
                TextColor = DataManager.Options.PathwayTextColour,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            // This label is the only visible header text, since it starts at opacity 1. The tap
            // handler in the non-authorise branch sets its IsVisible to true.
            lbl_NoAuthorisationsMsg = new Label
            {
                Margin = new Thickness(0, 10),
                Text = "Authorisation Unavailable",
                Opacity = 1,
                FontSize = 11,
                TextColor = DataManager.Options.DarkText,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            if (Device.RuntimePlatform == "Windows")
            {
                lbl_Authorise.FontSize = 13;
                lbl_Authorise.Margin = new Thickness(0, 0, 20, 0);

            }


            GridHeader1.Children.Add(lbl_NA, 1, 0);
            GridHeader1.Children.Add(lbl_Authorise, 2, 0);

            // Uses the left, right, top, bottom overload: columns 0 up to 3 and row 0 up to 1, so
            // the message spans all three columns of the single row.
            GridHeader1.Children.Add(lbl_NoAuthorisationsMsg, 0, 3, 0,1);

            sl_List.Children.Add(GridHeader1);



            #region Pathway Assigns
            // Assigns are collected in a fixed order: authorisation-group matches first, then
            // group matches. Grouping by User_Id then keeps the first assign seen for each user,
            // so an earlier source wins a duplicate.
            List<AuthorisationsAssign_View> l_PathwayAssigns = new List<AuthorisationsAssign_View>();
            var pc = (PathwayCarousel)p_ParentPage;

            #region Pathway Assigns (Self)
            List<string> l_ids = new List<string>();

            // A category id of 0 or more restricts to that category, and a negative id takes items
            // from every category. Matching on Action is case-insensitive. Action_Data holds the
            // numeric id as a string, and Convert.ToInt32 below requires it to parse.
            if (i_PathwayCategoryId >= 0)
                l_ids = DataManager.l_PathwayItems.Where(w => w.Action.ToLower() == "authorisationgroups" && w.Category_Id == i_PathwayCategoryId).OrderBy(x => x.Arrangment).Select(x => x.Action_Data).ToList();
            else
                l_ids = DataManager.l_PathwayItems.Where(w => w.Action.ToLower() == "authorisationgroups").OrderBy(x => x.Arrangment).Select(x => x.Action_Data).ToList();

            // Take(1) adds at most one assign per authorisation group id, even when several users
            // hold it in this pathway group.
            foreach (var id in l_ids)
                l_PathwayAssigns.AddRange(DataManager.l_UserAssigns.Where(w => w.Pathway_Group_Id == pc.pf_CurrentFolder.Pathway_Group_Id && w.Authorisation_Group_Id == Convert.ToInt32(id)).Take(1));

            if (i_PathwayCategoryId >= 0)
                l_ids = DataManager.l_PathwayItems.Where(w => w.Action.ToLower() == "group" && w.Category_Id == i_PathwayCategoryId).OrderBy(x => x.Arrangment).Select(x => x.Action_Data).ToList();
            else
                l_ids = DataManager.l_PathwayItems.Where(w => w.Action.ToLower() == "group").OrderBy(x => x.Arrangment).Select(x => x.Action_Data).ToList();

            // For each group item, every matching assign is added, not just one. The walk then
            // goes two levels into l_MultiAuthGroups, which are children and grandchildren linked
            // by Pathway_Item_Id. Deeper descendants are not visited.
            foreach (string id in l_ids)
            {
                l_PathwayAssigns.AddRange(DataManager.l_UserAssigns.Where(w => w.Pathway_Group_Id == pc.pf_CurrentFolder.Pathway_Group_Id && w.Pathway_Item_Id == Convert.ToInt32(id)).ToList());

                foreach (AuthorisationGroups ag in DataManager.l_MultiAuthGroups.Where(w => w.Pathway_Item_Id == Convert.ToInt32(id)))
                {
                    l_PathwayAssigns.AddRange(DataManager.l_UserAssigns.Where(w => w.Pathway_Item_Id == ag.Id && w.Pathway_Group_Id == pc.pf_CurrentFolder.Pathway_Group_Id).ToList());

                    foreach (AuthorisationGroups ag_Child in DataManager.l_MultiAuthGroups.Where(w => w.Pathway_Item_Id == ag.Id))
                    {
                        l_PathwayAssigns.AddRange(DataManager.l_UserAssigns.Where(w => w.Pathway_Group_Id == pc.pf_CurrentFolder.Pathway_Group_Id && w.Pathway_Item_Id == ag_Child.Id).ToList());
                    }
                }
            }
            #endregion

            #region Bespoke Ordering

            // Keep one assign per user
            l_PathwayAssigns = l_PathwayAssigns
            .GroupBy(x => x.User_Id)
            .Select(g => g.First())
            .ToList();

            #endregion

            #endregion

            #region Loop
            // Unlike the ToLower filters above, these case labels compare Action exactly, so only
            // "Authorisations" and "AuthorisationGroups" in that casing are handled.
            foreach (PathwayItem pitem in l_ItemsComplete)
            {

                switch (pitem.Action)
                {
                    case "Authorisations":
                        // An Authorisations item is complete when the user in its Action_Data
                        // holds an assign in the current folder's authorisation group. Otherwise
                        // continue moves on to the next item and leaves ItemComplete unchanged.
                        if (l_PathwayAssigns.FirstOrDefault(w => w.Authorisation_Group_Id == pc.pf_CurrentFolder.Authorisation_Group_Id && pitem.Action_Data == w.User_Id.ToString()) == null)
                            continue;

                        pitem.ItemComplete = true;

                        break;
                    // The test is inverted here: an AuthorisationGroups item is marked complete
                    // only when no collected assign belongs to its group.
                    case "AuthorisationGroups":
                        if (l_PathwayAssigns.Where(w => w.Authorisation_Group_Id == Convert.ToInt32(pitem.Action_Data)).ToList().Count == 0)
                        {
                            pitem.ItemComplete = true;
                        }
                        break;
                }
            }


            #endregion

            // The callback returns false, so it runs once about 500 ms after the fade-in and then
            // appends the rows below the header.
            Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
            {
                if (l_PathwayAssigns.Any())
                {
                    int PendingAssigns = 0;
                    // Earliest starts at the current time and is raised to the latest Pending of
                    // any designated assign that is later than now. Example: at 10:00 with
                    // designated pendings of 09:00 and 11:00, Earliest becomes 11:00. If none is
                    // later, it stays at the start time.
                    DateTime Earliest = DateTime.Now;

                    foreach (var pa in l_PathwayAssigns)
                    {
                        if (pa.Designated && pa.Pending > Earliest)
                        {
                            Earliest = Convert.ToDateTime(pa.Pending);
                        }
                    }

                    foreach (var pa in l_PathwayAssigns)
                    {
                        // Each assign is copied into a new view row. Pending_Name is set only on
                        // the designated assign whose Pending equals Earliest. If Earliest stayed
                        // at the start time, no row gets a name.
                        sl_List.Children.Add(new AuthorisationsAssign_View
                        {
                            Authorisation_Group_Id = pa.Authorisation_Group_Id,
                            Created = pa.Created,
                            Created_User_Id = pa.Created_User_Id,
                            Doc_Upload_Id = pa.Doc_Upload_Id,
                            Forename = pa.Forename,
                            Group_Authorised_By = pa.Group_Authorised_By,
                            Group_Designated_By = pa.Group_Designated_By,
                            Group_Full_Name = pa.Group_Full_Name,
                            Group_Email = pa.Group_Email,
                            Group_Mobile = pa.Group_Mobile,
                            Pathway_Group_Id = pa.Pathway_Group_Id,
                            Pathway_Item_Id = pa.Pathway_Item_Id,
                            Pending_Name = Earliest == pa.Pending && pa.Designated ? pa.Name : null,
                            Pathway_Authorisations_Id = pa.Pathway_Authorisations_Id,
                            Pathway_Categories_Id = pa.Pathway_Categories_Id,
                            Surname = pa.Surname,
                            Ordinal = pa.Ordinal,
                            Processed_By = pa.Processed_By,
                            Status = pa.Status,
                            User_Id = pa.User_Id
                        });
                        // Only the first assign with an unset Pending gets a working authorise
                        // control, because PendingAssigns is raised at the end of this branch.
                        // Every later assign falls through to the else branch.
                        if (pa.Pending.Equals(default(DateTime)) && PendingAssigns == 0)
                        {
                            // Looks up the assign id within pg_PathwayGroup, which is not the
                            // folder's group used above. A matching assign must exist, because .Id
                            // is read straight from FirstOrDefault.
                            int assignId = DataManager.l_UserAssigns.Where(w => w.Pathway_Group_Id == pg_PathwayGroup.Id && w.Authorisation_Group_Id == pa.Authorisation_Group_Id && w.User_Id == pa.User_Id).FirstOrDefault().Id;
                            TapGestureRecognizer AuthoriseGA = new TapGestureRecognizer();
                            // assignId is declared inside the loop body, so each handler keeps the
                            // id of its own row.
                            AuthoriseGA.Tapped += delegate
                            {
                                // On iOS the carousel shows its announcement using the current
                                // folder's items sorted by Arrangment. This requires
                                // l_PathwayAssign_Groups_Next to be non-empty, because of First().
                                // Other platforms push an AuthoriseUser page instead.
                                if (Device.RuntimePlatform == "iOS")
                                {
                                    pc.ShowFakeAnnouncement(this, pg_PathwayGroup, assignId, pc.cl_Folders.ToList(), DataManager.l_PathwayItems.Where(w => w.Category_Id == pc.pf_CurrentFolder.Category_Id).OrderBy(o => o.Arrangment).ToList(), pc.pf_CurrentFolder, pc.l_PathwayAssign_Groups_Next.First().id, i_PathwayCategoryId);
                                }
                                else
                                {
                                    // The assign is taken from pg_PathwayGroup.l_PathwayAssigns by
                                    // the same assignId. It can be null if that list lacks it.
                                    AuthoriseUser au = new AuthoriseUser(this, assignId);
                                    au.pg_PathwayGroup = pg_PathwayGroup;
                                    au.pa_PathwayAssign = System.Linq.Enumerable.FirstOrDefault(pg_PathwayGroup.l_PathwayAssigns, where => where.Id == assignId);
                                    ((Page)p_ParentPage).Navigation.PushAsync(au);
                                }
                            };

                            Image img = new Image
                            {
                                Aspect = Aspect.Fill,
                                WidthRequest = 20,
                                HeightRequest = 16,
                                Margin = new Thickness(-15, 0, 0, 0),
                                HorizontalOptions = LayoutOptions.Start,
                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.arrow_down.png")
                            };

                            // Windows replaces the embedded arrow resource with the configured
                            // authorise button image.
                            if (Device.OS == TargetPlatform.Windows)
                            {
                                img.Source = this.DataManager.Options.Button_Authorise;
                            }

                            StackLayout sl_HorizontalAuth = new StackLayout
                            {
                                Orientation = StackOrientation.Horizontal,
                                HorizontalOptions = LayoutOptions.Center,
                                VerticalOptions = LayoutOptions.CenterAndExpand
                            };
                            Label lblAuth = new Label
                            {
                                IsVisible = false,
                                FontSize = 10,
                                Text = "Authorise",
                                TextColor = DataManager.Options.PathwayTextColour,
                            };
                            sl_HorizontalAuth.Children.Add(lblAuth);
                            sl_HorizontalAuth.Children.Add(img);
                            sl_HorizontalAuth.GestureRecognizers.Add(AuthoriseGA);
                            // In this branch Pending is unset, so the second part of the test is
                            // false. The control shows only when the logged-in user owns the
                            // assign, pg_PathwayGroup.Is_Authoriser is true, and the assign's own
                            // Pending_Name equals its Name.
                            sl_HorizontalAuth.IsVisible = (DataManager.LoggedInUser.Id == pa.User_Id) & ((pg_PathwayGroup.Is_Authoriser && pa.Pending_Name == pa.Name) || (pg_PathwayGroup.Is_Authoriser & pa.Pending != default(DateTime)));

                            sl_List.Children.Add(new StackLayout
                            {
                                Padding = 0,
                                Children = { sl_HorizontalAuth }
                            });

                            // The counter and the writes below change the assign object itself.
                            // That object is the same instance held in DataManager.l_UserAssigns,
                            // so the change persists after this method.
                            PendingAssigns++;
                            // Pending is unset here and Earliest is never unset, so this sets
                            // Pending_Name to null.
                            pa.Pending_Name = (pa.Pending == Earliest) ? pa.Name : null;
                            // Because Pending_Name is now null, Pending becomes one minute after
                            // Earliest, for example 11:00 becomes 11:01. On the next draw this
                            // assign no longer has an unset Pending and takes the else branch.
                            pa.Pending = (pa.Pending_Name == null && pa.Pending == new System.DateTime()) ? (System.DateTime)Earliest.AddMinutes(1) : pa.Pending;

                        }
                        else
                        {
                            // Rows after the first unset assign get a placeholder control that is
                            // always visible. Tapping it only sets IsVisible on the header
                            // message.
                            TapGestureRecognizer AuthoriseGA = new TapGestureRecognizer();
                            AuthoriseGA.Tapped += delegate
                            {
                                lbl_NoAuthorisationsMsg.IsVisible = true;
                            };

                            Image img = new Image
                            {
                                Aspect = Aspect.Fill,
                                WidthRequest = 20,
                                HeightRequest = 16,
                                Margin = new Thickness(-15, 0, 0, 0),
                                HorizontalOptions = LayoutOptions.Start,
                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.arrow_down.png")

                            };

                            if (Device.OS == TargetPlatform.Windows)
                            {
                                img.Source = this.DataManager.Options.Button_NoAuthorise;
                            }

                            StackLayout sl_HorizontalAuth = new StackLayout
                            {
                                Orientation = StackOrientation.Horizontal,
                                HorizontalOptions = LayoutOptions.Center,
                                VerticalOptions = LayoutOptions.CenterAndExpand
                            };
                            Label lblAuth = new Label
                            {
                                IsVisible = false,
                                FontSize = 10,
                                Text = "Authorise",
                                TextColor = DataManager.Options.PathwayTextColour
                            };

                            sl_HorizontalAuth.Children.Add(lblAuth);
                            sl_HorizontalAuth.Children.Add(img);
                            sl_HorizontalAuth.GestureRecognizers.Add(AuthoriseGA);
                            sl_HorizontalAuth.IsVisible = true;

                            sl_List.Children.Add(new StackLayout
                            {
                                Padding = 0,
                                Children = { sl_HorizontalAuth }
                            });
                        }
                    }
                }

                // Returning false stops the timer after this single run.
                return false;
            });

            // This runs before the timer fires, so the spinner stops while the assign rows are
            // still to come.
            ai_Loading.IsRunning = false;
            ai_Loading.IsVisible = false;

            sl_List.FadeTo(1, 250, null);
            Pageloaded = true;
        }


        /// <summary>
        /// Rebuilds sl_List as event rows for the current folder. It runs synchronously, so all
        /// rows exist before the fade-in and before Pageloaded is set.
        /// </summary>
        void DrawEventList()
        {
            sl_List.Children.Clear();
            sl_List.Opacity = 0;

            var pc = (PathwayCarousel)p_ParentPage;

            List<PathwayItem> l_Items = new List<PathwayItem>();

            // Unlike DrawAuthorisations, the test here is greater than 0, so a category id of 0
            // lists events from every category. Items must also belong to the folder's pathway
            // group and have the folder as their Parent_Id.
            if (i_PathwayCategoryId > 0)
            {
                l_Items = this.DataManager.l_PathwayItems.Where(w => w.Action.ToLower() == "event" && w.Category_Id == i_PathwayCategoryId && w.Pathway_Group_Id == pc.pf_CurrentFolder.Pathway_Group_Id && w.Parent_Id == pc.pf_CurrentFolder.Id).ToList();
            }
            else
            {
                l_Items = this.DataManager.l_PathwayItems.Where(w => w.Action.ToLower() == "event" && w.Pathway_Group_Id == pc.pf_CurrentFolder.Pathway_Group_Id && w.Parent_Id == pc.pf_CurrentFolder.Id).ToList();
            }

            foreach (var pi in l_Items)
            {
                // ClassId stores the event's Action_Data so the tap handler can find its course
                // without capturing pi. Column 0 holds the icon, column 1 the description and
                // column 2 the completion mark.
                var gd = new Grid
                {
                    ClassId = pi.Action_Data.ToString(),
                    HeightRequest = 60,
                    Padding = 0,
                    ColumnSpacing = 5,
                    RowSpacing = 0,
                    BackgroundColor = DataManager.Options.AlternatingRowBackground2,
                    ColumnDefinitions =
                                {
                                    new ColumnDefinition{Width=60},
                                    new ColumnDefinition{Width=new GridLength(1, GridUnitType.Star)},
                                    new ColumnDefinition{Width=60}
                                },
                    RowDefinitions =
                                {
                                    new RowDefinition{Height=new GridLength(59, GridUnitType.Absolute)},
                                    new RowDefinition{Height=new GridLength(1, GridUnitType.Absolute)}
                                }
                };
                
                // When no icon matches Icon_Id, the source stays an empty string and the image
                // shows nothing.
                var categoryIcon = "";
                var icon = this.DataManager.l_PathwayIcons.FirstOrDefault(f => f.Id == pi.Icon_Id);
                if (icon != null)
                {
                    categoryIcon = icon.CDN_Address;
                }

                // Windows uses a plain Image, while other platforms use FFImageLoading's
                // CachedImage with 100 px downsampling. Both are added at the default cell, column
                // 0 and row 0.
                if (Device.OS == TargetPlatform.Windows)
                {
                    gd.Children.Add(new Image
                    {
                        Source = categoryIcon,
                        WidthRequest = 100,
                        HeightRequest = 10.2
                    });
                }
                else
                {
                    gd.Children.Add(new FFImageLoading.Forms.CachedImage
                    {
                        Source = categoryIcon,
                        WidthRequest = 100,
                        DownsampleWidth = 100,
                        HeightRequest = 10.2,
                        DownsampleHeight = 100,
                        Margin = 5
                    });
                }

                gd.Children.Add(new Label
                {
                    Text = pi.Description,
                    TextColor = DataManager.Options.DarkText,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 14
                }, 1, 0);


                #region Has This Event Been Completed Logic

                var gd2 = new Grid
                {
                    Padding = 0,
                    ColumnSpacing = 0,
                    RowSpacing = 0,
                    BackgroundColor = Color.Transparent,
                    RowDefinitions =
                                {
                                    new RowDefinition{Height=new GridLength(1, GridUnitType.Star)},
                                }
                };

                var img_completion = new Image
                {
                    WidthRequest = 30,
                    HeightRequest = 30,
                    Aspect = Aspect.Fill,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };

                // The tick is shown only when exactly one passed record matches the event id. Zero
                // matches, or two or more, leave the image without a source.
                if (this.DataManager.l_EventCourseNamesPassed.Count(c => c.EventCourseNamesId.ToString() == pi.Action_Data.ToString()) == 1)
                {
                    // BespokeCourseStatusIcons switches from the embedded tick to the configured
                    // CourseCompleteIcon.
                    if (!this.DataManager.Options.BespokeCourseStatusIcons)
                    {
                        img_completion.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.tick2.png");
                    }
                    else
                    {
                        img_completion.Source = this.DataManager.Options.CourseCompleteIcon;
                    }
                }

                gd2.Children.Add(img_completion);

                #endregion
                gd.Children.Add(gd2, 2, 0);

                sl_List.Children.Add(gd);
                sl_List.Children.Add(new BoxView
                {
                    HeightRequest = 0.75,
                    BackgroundColor = DataManager.Options.LightGrey,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                });

                // The command reads gd.ClassId when tapped, so each row opens its own event
                // course.
                gd.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command((x) =>
                    {
                        // Non-members are blocked unless the multi-level generic configuration has
                        // key 620 set to "1". DisplayAlert is not awaited, so return ends the
                        // handler at once.
                        if (!pg_PathwayGroup.Is_Member && this.DataManager.MultiUser.GenericConfigMultiLevel.Count(c => c.Generic_Configuration_Key_Id == 620 && c.Value == "1") == 0)
                        {
                            DisplayAlert("Warning!", "You must be assigned this section before accessing this event", "OK");
                            return;
                        }

                        // The course is looked up in the page's own l_EventCourseNames, not in
                        // DataManager. A missing entry shows the no-future-events alert instead of
                        // navigating.
                        var ec = l_EventCourseNames.FirstOrDefault(f => f.EventCourseNamesId.ToString() == gd.ClassId);
                        if (ec != null)
                            Navigation.PushAsync(new EventDates(this.DataManager, this, ec, null));
                        else
                            DisplayAlert("Not Available", "No future events have been scheduled for this course at present", "OK");
                    }),
                });
            }

            // The completion steps match DrawAuthorisations, but here every row already exists
            // when the list fades in.
            ai_Loading.IsRunning = false;
            ai_Loading.IsVisible = false;

            sl_List.FadeTo(1, 250, null);
            Pageloaded = true;
        }
    }
}
