/*
 * Shows a training-record page: a header with the user's name and position, and a list of training
 * entries fetched from a remote data service. Each entry becomes a row with colours, an icon and,
 * for some entries, a right-hand attachment icon. Loading is a chain of asynchronous calls:
 * products used (when not yet cached), then training record documents, then the training records
 * themselves. Each step posts its UI work back to the main thread. The shared DataManager caches
 * products used and training record documents, and both the row builder and the tap handler read
 * those caches. Tapping a row opens a news item, a resource or an attached document, and a flag
 * blocks further taps until that action finishes or ten seconds pass.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;

namespace Bravatec.Xamarin.Shell
{
    public class StatsTrainingRecord : MenuContainerPage
    {
        private DataManager DataManager;
		private Stats s_ParentPage;
        private List<TrainingRecordDocument> _trainingRecordDocuments;

        Label lbl_Name;
        Label lbl_Position;

        Label lbl_NoRecordsMsg;
        ListView lv_List;
        ActivityIndicator ai_Loading;

        private int i_CurrentMultiUserId = 0;
        /// <summary>
        /// Toggles on every read, so successive rows alternate. Starting from Background2, the
        /// first read returns Background1, the second Background2, the third Background1 again.
        /// </summary>
        private Color AlternatingRowColour
        {
            get
            {
                if (c_AlternatingRowColour == DataManager.Options.AlternatingRowBackground1) c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;
                else c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground1;
                return c_AlternatingRowColour;
            }
        }
        /// <summary>
        /// Backing value for AlternatingRowColour. It is set to Background2 in the constructor and
        /// before each reload, so the first row of each load gets Background1.
        /// </summary>
        private Color c_AlternatingRowColour;

        /// <summary>
        /// Set while a tap action is in progress; ItemClicked ignores taps while it is true.
        /// </summary>
        bool _rowAction;

        /// <summary>
        /// Builds the whole layout up front and keeps the labels, list and spinner in fields so the
        /// asynchronous callbacks can update them later. It then starts loading data.
        /// </summary>
        public StatsTrainingRecord(DataManager dataManager, Stats ParentPage) : base(false)
        {

            DataManager = dataManager;
			s_ParentPage = ParentPage;

            c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;
            BackgroundColor = DataManager.Options.PageBackground;

            Padding = 0;

            // Uses a configured title under the "Training Record" key when one exists, otherwise
            // the literal text.
            Title = (DataManager.Options.PageTitles != null && DataManager.Options.PageTitles.Keys.Contains("Training Record")) ? DataManager.Options.PageTitles["Training Record"] : "Training Record";

            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            if (DataManager.Options.BackgroundImage != null)
            {
                BackgroundImage = DataManager.Options.BackgroundImage;
            }

            // The first three rows share leftover height equally and the fourth sizes to its
            // content. Nav buttons go in row 0, the header in row 1, row 2 stays empty, and the
            // list area is row 3.
            var l_Content = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = 0,
                BackgroundColor = DataManager.Options.PageBackground
            };
            l_Content.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Star)
            });
            l_Content.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Star)
            });
            l_Content.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Star)
            });
            l_Content.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            });

			// Added with no row or column, so it lands in row 0, column 0. Because it is added
			// first, it becomes Children[0], which ScrollNavButtonIntoView checks for.
			if (DataManager.MultiUser != null && s_ParentPage != null)
			{
				
				l_Content.Children.Add(new StatsNavButtons(DataManager,s_ParentPage,StatsPage.TrainingRecord));
			}

            // Header section
            var l_NameRow = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(15, 10,15,10)
            };
            // Initial text from the multi-user; LoadTrainingRecord overwrites it with the name
            // passed in.
            lbl_Name = new Label()
            {
                Text = DataManager.MultiUser.Firstname + " " + DataManager.MultiUser.Surname,
                FontSize = 16,
                TextColor = DataManager.Options.DarkText,
                HorizontalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.WordWrap,
                FontAttributes = FontAttributes.None
            };
            l_NameRow.Children.Add(lbl_Name);

            // Hidden when the position is blank, so no empty line takes space under the name.
            lbl_Position = new Label()
            {
                Text = !string.IsNullOrWhiteSpace(DataManager.MultiUser.Position) ? DataManager.MultiUser.Position : "",
                IsVisible = !string.IsNullOrWhiteSpace(DataManager.MultiUser.Position),
                FontSize = 14,
                TextColor = DataManager.Options.DarkText,
                HorizontalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.WordWrap,
                FontAttributes = FontAttributes.Italic,
            };

            l_NameRow.Children.Add(lbl_Position);

            l_Content.Children.Add(l_NameRow, 0, 1);
            // End Header Section

            // ListView Section
            lv_List = new ListView
            {
                RowHeight = 60,
                BackgroundColor = DataManager.Options.PageBackground,
                SeparatorVisibility = SeparatorVisibility.None,
                ItemTemplate = new DataTemplate(typeof(ListViewRowWithIconMoreText))

            };
            // Tap handling goes through ItemClicked, which also clears the selection.
            lv_List.ItemTapped += ItemClicked;
            // The list, the no-records label and the spinner all share row 3 and overlap, so only
            // their visibility decides what the user sees.
            l_Content.Children.Add(lv_List, 0, 3);
            // End ListView Section 

            // Activity Loader & No records
            lbl_NoRecordsMsg = new Label
            {
                Text = "No Records",
                IsVisible = false,
                FontSize = 16,
                TextColor = DataManager.Options.DarkText,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            l_Content.Children.Add(lbl_NoRecordsMsg, 0, 3);

            // Starts visible and running; it is hidden only when
            // GetMultiUserTrainingRecordsCompleted finishes building rows.
            ai_Loading = new ActivityIndicator
            {
                IsVisible = true,
                IsRunning = true,
                WidthRequest = 30,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            l_Content.Children.Add(ai_Loading, 0, 3);
            // End Activity Loader

            Content = l_Content;

            // Start to load training record for logged in user (if possible)
            if (DataManager.l_ProductsUsed.Count == 0)
            {
				// When products used are not cached and there is no parent page, they are fetched
				// first. GetProductsUsedCompleted then starts the record load, because row
				// building looks icons up in that list.
				if (s_ParentPage == null)
				{
					DataManager.DataAccess.GetData("GetProductsUsed",
						new List<Param>() {
						new Param ("Session", DataManager.SessionId ) },
						GetProductsUsedCompleted);
				}
            }
            else
            {
                // Products are already cached, so the record load can start straight away.
                LoadLoggedInUserTrainingRecord();
            }
            
        }
        /// <summary>
        /// Only acts when the first grid child is the nav button bar. That holds only when the
        /// constructor added it, so otherwise the header stack is first and nothing happens.
        /// </summary>
        internal void ScrollNavButtonIntoView(double deviceWidth)
        {
            if (((Grid)Content).Children[0] is StatsNavButtons)
            {
                ((StatsNavButtons)((Grid)Content).Children[0]).DelayedScrollIntoView(deviceWidth);
            }
        }
        /// <summary>
        /// Gathers the logged-in user's id, name and position and hands them to LoadTrainingRecord.
        /// </summary>
        internal void LoadLoggedInUserTrainingRecord()
        {
            
            // With no multi-user, id 0 is sent to the record queries.
            int i_MultiUserId = (DataManager.MultiUser != null) ? DataManager.MultiUser.MultiUserId : 0;
            // Prefers the single-user's name when one exists, otherwise uses the multi-user's
            // name.
            string s_Name = (DataManager.SingleUser != null) ? (DataManager.SingleUser.Firstname + " " + DataManager.SingleUser.Surname) : DataManager.MultiUser.Firstname + " " + DataManager.MultiUser.Surname;
            string s_Position = (DataManager.MultiUser != null && !string.IsNullOrWhiteSpace(DataManager.MultiUser.Position)) ? DataManager.MultiUser.Position : "";

            LoadTrainingRecord(i_MultiUserId, s_Name, s_Position);
        }

        /// <summary>
        /// Callback for the products-used request: caches the list in DataManager, then starts the
        /// record load on the main thread. Errors go to the shared fault handler and the load does
        /// not start.
        /// </summary>
        void GetProductsUsedCompleted(IAsyncResult result)
        {
            try
            {
                DataManager.l_ProductsUsed = DataManager.DataAccess.GetList<ProductsUsed>(result);

                Device.BeginInvokeOnMainThread(LoadLoggedInUserTrainingRecord);
            }
            catch (Exception e)
            {
                DataManager.GenericFaultHandling(e);
                
            }
        }
        /// <summary>
        /// Stores training record documents in DataManager and then reloads the logged-in user's
        /// record on the main thread.
        /// </summary>
        void GetProductDocumentsCompleted(IAsyncResult result)
        {
            try
            {
                DataManager.TrainingRecordDocuments = DataManager.DataAccess.GetList<TrainingRecordDocument>(result);

                Device.BeginInvokeOnMainThread(LoadLoggedInUserTrainingRecord);
            }
            catch (Exception e)
            {
                DataManager.GenericFaultHandling(e);
            }
        }

        /// <summary>
        /// First step of a load for any user. It fetches that user's training record documents,
        /// then resets the page on the main thread and requests the records themselves.
        /// </summary>
        internal void LoadTrainingRecord(int MultiUserId, string Name, string Position)
        {
            
            // The documents are fetched first so that row building and ItemClicked can match
            // entries to documents through DataManager.TrainingRecordDocuments.
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_TrainingRecordDocuments", new List<Param>() { new Param("MultiUserId", MultiUserId) }, ar =>
            {
                try
                {
                    DataManager.TrainingRecordDocuments = DataManager.DataAccess.GetList<TrainingRecordDocument>(ar);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Resets the row colour toggle so each reload starts its rows on the same
                        // colour.
                        c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;
                        i_CurrentMultiUserId = MultiUserId;
                        // Clears old rows and shows the spinner while the next request runs, so a
                        // previous user's rows are not shown under the new name.
                        lv_List.ItemsSource = null;
                        ai_Loading.IsVisible = true;
                        ai_Loading.IsRunning = true;
                        lbl_NoRecordsMsg.IsVisible = false;

                        lbl_Name.Text = Name;
                        if (!string.IsNullOrWhiteSpace(Position))
                        {
                            lbl_Position.Text = Position;
                            lbl_Position.IsVisible = true;
                        }
                        else
                        {
                            lbl_Position.Text = "";
                            lbl_Position.IsVisible = false;
                        }
                        // The record request is made from the main thread after the UI reset; its
                        // result arrives in GetMultiUserTrainingRecordsCompleted.
                        DataManager.DataAccess.CallMIRIVO(DataManager.SessionId, "TrainingRecordStatsQuery", new List<Param>() { new Param("MultiUserId", MultiUserId) }, GetMultiUserTrainingRecordsCompleted);
                    });
                }
                catch (Exception e)
                {
                    DataManager.GenericFaultHandling(e);
                }
            });
        }

        /// <summary>
        /// Builds one list row per returned record, drops rows that should be hidden, then shows
        /// the rows on the main thread. Row building runs on the callback's thread and touches no
        /// views until the final main-thread post.
        /// </summary>
        void GetMultiUserTrainingRecordsCompleted(IAsyncResult result)
        {
            try
            {
                var trainingrecord = DataManager.DataAccess.GetList<MIRIVOTrainingRecord>(result);
                List<TrainingRecordListViewItem> l_ItemsToDraw = new List<TrainingRecordListViewItem>();

                // A null or empty result leaves l_ItemsToDraw empty, which later shows the
                // no-records label.
                if (trainingrecord != null && trainingrecord.Count > 0)
                {
                    // Entries without a StartDate are dropped before sorting, so GetMirivoDateTime
                    // is only called on non-blank dates. Ordering by descending date puts the
                    // newest entry first. Its .Value assumes every non-blank StartDate parses to a
                    // date.
                    foreach (var tr in trainingrecord.Where(w => !string.IsNullOrWhiteSpace(w.StartDate)).OrderByDescending(o => o.StartDate.GetMirivoDateTime().Value))
                    {
						if (tr != null)
						{
							// Row fields are copied from the record. Only Supplier is passed
							// through DecodeEncodedNonAsciiCharacters; the checks below still
							// compare the raw tr.Supplier.
							var newitem = new TrainingRecordListViewItem
							{
								TitleTextColour = DataManager.Options.DarkText,
								HeaderTextColour = DataManager.Options.DarkerGrey,
								DescriptionTextColour = DataManager.Options.DarkerGrey,
								BackgroundColour = AlternatingRowColour,
								Description = tr.Description,
								EndDate = tr.EndDate,
								MultiUserId = tr.MultiUserId,
								Outcome = tr.Outcome,
								ProductId = tr.ProductId,
								StartDate = tr.StartDate,
								Supplier = tr.Supplier.DecodeEncodedNonAsciiCharacters()
							};

							// Sets a divider colour only for one specific branding name; other
							// brandings leave DividerColour unset.
							if(DataManager.Options.BrandingName == "Loungers")
							{
								newitem.DividerColour = DataManager.Options.DarkGrey;
							}

								// A right-hand attachment icon appears when a cached document's
								// TrainingRecordId equals this record's ProductId, or for resource
								// and news entries. These are the same cases ItemClicked acts on.
								if ((DataManager.TrainingRecordDocuments != null && DataManager.TrainingRecordDocuments.Any(t => t.TrainingRecordId == tr.ProductId))
									|| tr.Supplier == "*BRAVATEC e-Learning Resource"
									|| tr.Supplier == "*BRAVATEC e-Learning News") {
									// A fixed 38 by 38 cell with a small right margin keeps the
									// icon the same size in every row.
									var grid = new Grid () {				
										Margin = new Thickness (0, 0, 5, 0)
									};
									grid.RowDefinitions.Add (new RowDefinition () {
										Height = new GridLength (38, GridUnitType.Absolute)
									});
									grid.ColumnDefinitions.Add (new ColumnDefinition () {
										Width = new GridLength (38, GridUnitType.Absolute)
									});
									grid.VerticalOptions = LayoutOptions.Center;
									var attachImage = new CachedImageExtended () {
										Source = ImageSource.FromResource ("Bravatec.Xamarin.Shell.Images.menu_trainingrecord_grey.png"),
										HorizontalOptions = LayoutOptions.Center,
										VerticalOptions = LayoutOptions.Center,
										DownsampleToViewSize = true
									};
									grid.Children.Add (attachImage, 0, 0);

									newitem.RightIcon = grid;
								}

						   

							// Each supplier case sets the row icon and may mark the row hidden;
							// hidden rows are built but never added.
							bool isHidden = false;
							switch (tr.Supplier)
							{
							case "*BRAVATEC e-Learning":
							case "*BRAVATEC e-Learning Custom":
							
								// Example: a "Part Complete" record shows as "Incomplete" with an
								// end date of today in eight-digit yyyyMMdd form. Only the row
								// changes; tr keeps its values.
								if (tr.Outcome == "Part Complete")
								{
									newitem.Outcome = "Incomplete";
									newitem.EndDate = DateTime.Now.ToString("yyyyMMdd");
								}
								if (tr.Supplier == "*BRAVATEC e-Learning")
								{
									// Standard courses match on ProductId against the cached
									// products used.
									var product = DataManager.l_ProductsUsed.FirstOrDefault(f => f.ProductId == tr.ProductId);
									if (product != null)
									{
										newitem.IconUrl = product.IconUrl.GetUrl();
									}
									else
									{
										// A standard course with no matching product is left out
										// of the list.
										isHidden = true;
									}
								}else if(tr.Supplier == "*BRAVATEC e-Learning Custom")
								{
									// Custom courses match on CustomCourseId instead; when none
									// matches, the row is still shown, just without an icon URL.
									var product = DataManager.l_ProductsUsed.FirstOrDefault(f => f.CustomCourseId == tr.ProductId);

									if (product != null)
									{
										newitem.IconUrl = product.ImageUrl.GetUrl();
									}
								}
								break;
							case "*BRAVATEC e-Learning Complaint":
								// Each admin-type supplier is shown only when the matching admin
								// flag on the multi-user has a value and that value is 1. A null
								// flag or any other value hides the row.
								if(!(DataManager.MultiUser.ComplaintsAdmin.HasValue && DataManager.MultiUser.ComplaintsAdmin.Value == 1))
								{
									isHidden = true;
								}
								else
								{
									newitem.IconUrl = "http://www.learning-portal.example/MobileApp/images/ComplaintsImage.png";
								}
								break;
							case "*BRAVATEC e-Learning Incident":
								if (!(DataManager.MultiUser.IncidentAdmin.HasValue && DataManager.MultiUser.IncidentAdmin.Value == 1))
								{
									isHidden = true;
								}
								else
								{
									newitem.IconUrl = "http://www.learning-portal.example/MobileApp/images/IncidentImage.png";
								}
								break;
							case "*BRAVATEC e-Learning Enforcement Liaison":
								if (!(DataManager.MultiUser.EnforcementLiaisonAdmin.HasValue && DataManager.MultiUser.EnforcementLiaisonAdmin.Value == 1))
								{
									isHidden = true;
								}
								else
								{
									newitem.IconUrl = "http://www.learning-portal.example/MobileApp/images/EnforcementLiaisonImage.png";
								}
								break;
							case "*BRAVATEC e-Learning Enquiry":
								if (!(DataManager.MultiUser.EnquiriesAdmin.HasValue && DataManager.MultiUser.EnquiriesAdmin.Value == 1))
								{
									isHidden = true;
								}
								else
								{
									newitem.IconUrl = "http://www.learning-portal.example/MobileApp/images/EnquiriesImage.png";
								}
								break;
							case "*BRAVATEC e-Learning News":
								// News entries are hidden for one specific MultiId and shown with
								// a news icon for every other account.
								if (DataManager.MultiUser.MultiId == 2805)
								{
									isHidden = true;
								}
								else
								{
									newitem.IconUrl = "http://www.learning-portal.example/MobileApp/images/NewsImage.png";
								}
								break;
							case "*BRAVATEC Appraisal":
								// The displayed supplier is replaced, and the description is
								// picked by MultiId: two specific ids get their own labels and all
								// others get "Appraisal".
								newitem.Supplier = "*BRAVATEC e-Learning Appraisal*";
								if (DataManager.MultiUser.MultiId == 29517)
								{
									newitem.Description = "Review";
								}
                                else if (DataManager.MultiUser.MultiId == 18870)
                                {
                                    newitem.Description = "PDR";
                                }
                                else
								{
									newitem.Description = "Appraisal";
								}
								newitem.IconUrl = "http://www.learning-portal.example/MobileApp/images/AppraisalsImage.png";
								break;
							case "*BRAVATEC e-Learning Resource":
								newitem.IconUrl = "http://www.learning-portal.example/MobileApp/images/BookshelfImage.png";
								break;
							case "*BRAVATEC Role":
								newitem.IconUrl = "http://www.learning-portal.example/MobileApp/images/RolesImage.png";
								break;
							case "*BRAVATEC Event":
								newitem.IconUrl = "http://www.learning-portal.example/MobileApp/images/EventsImage.png";
								break;
							// Any supplier not listed above gets the generic training record icon
							// and is never hidden.
							default:
								newitem.IconUrl = "http://www.learning-portal.example/MobileApp/images/TrainingRecordImage.png";
								break;
							}

							// Rows keep the order of the descending date sort, so the newest entry
							// is first.
							if (!isHidden)
							{
								l_ItemsToDraw.Add(newitem);
							}
						}
					}
                }


                // Views may only be changed on the main thread; this swaps in the rows and hides
                // the spinner in one step.
                Device.BeginInvokeOnMainThread(() =>
                {
						lv_List.ItemsSource = l_ItemsToDraw;

					// The no-records label shows only when nothing survived filtering, including
					// when the service returned no records.
					lbl_NoRecordsMsg.IsVisible = (l_ItemsToDraw.Count == 0);
						ai_Loading.IsRunning = false;
					ai_Loading.IsVisible = false;
                });
            }
            catch (Exception e)
            {
                DataManager.GenericFaultHandling(e);
            }
        }
            /// <summary>
            /// Runs the action for a tapped row. Clearing SelectedItem removes the highlight so the
            /// same row can be tapped again.
            /// </summary>
            private void ItemClicked(object sender, ItemTappedEventArgs e)
        {
            // Casts the tapped item to MIRIVOTrainingRecord. The list is filled with
            // TrainingRecordListViewItem objects, so this relies on that type converting to
            // MIRIVOTrainingRecord. If the cast yields null, the tr.Supplier check below throws.
            var tr = e.Item as MIRIVOTrainingRecord;
            ((ListView)sender).SelectedItem = null;

            // A tap is ignored while a previous action is still running.
            if (_rowAction)
            {
                return;
            }

            _rowAction = true;

            // Fallback release of the guard: after ten seconds it clears _rowAction. Returning
            // false runs the timer only once.
            Device.StartTimer(TimeSpan.FromSeconds(10), () => {
                _rowAction = false;
                return false;
            });
            // News entries fetch the item by ProductId and the record's MultiUserId, then push a
            // NewsView with the first result.
            if (tr.Supplier == "*BRAVATEC e-Learning News")
            {
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_News_Item", new List<Param>() { new Param("Id", tr.ProductId), new Param("MultiUserId", tr.MultiUserId) }, ar =>
                {
                    try
                    {
                        var news = DataManager.DataAccess.GetList<NewsWithReadFlag>(ar);

                        // An empty result releases the guard at once, so the user can tap again
                        // without waiting for the timer.
                        if (news == null || news.Count == 0)
                        {
                            _rowAction = false;
                            return;
                        }

                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            // The guard is cleared only after the navigation push completes.
                            await Navigation.PushAsync(new NewsView(DataManager, null, news[0]));
                            _rowAction = false;
                        });
                    }
                    catch (Exception ex)
                    {
                        DataManager.GenericFaultHandling(ex);
                        _rowAction = false;
                    }
                });
            }
            // Resource entries hand opening to the resource manager for that ProductId. The guard
            // is cleared when its ResourceOpened event fires.
            if (tr.Supplier == "*BRAVATEC e-Learning Resource")
            {
                var l_Loader = ResourceManager.GetManager(tr.ProductId);
                // Removing the handler before adding it keeps a single subscription when the same
                // resource is tapped again.
                l_Loader.ResourceOpened -= OnResourceLoad;
                l_Loader.ResourceOpened += OnResourceLoad;
                l_Loader.PrepareOpen();
            }
            // These checks are separate ifs, not else-ifs. A row that is both a news or resource
            // entry and has a matching document runs both actions.
            if (DataManager.TrainingRecordDocuments != null && DataManager.TrainingRecordDocuments.Any(t => t.TrainingRecordId == tr.ProductId))
            {
                // Takes the first cached document entry for this ProductId; its DocumentType and
                // TrainingRecordId select which documents are fetched.
                var trainingRecordToUpdate = DataManager.TrainingRecordDocuments.FirstOrDefault(t => t.TrainingRecordId == tr.ProductId);

                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetDocuments", 
                    new List<Param>() { new Param("MultiUserId", DataManager.MultiUser.MultiUserId), 
                                        new Param("DocumentType", trainingRecordToUpdate.DocumentType),
                                        new Param("ItemId", trainingRecordToUpdate.TrainingRecordId) }, ar =>
                {
                    try
                    {
                        var documents = DataManager.DataAccess.GetList<Documents>(ar);

                        if (documents == null || documents.Count() == 0)
                        {
                            _rowAction = false;
                            return;
                        }

                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            // Shows the first returned document modally, then releases the guard.
                            await Navigation.PushModalAsync(new ViewDocument(DataManager, documents[0]));
                            _rowAction = false;
                        });
                    }
                    catch
                    {
                        // Unlike the news branch, any failure here only releases the guard and is
                        // not passed to GenericFaultHandling.
                        _rowAction = false;
                    }
                });
            }
        }

        /// <summary>
        /// Raised by the resource manager once a resource opens; it re-enables row taps.
        /// </summary>
        private void OnResourceLoad(object sender, EventArgs args)
        {
            _rowAction = false;
        }
        
    }
}
