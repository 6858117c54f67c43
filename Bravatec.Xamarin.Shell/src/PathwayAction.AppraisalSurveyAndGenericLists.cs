/*
 * Builds the tappable rows of the shared list layout `sl_List` for three kinds of content: a
 * user's appraisals, surveys, and generic pathway items. Each draw method clears the list, adds
 * one grid row per item, fades the list in and hides the `ai_Loading` spinner. Appraisal and
 * survey taps push a detail page. Generic items encode their action in the tap target's `ClassId`
 * and share one tap recognizer, which decodes it and opens a resource, an e-learning product, a
 * resource category or a new carousel. `OpenProducts` picks how a product is launched from flags
 * on the cached product list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using FFImageLoading.Forms;
using Bravatec.Xamarin.Forms.Menu;

namespace Bravatec.Xamarin.Shell
{
    public partial class PathwayAction : MenuContainerPage
    {
        #region Draw Functions
        /// <summary>
        /// Marshals all work onto the UI thread, so the list can be supplied from a data-access
        /// callback; a null or empty list just clears the rows and hides the spinner.
        /// </summary>
        void DrawUserAppraisals(List<AppraisalAssignView> AppraisalsList)
        {
            Device.BeginInvokeOnMainThread(() =>
            {

                sl_List.Children.Clear();

                if (AppraisalsList?.Count > 0)
                {
                    // Rows are added while the list is invisible and then faded in together at the
                    // end of the branch.
                    sl_List.Opacity = 0;

                    // Newest assignments come first; items with no AssignDate sort last because a
                    // null nullable date compares lower than any value.
                    foreach (AppraisalAssignView aav in AppraisalsList.OrderByDescending(o => o.AssignDate))
                    {
                        var g_App = new Grid()
                        {
                            BackgroundColor = DataManager.Options.AlternatingRowBackground2,
                            HeightRequest = 50,
                            Padding = 0,
                            ColumnSpacing = 3
                        };

                        g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30, GridUnitType.Absolute) });                //Icon
                        g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });                   //Title
                        g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                        // A primary-coloured strip in the 30-unit icon column marks appraisals
                        // whose status names the employee or is exactly "Awaiting Both".
                        if (aav.AppraisalStatus.Contains("Employee") || aav.AppraisalStatus == "Awaiting Both")
                            g_App.Children.Add(new BoxView { WidthRequest = 18, HeightRequest = 50, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, BackgroundColor = DataManager.Options.Primary });

                        var l_Title = new Label() { TextColor = DataManager.Options.DarkText, VerticalOptions = LayoutOptions.Center, FontSize = 13 };
                        if (aav.CompleteDate.HasValue)
                        {
                            // For example, "Review - Complete (05/03/2021)", with the completion
                            // date in day/month/year order.
                            l_Title.Text = aav.Title + " - " + aav.AppraisalStatus + " (" + aav.CompleteDate.Value.ToString("dd/MM/yyyy") + ")";
                        }
                        else
                        {
                            l_Title.Text = aav.Title + " - " + aav.AppraisalStatus;
                        }

                        // Left 1 and right 3 span the title across columns 1 and 2 in row 0.
                        g_App.Children.Add(l_Title, 1, 3, 0, 1);

                        // A missing AssignDate leaves just "Assigned: " with no date.
                        var l_Date = new Label() { Text = "Assigned: " + (aav.AssignDate != null ? aav.AssignDate.Value.ToString("dd/MM/yyyy") : ""), TextColor = DataManager.Options.DarkText, VerticalOptions = LayoutOptions.Center, FontSize = 13 };
                        g_App.Children.Add(l_Date, 3, 0);

                        sl_List.Children.Add(g_App);

                        g_App.GestureRecognizers.Add(new TapGestureRecognizer
                        {
                            Command = new Command(x =>
                            {
                                // Dims the row and fades it back over 250 ms as tap feedback
                                // before acting.
                                g_App.Opacity = 0.5;
                                g_App.FadeTo(1, 250);
                                // The appraisal with id 389 is never opened here; the alert is
                                // shown and the handler returns.
                                if (aav.AppraisalId == 389)
                                {
                                    DisplayAlert("Oops!", "You cannot access the Care Certificate on a mobile device", "OK");
                                    return;
                                }
                                else
                                    Navigation.PushAsync(new AppraisalsContent(DataManager, aav.EmployeeMultiUserId, "Employee", aav));
                            })
                        });
                    }

                    sl_List.FadeTo(1, 250);
                }

                ai_Loading.IsVisible = false;
                ai_Loading.IsRunning = false;
            });
        }

        /// <summary>
        /// Same row layout and UI-thread handling as the appraisal list, but items keep their given
        /// order and no status strip is drawn.
        /// </summary>
        void DrawSurveyList(List<SurveyList> SurveysList)
        {
            Device.BeginInvokeOnMainThread(() =>
            {

                sl_List.Children.Clear();

                if (SurveysList?.Count > 0)
                {
                    sl_List.Opacity = 0;

                    foreach (var aav in SurveysList)
                    {
                        var g_App = new Grid()
                        {
                            BackgroundColor = DataManager.Options.AlternatingRowBackground2,
                            HeightRequest = 50,
                            Padding = 0,
                            ColumnSpacing = 3
                        };
                        g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30, GridUnitType.Absolute) });                //Icon
                        g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });                   //Title
                        g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                        var l_Title = new Label() { TextColor = DataManager.Options.DarkText, VerticalOptions = LayoutOptions.Center, FontSize = 13 };
                        l_Title.Text = aav.Title + " - " + aav.Status;

                        g_App.Children.Add(l_Title, 1, 3, 0, 1);

                        // The newline puts the formatted start date under the "Assigned:" caption.
                        var l_Date = new Label() { Text = "Assigned:\n" + aav.StartDateFormatted, TextColor = DataManager.Options.DarkText, VerticalOptions = LayoutOptions.Center, FontSize = 13 };
                        g_App.Children.Add(l_Date, 3, 0);

                        sl_List.Children.Add(g_App);

                        g_App.GestureRecognizers.Add(new TapGestureRecognizer
                        {
                            Command = new Command(x =>
                            {
                                g_App.Opacity = 0.5;
                                g_App.FadeTo(1, 250);
                                // Opens the survey detail page, passing null as the second
                                // argument together with the tapped survey.
                                Navigation.PushAsync(new SurveyInfo(DataManager, null, aav));
                            })
                        });
                    }

                    sl_List.FadeTo(1, 250);
                }

                ai_Loading.IsVisible = false;
                ai_Loading.IsRunning = false;
            });
        }

        /// <summary>
        /// Unlike the other draw methods this runs on the calling thread, so it must be called from
        /// the UI thread; a null list would throw in the loop.
        /// </summary>
        void DrawGenericList(List<PathwayItem> l_Items)
        {
            sl_List.Children.Clear();
            sl_List.Opacity = 0;

            // One recognizer is shared by every row, so the handler attached after the loop learns
            // which row was tapped only from the sender's `ClassId`.
            var tgr = new TapGestureRecognizer();

            foreach (var p_Item in l_Items)
            {
                var g_Row = new Grid() { BackgroundColor = DataManager.Options.AlternatingRowBackground2, HeightRequest = 50, Padding = 0, ColumnSpacing = 3 };
                g_Row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30, GridUnitType.Absolute) });                //Icon
                g_Row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });                   //Title
                g_Row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                string s_Icon = "";
                // An item whose Icon_Id matches no entry in `l_PathwayIcons` simply gets no icon
                // image.
                var p_Icon = DataManager.l_PathwayIcons.FirstOrDefault(f => f.Id == p_Item.Icon_Id);
                if (p_Icon != null)
                {
                    s_Icon = p_Icon.CDN_Address;
                    var img_Icon = new CachedImage { Source = s_Icon, WidthRequest = 20, HeightRequest = 20, Margin = 5 };
                    g_Row.Children.Add(img_Icon);
                }

                var l_Title = new Label() { TextColor = DataManager.Options.DarkText, VerticalOptions = LayoutOptions.Center, FontSize = 13 };
                l_Title.Text = p_Item.Description;
                g_Row.Children.Add(l_Title, 1, 3, 0, 1);

                // The transparent box covers the title columns and carries the action, action data
                // and category id joined by underscores, with -1 when there is no category, e.g.
                // "resource_12_5" or "label__-1".
                var bv_Tap = new BoxView
                {
                    ClassId = p_Item.Action + "_" + p_Item.Action_Data + "_" + (p_Item.Category_Id.HasValue ? p_Item.Category_Id.Value.ToString() : "-1"),
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    GestureRecognizers = { tgr }
                };

                g_Row.Children.Add(bv_Tap, 1, 3, 0, 1);

                sl_List.Children.Add(g_Row);
            }

            sl_List.FadeTo(1, 250);
            ai_Loading.IsVisible = false;
            ai_Loading.IsRunning = false;

            tgr.Tapped += (sender, e) =>
            {
                //Use ClassId + Action data 
                var s_ClassId = ((BoxView)sender).ClassId;
                // Splitting at the first and last underscore keeps any underscores inside the
                // action data, e.g. "elearning_a_b_7" gives "elearning", "a_b" and "7".
                int i_First = s_ClassId.IndexOf('_');
                int i_Last = s_ClassId.LastIndexOf('_');
                var s_Data = new string[] { s_ClassId.Substring(0, i_First), s_ClassId.Substring(i_First + 1, i_Last - i_First - 1), s_ClassId.Substring(i_Last + 1) };
                var s_Action = s_Data[0];
                var s_ActionData = s_Data[1];
                int i_CategoryId = 0;
                // A non-numeric category part leaves the id at 0; the "-1" placeholder parses to
                // -1.
                int.TryParse(s_Data[2], out i_CategoryId);
                PathwayFolder p_parentFolder = null;

                // A parent folder is passed on only when this page was opened from a carousel, a
                // multi-user is set and the action is not exactly "N/A"; otherwise the new
                // carousel gets null.
                if (p_ParentPage is PathwayCarousel)
                {
                    if (DataManager.MultiUser != null && s_Action != "N/A")
                        p_parentFolder = ((PathwayCarousel)p_ParentPage).pf_CurrentFolder;
                }

                // Matching is case-insensitive, so the encoded action may be in any case.
                switch (s_Action.ToLower())
                {
                    case "resource":
                    case "resource non mandatory":
                        // The action data must be an integer resource id here, or int.Parse
                        // throws.
                        DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetResourceById", new List<Param> { new Param("ResourceId", int.Parse(s_ActionData)) },
                            result =>
                        {
                            var l_Res = DataManager.DataAccess.GetList<Resources>(result);

                            if (l_Res != null && l_Res.Count > 0)
                            {
                                // The found resource is kept in the `r_ClickedResource` field,
                                // which the nested storage-URL callback reads back.
                                r_ClickedResource = l_Res[0];

                                // Absolute web addresses are opened directly; any other file name
                                // is looked up in the "resources" storage container as
                                // "{ResourceId}_{FileName}", e.g. "42_guide.pdf", and opened at
                                // the returned URL.
                                if (r_ClickedResource.FileName.ToLower().StartsWith("http://") || r_ClickedResource.FileName.ToLower().StartsWith("https://"))
                                {
                                    OpenBookshelfItem(Convert.ToInt32(r_ClickedResource.ResourceId), r_ClickedResource.FileName, r_ClickedResource.Description, false);
                                }
                                else
                                    DataManager.DataAccess.GetData("GetAzureStorageUrl", new List<Param> { new Param("Session", DataManager.SessionId), new Param("ContainerName", "resources"), new Param("FileName", Convert.ToInt32(r_ClickedResource.ResourceId) + "_" + r_ClickedResource.FileName) },
                                        ar =>
                                        {
                                            var blobUrl = DataManager.DataAccess.GetObject<StringResult>(ar).Value;

                                            OpenBookshelfItem(Convert.ToInt32(r_ClickedResource.ResourceId), blobUrl, r_ClickedResource.Description, false);
                                            return;
                                        });
                            }
                        });
                        break;

                    case "elearning":
                        // The products list is fetched only when the cache is empty and no fetch
                        // is already flagged as running; otherwise the cached list is searched at
                        // once.
                        if (DataManager.l_ProductsUsed.Count == 0 && !b_GettingProds)
                        {
                            b_GettingProds = true;
                            DataManager.DataAccess.GetData("GetProductsUsed", new List<Param> { new Param("Session", DataManager.SessionId) },
                                ar =>
                                {
                                    DataManager.l_ProductsUsed = DataManager.DataAccess.GetList<ProductsUsed>(ar);
                                    // The fetch result arrives in a data-access callback, so
                                    // opening the product is moved back onto the UI thread.
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        OpenProducts(s_ActionData);
                                    });
                                });
                        }
                        else
                            OpenProducts(s_ActionData);
                        break;

                    case "resource category":
                        DataManager.DataAccess.CallProcedure(DataManager.SessionId, "sp_MultiUsers_ResourceCategory", new List<Param>
                        {
                            new Param("MultiUserId", DataManager.MultiUser.MultiUserId),
                            new Param("ExcludeEmptyCategories", 1)
                        },
                            ar =>
                        {
                            // Stores the parsed category id in the `i_ActionData` field before the
                            // category list is refreshed, leaving it for
                            // `GetResourcesByCategoryCompleted`.
                            int.TryParse(s_ActionData, out i_ActionData);
                            DataManager.l_ResourceCategories = DataManager.DataAccess.GetList<ResourceCategories>(ar);
                            // The refreshed categories are saved to the data manager first, then
                            // the resources of the tapped category are requested and handled by
                            // `GetResourcesByCategoryCompleted`.
                            DataManager.DataAccess.GetData("GetResourcesByCategory", new List<Param> { new Param("Session", DataManager.SessionId), new Param("CategoryId", "int", s_ActionData) }, GetResourcesByCategoryCompleted);
                        });
                        break;

                    // Label rows are display-only and ignore taps.
                    case "label":
                        break;

                    default:
                        Page NewPage = null;
                        // Any other action opens a new carousel for that action and category,
                        // pushed onto the application's main navigation stack rather than this
                        // page's.
                        NewPage = new PathwayCarousel(DataManager, p_parentFolder, pg_PathwayGroup, i_CategoryId, false, s_Action);
                        Application.Current.MainPage.Navigation.PushAsync(NewPage);
                        break;
                }
            };
        }

        /// <summary>
        /// Finds a product whose ProductId or CustomCourseId, as text, equals the action data; if
        /// none matches, the tap does nothing.
        /// </summary>
        void OpenProducts(string s_Data)
        {
            var product = DataManager.l_ProductsUsed.FirstOrDefault(f => f.ProductId.ToString() == s_Data || f.CustomCourseId.ToString() == s_Data);

            if (product != null)
            {
                // A live HTML5 product that is enabled is launched with the last flag false;
                // otherwise one with a SCORM launch URL is launched with it true.
                if (product.HTML5Live == 1 && product.Enabled)
                {
                    CheckConnectionBeforeLaunch(product.ProductId, product.CustomCourseId, product.Title, false);
                }
                else if(!string.IsNullOrWhiteSpace(product.ScormLaunchUrl))
                {
                    CheckConnectionBeforeLaunch(product.ProductId, product.CustomCourseId, product.Title, true);
                }
                else
                {
                    // When neither launch route applies, the attempt is recorded as a
                    // button-navigation activity, the `_isNavigating` flag is reset and the
                    // product's own disabled title and reason are shown, with default texts when
                    // those are blank.
                    DataManager.RecordActivity((int)DataManager.ActivityTypes.ButtonNavigation, "Courses - Attempted Launch ProductId:" + product.ProductId.ToString());
                    _isNavigating = false;
                    DisplayAlert(string.IsNullOrWhiteSpace(product.DisabledTitle) ? "This course is not available on this platform." : product.DisabledTitle, string.IsNullOrWhiteSpace(product.DisabledReason) ? "You need to take this course on a Silverlight enabled computer." : product.DisabledReason, "OK");
                }
            }
        }
        #endregion
    }
}
