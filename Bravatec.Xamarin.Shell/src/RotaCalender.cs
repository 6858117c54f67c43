/*
 * Shows the signed-in user's rota documents as a scrolling list of tappable rows. The constructor
 * lays out the list, an empty message and a spinner in one grid cell, then asks the service for
 * documents of type Rota for the current MultiUserId. The reply is sorted newest first off the
 * main thread. DrawRotas then builds one row per document on the main thread, and each row opens
 * its document in a modal ViewDocument page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The "Rotas" page: the signed-in user's rotas (documents of type "Rota"), newest first, each
    /// row giving its date and file; tapping a row opens the document.
    /// </summary>
    public class RotaCalender : MenuContainerPage
    {
        #region Fields
        private DataManager DataManager;
        private ActivityIndicator ai_Loading;
        private Label lbl_NoRotas;
        private StackLayout sl_Rotas;
        private List<Documents> l_Rotas = new List<Documents>();
        /// <summary>
        /// Starts as the default Color, so unless AlternatingRowBackground1 equals that, the first
        /// row gets AlternatingRowBackground1, the second AlternatingRowBackground2, and so on.
        /// </summary>
        private Color c_AlternatingRowColour;

        /// <summary>
        /// Each read flips between the two row colours, so read it once per row.
        /// </summary>
        private Color AlternatingRowColour
        {
            get
            {
                if (c_AlternatingRowColour == DataManager.Options.AlternatingRowBackground1)
                {
                    c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;
                }
                else
                {
                    c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground1;
                }

                return c_AlternatingRowColour;
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Builds the page and starts loading the user's rotas.
        /// </summary>
        public RotaCalender(DataManager dataManager) : base(false)
        {
            DataManager = dataManager;

            // A page title configured under the key Rotas replaces the default title.
            Title = DataManager.Options.PageTitles != null && DataManager.Options.PageTitles.Keys.Contains("Rotas") ? DataManager.Options.PageTitles["Rotas"] : "Rotas";
            BackgroundColor = DataManager.Options.PageBackground;

            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            Grid g_Body = new Grid { RowSpacing = 0 };

            sl_Rotas = new StackLayout { Spacing = 0 };
            // The scroll view, the no-rotas label and the spinner all sit in the grid's single
            // cell, so the label and spinner show over the list.
            g_Body.Children.Add(new ScrollView { Content = sl_Rotas });

            lbl_NoRotas = new Label { Text = "You have no rotas.", IsVisible = false, FontSize = 16, TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            g_Body.Children.Add(lbl_NoRotas);

            ai_Loading = new ActivityIndicator { IsVisible = true, IsRunning = true, WidthRequest = 30, HeightRequest = 30, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            g_Body.Children.Add(ai_Loading);

            Content = g_Body;

            // The reply goes to GetRotasCompleted, which runs off the main thread.
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetDocuments", new List<Param>
            {
                new Param("MultiUserId", DataManager.MultiUser.MultiUserId),
                new Param("DocumentType", "Rota")
            }, GetRotasCompleted);
        }
        #endregion

        #region Loading
        private void GetRotasCompleted(IAsyncResult result)
        {
            try
            {
                // Sorted before the hand-off to the main thread, so DrawRotas only lays out rows.
                l_Rotas = DataManager.DataAccess.GetList<Documents>(result).OrderByDescending(o => o.UploadDate).ToList();

                Device.BeginInvokeOnMainThread(DrawRotas);
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        private void DrawRotas()
        {
            ai_Loading.IsVisible = false;
            ai_Loading.IsRunning = false;
            // The message shows only when the reply held no rotas.
            lbl_NoRotas.IsVisible = l_Rotas.Count == 0;

            // Cleared first so a second draw does not add every row twice.
            sl_Rotas.Children.Clear();
            foreach (Documents d_Rota in l_Rotas)
            {
                Grid g_Row = new Grid { Padding = new Thickness(10, 5), RowSpacing = 2, BackgroundColor = AlternatingRowColour };
                // The upload date shows as weekday, day, month name and four-digit year, in the
                // device's current culture.
                g_Row.Children.Add(new Label { Text = d_Rota.UploadDate.ToString("dddd d MMMM yyyy"), FontSize = DataManager.Options.SecondaryTextSize, FontAttributes = FontAttributes.Bold, TextColor = DataManager.Options.DarkText }, 0, 0);
                g_Row.Children.Add(new Label { Text = d_Rota.FileName, FontSize = DataManager.Options.PrimaryTextSize, TextColor = DataManager.Options.DarkText }, 0, 1);

                TapGestureRecognizer tgr_Open = new TapGestureRecognizer();
                // Each loop pass has its own d_Rota, so every row opens its own document.
                tgr_Open.Tapped += (sender, e) =>
                {
                    Navigation.PushModalAsync(new ViewDocument(DataManager, d_Rota));
                };
                g_Row.GestureRecognizers.Add(tgr_Open);

                sl_Rotas.Children.Add(g_Row);
            }
        }
        #endregion
    }
}
