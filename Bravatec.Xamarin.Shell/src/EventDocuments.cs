/*
 * Lists the documents attached to one event and opens a tapped document in a modal ViewDocument
 * page. The constructor shows a spinner and immediately calls the remote "GetDocuments" procedure
 * for the event's EventCourseId. The callback stores the list. An empty, null or failed result
 * shows a notice in mainGrid; otherwise Render builds one tappable row per document with
 * alternating background colours. Both outcomes end up in row 0 of mainGrid, which must exist
 * before the call is made.
 */
using System.Collections.Generic;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class EventDocuments : ContentPage
    {
        /// <summary>
        /// Source of the EventCourseId sent to GetDocuments.
        /// </summary>
        Events_View _events { get; set; }

        DataManager DataManager { get; set; }

        /// <summary>
        /// Assigned in the callback before Render is queued, and then only read by Render.
        /// </summary>
        private List<Documents> _documents;

        Grid mainGrid;

        /// <summary>
        /// Reading this property changes it: each read flips between the two alternating colours.
        /// Unless AlternatingRowBackground1 equals the field's initial value, three reads give
        /// Background1, Background2, Background1.
        /// </summary>
        private Color AlternatingRowColour
        {
            get
            {
                if (this.c_AlternatingRowColour == this.DataManager.Options.AlternatingRowBackground1)
                {
                    this.c_AlternatingRowColour = this.DataManager.Options.AlternatingRowBackground2;
                }
                else
                {
                    this.c_AlternatingRowColour = this.DataManager.Options.AlternatingRowBackground1;
                }
                return this.c_AlternatingRowColour;
            }
        }
        private Color c_AlternatingRowColour;

        public EventDocuments(DataManager dataManager, Events_View events)
        {
            this.DataManager = dataManager;
            _events = events;

            Title = this.DataManager.Options.EventLabelText + " Documents";

            BackgroundColor = this.DataManager.Options.PageBackground;

            mainGrid = new Grid
            {
                BackgroundColor = this.DataManager.Options.PageBackground,
                RowSpacing = 0,
                RowDefinitions = { new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) } }
            };

            // Placeholder spinner, replaced by Content assignments in Render or DisplayNotice.
            this.Content = new ActivityIndicator()
            {
                HeightRequest = 36,
                WidthRequest = 36,
                IsRunning = true,
                IsEnabled = true,
                IsVisible = true,
                Color = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            // The request starts in the constructor, so mainGrid and DataManager must already be
            // set above.
            GetDocuments();
        }

        private void GetDocuments()
        {
            // MultiUserId and DocumentType are fixed values; only ItemId depends on the event.
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetDocuments",
                new System.Collections.Generic.List<Param>
                {
                    new Param("MultiUserId", -1),
                    new Param("DocumentType", "EventCourse"),
                    new Param("ItemId", _events.EventCourseId)
                },
                GetDoucmentsComplete);
        }

        private void GetDoucmentsComplete(System.IAsyncResult result)
        {
            try
            {
                this._documents = DataManager.DataAccess.GetList<Documents>(result, true, null);

                // DisplayNotice queues its own work onto the main thread, so it can be called
                // straight from the callback.
                if(_documents == null || _documents.Count == 0)
                {
                    DisplayNotice();
                    return;
                }

                // Render creates views, so it is queued onto the main thread.
                Device.BeginInvokeOnMainThread(Render);
            }
            catch
            {
                // Any exception shows the same "no documents" notice as an empty list.
                DisplayNotice();
            }
        }

        private void Render()
        {
            Grid scrollGrid = new Grid
            {
                BackgroundColor = DataManager.Options.PageBackground,
                RowSpacing = 0
            };            

            // Grid row for the next document, advanced after each row is placed.
            int staggeredIndex = 0;
            foreach (var document in _documents)
            {
                scrollGrid.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(46, GridUnitType.Absolute)
                });

                // Read exactly once per row, because every read of AlternatingRowColour flips the
                // colour.
                Color backgroundColour = AlternatingRowColour;
                // StyleId keeps the row colour's R, G and B components as comma-separated text.
                Grid itemGrid = new Grid
                {
                    BackgroundColor = backgroundColour,
                    Padding = new Thickness(10, 0, 0, 0),
                    StyleId = backgroundColour.R + "," + backgroundColour.G + "," + backgroundColour.B,
                    Children =
                        {
                          new Label
                            {
                                TextColor = DataManager.Options.DarkText,
                                Text = document.FileName,
                                VerticalOptions = LayoutOptions.Center,
                                HorizontalOptions = LayoutOptions.Start
                            }
                        }
                };

                // create event delegate
                TapGestureRecognizer tapGesture = new TapGestureRecognizer();
                // Each iteration's foreach variable is distinct in C#, so each row opens its own
                // document.
                tapGesture.Tapped += (s, e) =>
                {
                    OpenDocument(document);
                };                
                itemGrid.GestureRecognizers.Add(tapGesture);
                scrollGrid.Children.Add(itemGrid, 0, staggeredIndex++);
            }
            
            // The whole list occupies row 0 of mainGrid and is wrapped in a ScrollView, replacing
            // the spinner.
            mainGrid.Children.Add(scrollGrid, 0, 0);
            Content = new ScrollView { Content = mainGrid };
        }

        void OpenDocument(Documents document)
        {
            // The modal push is not awaited.
            Navigation.PushModalAsync(new ViewDocument(DataManager, document));
        }

        void DisplayNotice()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Uses the same row 0 of mainGrid that Render would fill.
                mainGrid.Children.Add(new Label
                {
                    Text = "There are no documents attached to this " + DataManager.Options.EventLabelText + ".",
                    TextColor = DataManager.Options.DarkText,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(20, 0, 20, 0)
                }, 0, 0);

                Content = mainGrid;
            });
        }
    }
}
