/*
 * Shows the current user's messages on two tabs, Inbox and Sent, with a search box, a Compose
 * button and an optional delete icon on each row. The constructor only builds the layout. Each
 * time the page appears, OnAppearing calls LoadMessages, which starts an asynchronous
 * stored-procedure call with GetMessagesCompleted as the callback. That callback stores the rows
 * in l_Messages and, on the main thread, calls DrawMessages, which filters the rows by the search
 * text and splits them into the two lists by comparing CreateId with the current user's id. The
 * selected tab is not stored in a field; it is read from the tab grids' background colours.
 * BuildMessage is a separate static helper that renders one message as an HTML document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

using Xamarin.Forms;

using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using FFImageLoading.Forms;


namespace Bravatec.Xamarin.Shell {
    public class MessagesPage : MenuContainerPage {
        /// <summary>
        /// Shared object that supplies options, the session id, the current user, data access and
        /// activity logging; the constructor replaces its DataAccess.
        /// </summary>
        DataManager DataManager;

        /// <summary>
        /// The tab grids also hold the tab state: whichever one has MessagesSelectedTabBackground
        /// is the active tab, both for SwitchTab and for SetNoMessagesLabelVisibility.
        /// </summary>
        private Grid g_InboxBtn, g_SentBtn;
        private Entry e_Search;
        private Button btn_Compose;
        private ListView lv_Inbox, lv_Sent;
        private ActivityIndicator ai_Loading;
        private Label lbl_NoMessages, lbl_Inbox, lbl_Sent;
        private enum Tab { Inbox, Sent }
        /// <summary>
        /// Unfiltered rows from the last load. It is null until GetMessagesCompleted succeeds;
        /// DrawMessages reads it and ArchiveMessage removes deleted rows from it.
        /// </summary>
        internal List<GetMultiUserMessagesResult> l_Messages;
        /// <summary>
        /// Id of a message to open automatically after the first load; zero or less means none.
        /// </summary>
        private int i_MessageIdToLoad;
        /// <summary>
        /// b_Clicked stops a second tap from pushing a second message view; OnAppearing clears it
        /// when the page is shown again.
        /// </summary>
        private bool GarbageCollected = false, b_Clicked = false;

        public MessagesPage(DataManager dataManager, int MessageIdToLoad = 0) : base(false) {
            DataManager = dataManager;

            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            this.BackgroundColor = DataManager.Options.PageBackground;
            // Uses the "Messages" entry of PageTitles when the dictionary exists and has that key,
            // otherwise the literal "Messages".
            this.Title = DataManager.Options.PageTitles != null && DataManager.Options.PageTitles.Keys.Contains("Messages") ? DataManager.Options.PageTitles["Messages"] : "Messages";

            // Every later CallProcedure and GetList on this page goes through this new DataAccess
            // instance.
            DataManager.DataAccess = new DataAccess();
            i_MessageIdToLoad = MessageIdToLoad;

            var g_Content = new Grid {
                BackgroundColor = DataManager.Options.PageBackground,
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            // Grid.Add(view, left, right, top, bottom) uses exclusive end indices, so the image
            // covers columns 0–1 and rows 0–4, behind the tabs, the search box and the lists.
            if (DataManager.Options.MenuBackgroundImage != null) {
                g_Content.Children.Add(new Image() {
                    Source = DataManager.Options.MenuBackgroundImage,
                    Aspect = Aspect.AspectFill
                }, 0, 2, 0, 5);
            }
            // Row 0 holds the tab strip, row 1 the search box, rows 3–4 the lists, spinner and
            // empty label, and row 5 the Compose button; only the background image covers row 2.
            g_Content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(50) });
            g_Content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            g_Content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            g_Content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            g_Content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            g_Content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

            /* Inbox Button */
            g_InboxBtn = new Grid {
                BackgroundColor = DataManager.Options.MessagesSelectedTabBackground
            };
            lbl_Inbox = new Label() { Text = "Inbox", TextColor = DataManager.Options.MessagesSelectedTabText, FontSize = 15, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            g_InboxBtn.Children.Add(lbl_Inbox);
            // Taps are ignored while the spinner runs. This keeps SwitchTab, which reads both
            // lists' ItemsSource, from running before DrawMessages has set them. If loading fails,
            // the spinner keeps running and the tabs stay inert.
            g_InboxBtn.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => {
                    if (!ai_Loading.IsRunning)
                        SwitchTab(Tab.Inbox);
            }) });
            g_Content.Children.Add(g_InboxBtn, 0, 0);
            /* Inbox Button */

            /* Sent Button */
            g_SentBtn = new Grid {
                BackgroundColor = DataManager.Options.MessagesTabBackground
            };
            lbl_Sent = new Label() { Text = "Sent", TextColor = DataManager.Options.MessagesTabText, FontSize = 15, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            g_SentBtn.Children.Add(lbl_Sent);
            g_SentBtn.GestureRecognizers.Add(new TapGestureRecognizer {
                Command = new Command(() => {
                    if (!ai_Loading.IsRunning)
                        SwitchTab(Tab.Sent);
                })
            });
            g_Content.Children.Add(g_SentBtn, 1, 0);
            /* Sent Button */

            e_Search = new Entry {
                IsEnabled = false,
                PlaceholderColor = DataManager.Options.PlaceholderTextColour,
                BackgroundColor = DataManager.Options.SearchBar,
                TextColor = DataManager.Options.DarkText,
                Placeholder = "Search",
                VerticalOptions = LayoutOptions.Center,
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };
            // Every keystroke logs the full search text and rebuilds both lists from l_Messages.
            // The entry starts disabled and only DrawMessages enables it, so l_Messages is set by
            // the time this runs.
            e_Search.TextChanged += (object sender, TextChangedEventArgs e) => {
                DataManager.RecordActivity((int)DataManager.ActivityTypes.Search, "Messages - Search Text Changed - " + e_Search.Text);
                DrawMessages();
            };
            g_Content.Children.Add(new Frame { BackgroundColor = DataManager.Options.SearchBackground, Padding = 5, HasShadow = false, Content = e_Search }, 0, 2, 1, 2);

            btn_Compose = new BackgroundButton {
                BackgroundColor = DataManager.Options.ComposeButtonBackground,
                TextColor = DataManager.Options.ButtonText,
                FontFamily = DataManager.Options.TextFamily,
                FontSize = DataManager.Options.LargeTextSize,
                FontAttributes = FontAttributes.Bold,
                BorderRadius = DataManager.Options.MainButtonBorders,
                Text = "Compose"
            };
            btn_Compose.Clicked += (object sender, EventArgs e) => {
                DataManager.RecordActivity((int)DataManager.ActivityTypes.ButtonNavigation, "Messages - Compose Message Button");
                // Opens an empty compose page (no recipient, normal type, no message id) with this
                // page as its parent.
                Navigation.PushAsync(new MessagesCompose(DataManager, null, MessageType.Normal, MessageId: null, Parent: this));
            };
            g_Content.Children.Add(new Frame { BackgroundColor = Color.White, Padding = 3, HasShadow = false, Content = btn_Compose }, 0, 2, 5, 6);

            lv_Inbox = new ListView {
                IsVisible = true,
                RowHeight = 43,
                BackgroundColor = DataManager.Options.PageBackground,
                SeparatorVisibility = SeparatorVisibility.Default,
                SeparatorColor = Color.White
            };
            // Android rows are 53 high instead of 43.
            if(Device.OS == TargetPlatform.Android) {
                lv_Inbox.RowHeight = 53;
            }
            lv_Inbox.ItemTemplate = new DataTemplate(typeof(ListViewRow));
            // Both lists use the same row template and the same tap handler; MessageClicked finds
            // the tapped list through sender.
            lv_Inbox.ItemTapped += MessageClicked;
            // The two lists, the spinner and the empty label all share rows 3–4 and overlap;
            // IsVisible decides which one shows.
            g_Content.Children.Add(lv_Inbox, 0, 2, 3, 5);
            lv_Sent = new ListView {
                IsVisible = false,
                RowHeight = 43,
                BackgroundColor = DataManager.Options.PageBackground,
                SeparatorVisibility = SeparatorVisibility.Default,
                SeparatorColor = Color.White
            };
            if (Device.OS == TargetPlatform.Android) {
                lv_Sent.RowHeight = 53;
            }
            lv_Sent.ItemTemplate = new DataTemplate(typeof(ListViewRow));
            lv_Sent.ItemTapped += MessageClicked;
            g_Content.Children.Add(lv_Sent, 0, 2, 3, 5);

            // The spinner starts running and stays until DrawMessages stops and hides it.
            ai_Loading = new ActivityIndicator {
                IsVisible = true,
                IsRunning = true,
                WidthRequest = 30,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            g_Content.Children.Add(ai_Loading, 0, 2, 3, 5);

            lbl_NoMessages = new Label {
                IsVisible = false,
                Text = "No messages",
                FontSize = 14,
                TextColor = DataManager.Options.DarkText,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            g_Content.Children.Add(lbl_NoMessages, 0, 2, 3, 5);

            this.Content = g_Content;
        }

        /// <summary>
        /// The page reloads every time it appears, including on return from the compose or view
        /// pages. Exceptions thrown here are discarded. b_Clicked is cleared after the reload
        /// starts, so a message can be opened again.
        /// </summary>
        protected override void OnAppearing() {
            base.OnAppearing();
            try {
                LoadMessages();
                GC.Collect();
                b_Clicked = false;
            } catch (Exception e) {
            }
        }
        /// <summary>
        /// Asks for the current multi-user's messages with the recipient-string and HTML-only flags
        /// set to 1. The result comes back through GetMessagesCompleted, which moves UI work onto
        /// the main thread.
        /// </summary>
        public void LoadMessages() {
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetMultiUserMessages",
                new List<Param>() {
                    new Param("MultiId", DataManager.MultiUser.MultiId),
                    new Param("MultiUserId", DataManager.MultiUser.MultiUserId),
                    new Param("IncludeRecipientString", 1),
                    new Param("HtmlOnly", 1)
                },
                GetMessagesCompleted);
        }
        /// <summary>
        /// Selecting the tab that is already active changes nothing but still refreshes the empty
        /// label. Otherwise it logs the switch, swaps the colours of both tabs and shows the
        /// matching list.
        /// </summary>
        private void SwitchTab(Tab TabToSwitchTo) {
            switch (TabToSwitchTo) {
                case Tab.Inbox:
                    if (g_InboxBtn.BackgroundColor != DataManager.Options.MessagesSelectedTabBackground) {
                        DataManager.RecordActivity((int)DataManager.ActivityTypes.ButtonNavigation, "Messages - Inbox Tab");
                        g_InboxBtn.BackgroundColor = DataManager.Options.MessagesSelectedTabBackground;
                        lbl_Inbox.TextColor = DataManager.Options.MessagesSelectedTabText;
                        g_SentBtn.BackgroundColor = DataManager.Options.MessagesTabBackground;
                        lbl_Sent.TextColor = DataManager.Options.MessagesTabText;
                        lv_Inbox.IsVisible = true;
                        lv_Sent.IsVisible = false;
                    }
                    break;
                case Tab.Sent:
                    if (g_SentBtn.BackgroundColor != DataManager.Options.MessagesSelectedTabBackground) {
                        DataManager.RecordActivity((int)DataManager.ActivityTypes.ButtonNavigation, "Messages - Sent Tab");
                        g_SentBtn.BackgroundColor = DataManager.Options.MessagesSelectedTabBackground;
                        lbl_Sent.TextColor = DataManager.Options.MessagesSelectedTabText;
                        g_InboxBtn.BackgroundColor = DataManager.Options.MessagesTabBackground;
                        lbl_Inbox.TextColor = DataManager.Options.MessagesTabText;
                        lv_Sent.IsVisible = true;
                        lv_Inbox.IsVisible = false;
                    }
                    break;
            }
            SetNoMessagesLabelVisibility();
        }

        /// <summary>
        /// Reads the typed rows from the async result and does all UI work on the main thread. If
        /// GetList throws, the fault goes to GenericFaultHandling and DrawMessages never runs, so
        /// the spinner stays and the search box stays disabled.
        /// </summary>
        private void GetMessagesCompleted(IAsyncResult result) {
            try {
                l_Messages = DataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.GetMultiUserMessagesResult>(result);

                Device.BeginInvokeOnMainThread(() => {
                    DrawMessages();
                    // This runs only when the constructor was given a MessageIdToLoad. It opens
                    // that message once, after the lists are drawn.
                    if (i_MessageIdToLoad > 0) {
                        var FoundItemToload = l_Messages.FirstOrDefault(f => f.MessageId == i_MessageIdToLoad);

                        // The id is cleared before checking whether the message was found, so an
                        // id missing from the results is not looked for again on later reloads.
                        i_MessageIdToLoad = 0;

                        if (FoundItemToload != null) {
                            // The fields are copied from the row exactly as received, without the
                            // DecodeEncodedNonAsciiCharacters step that DrawMessages applies.
                            var l_Message = new MessageListViewItem(DataManager.Options) {
                                MessageId = FoundItemToload.MessageId,
                                MessageTitle = FoundItemToload.MessageTitle,
                                HtmlContent = FoundItemToload.HtmlContent,
                                CreateId = FoundItemToload.CreateId,
                                CreateDate = FoundItemToload.CreateDate,
                                Creator = FoundItemToload.Creator,
                                HasRead = FoundItemToload.HasRead,
                                Recipients = FoundItemToload.Recipients
                            };
                            Navigation.PushAsync(new MessagesView(DataManager, this, l_Message));
                        }
                    }
                });
            } catch (Exception e) {
                Device.BeginInvokeOnMainThread(() => {
                    DataManager.GenericFaultHandling(e);
                });
            }
        }

        /// <summary>
        /// Rebuilds both lists from l_Messages. A row matches when its title, HTML, creator or
        /// recipients contain the lowercased search text. For example, "Rota" becomes "rota" and
        /// matches the title "Weekly ROTA". With empty search text, Contains("") is true, so any
        /// row with at least one non-blank field passes.
        /// </summary>
        internal void DrawMessages() {
            ObservableCollection<MessageListViewItem> oc_Messages = new ObservableCollection<MessageListViewItem>();
            string s_SearchText = this.e_Search.Text != null ? e_Search.Text.ToLower() : "";
            foreach (GetMultiUserMessagesResult m in l_Messages.Where(w => w != null && 
                                                                            (     (!string.IsNullOrWhiteSpace(w.MessageTitle) && w.MessageTitle.ToLower().Contains(s_SearchText)) ||
                                                                                    (!string.IsNullOrWhiteSpace(w.HtmlContent) && w.HtmlContent.ToLower().Contains(s_SearchText)) ||
                                                                                    (!string.IsNullOrWhiteSpace(w.Creator) && w.Creator.ToLower().Contains(s_SearchText)) ||
                                                                                    (!string.IsNullOrWhiteSpace(w.Recipients) && w.Recipients.ToLower().Contains(s_SearchText))
                                                                            ))) {
                // A row that matched the search is still dropped if its title or HTML content is
                // blank.
                if (!string.IsNullOrWhiteSpace(m.MessageTitle) && !string.IsNullOrWhiteSpace(m.HtmlContent)) {
                    var mlvi = new MessageListViewItem(DataManager.Options) {
                        MessageId = m.MessageId,
                        MessageTitle = m.MessageTitle.DecodeEncodedNonAsciiCharacters(),
                        HtmlContent = m.HtmlContent.DecodeEncodedNonAsciiCharacters(),
                        CreateId = m.CreateId,
                        CreateDate = m.CreateDate,
                        Creator = m.Creator,
                        HasRead = m.HasRead,
                        Recipients = m.Recipients
                    };
                    // This branding name gets a dark grey row divider.
                    if (DataManager.Options.BrandingName == "Loungers") {
                        mlvi.DividerColour = DataManager.Options.DarkGrey;
                    }
                    // The row subtitle shows the recipients for messages the user sent and the
                    // creator for messages they received.
                    mlvi.DescriptionText = m.CreateId == DataManager.MultiUser.MultiUserId ? m.Recipients : m.Creator;
                    // The delete icon is added only when ShowMessagesArchiveButton is on.
                    if (DataManager.Options.ShowMessagesArchiveButton) {
                        var g_rightIcon = new Grid() { Margin = new Thickness(0), RowDefinitions = { new RowDefinition() { Height = 38 }, }, ColumnDefinitions = { new ColumnDefinition() { Width = 38 } }, VerticalOptions = LayoutOptions.Center };
                        var tgr_Delete = new TapGestureRecognizer();
                        // Each loop pass declares a new mlvi, so each handler deletes its own row.
                        tgr_Delete.Tapped += async (object sender, EventArgs e) => {
                            bool answer = await DisplayAlert ( "Notice", "Are you sure that you want to delete '" + mlvi.TitleText + "'?", "Yes", "Cancel");
                            if (answer == false) {
                                return;
                            }
                            // The target list is chosen with the same CreateId rule used in the
                            // split below, so the item is removed from the collection that
                            // actually holds it.
                            ArchiveMessage(mlvi, mlvi.CreateId == DataManager.MultiUser.MultiUserId ? lv_Sent : lv_Inbox );
                        };
                        g_rightIcon.Children.Add(new CachedImageExtended() {
                                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.delete.png"),
                                HorizontalOptions = LayoutOptions.Center, DownsampleToViewSize = true,
                                GestureRecognizers = { tgr_Delete },
                                VerticalOptions = LayoutOptions.Center,
                                Aspect = Aspect.AspectFill,
                                HeightRequest = 20,
                                WidthRequest = 20
                            }, 0, 0
                        );
                        // A transparent BoxView with the same recognizer fills the 38×38 cell, so
                        // a tap anywhere in the cell, not just on the 20×20 image, asks to delete.
                        g_rightIcon.Children.Add(new BoxView {
                                BackgroundColor = Color.Transparent,
                                GestureRecognizers = { tgr_Delete }
                            }, 0, 0
                        );
                        mlvi.RightIcon = g_rightIcon;
                    }
                    oc_Messages.Add(mlvi);
                }
            }
            // Each list gets a new collection. Inbox is everything created by someone else, Sent
            // is everything created by the current user, so no row appears in both.
            lv_Inbox.ItemsSource = new ObservableCollection<MessageListViewItem>(oc_Messages.Where(w => w.CreateId != DataManager.MultiUser.MultiUserId));
            lv_Sent.ItemsSource = new ObservableCollection<MessageListViewItem>(oc_Messages.Where(w => w.CreateId == DataManager.MultiUser.MultiUserId));
            // The empty label is updated only after both sources are set. The search box is
            // enabled last, after the first draw.
            SetNoMessagesLabelVisibility();
            ai_Loading.IsRunning = false;
            ai_Loading.IsVisible = false;
            e_Search.IsEnabled = true;
        }

        /// <summary>
        /// Sends the delete request for this message and user. The parsed response is not used; if
        /// GetObject throws, the failure alert is shown instead.
        /// </summary>
        private void ArchiveMessage(MessageListViewItem message, ListView messageList) {
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Archive_Message_Assign",
                new List<Param>() {
                    new Param("MessageId", message.MessageId),
                    new Param("MultiUserId", DataManager.MultiUser.MultiUserId),
                },
                (IAsyncResult ar) => {
                    try {
                        DataManager.DataAccess.GetObject<Newtonsoft.Json.Linq.JObject>(ar);
                        Device.BeginInvokeOnMainThread(() => {
                            DisplayAlert("Notice", "Message '" + message.TitleText + "' has been deleted.", "Close");
                            ((ObservableCollection<MessageListViewItem>)messageList.ItemsSource).Remove(message);
                            // The row is also removed from l_Messages, so a later search redraw
                            // does not bring it back.
                            l_Messages.RemoveAll(w => w != null && w.MessageId == message.MessageId);
                        });
                    } catch(Exception e ){
                        Device.BeginInvokeOnMainThread(() => {
                            DisplayAlert("Oops...", "Could not delete the message '" + message.TitleText + "'\nPlease try again later.", "Close");
                        });
                    }
                });
        }

        /// <summary>
        /// Shows "No messages" when the active tab's list is empty. For example, with Inbox
        /// selected, 0 inbox items and 3 sent items, the label shows; switching to Sent hides it.
        /// Both ItemsSource values must already be set, which is true after the first DrawMessages.
        /// </summary>
        private void SetNoMessagesLabelVisibility() {
            if ((lv_Inbox.ItemsSource.Cast<MessageListViewItem>().ToList().Count == 0 && g_InboxBtn.BackgroundColor == DataManager.Options.MessagesSelectedTabBackground) ||
                (lv_Sent.ItemsSource.Cast<MessageListViewItem>().ToList().Count == 0 && g_SentBtn.BackgroundColor == DataManager.Options.MessagesSelectedTabBackground)) {
                lbl_NoMessages.IsVisible = true;
            } else {
                lbl_NoMessages.IsVisible = false;
            }
        }

        private void MessageClicked(object sender, ItemTappedEventArgs e) {
            // b_Clicked stays true until OnAppearing clears it, so further taps are ignored while
            // the view is being pushed.
            if (!b_Clicked) {
                b_Clicked = true;
                var lvi = e.Item as MessageListViewItem;
                ((ListView)sender).SelectedItem = null;
                DataManager.RecordActivity((int)DataManager.ActivityTypes.ButtonNavigation, "Messages - Selected MessageId:" + lvi.MessageId.ToString());
                // The view gets a new item with the same fields, not the row object shown in the
                // list.
                var mlvi = new MessageListViewItem(DataManager.Options) {
                    MessageId = lvi.MessageId,
                    MessageTitle = lvi.MessageTitle,
                    HtmlContent = lvi.HtmlContent,
                    CreateId = lvi.CreateId,
                    CreateDate = lvi.CreateDate,
                    Creator = lvi.Creator,
                    HasRead = lvi.HasRead,
                    Recipients = lvi.Recipients
                    
                };
                Navigation.PushAsync(new MessagesView(DataManager, this, mlvi));
            }
        }

        /// <summary>
        /// A null message gives a short fallback document. Creator, recipients and title are
        /// decoded and then escaped with HtmlText. HtmlContent is decoded but not escaped, so it
        /// goes in as markup. The CSS draws a divider after every Reply_Level_ block except the
        /// last, and prefixes "FROM: " to the sender in every reply level except 0.
        /// </summary>
        public static string BuildMessage(GetMultiUserMessagesResult messageInfo) {
            if (messageInfo == null) {
                return "<html><body>" + "Could not build message body." + "</body></html>";
            }
            return  "<html><head><style type=\"text/css\">" + 
                    "body,html{overflow:hidden;background:#FFF;color:#242424;font-size:13px;font-family:Verdana,Geneva,sans-serif}" +
                    ".dividerLine,[class^=Reply_Level_]:not(:last-child):after{width:97%;height:1px;background:#CCC;margin:10px 5px;display:block}" +
                    "[class^=Reply_Level_]:not(:last-child):after{content:' '}" + 
                    "[class^=Reply_Level_]:not(.Reply_Level_0) .Reply_From:before{content:'FROM: '}" + 
                    ".Reply_From{font-weight:700}" +
                    "</style></head><body><div><span>From: </span><span><strong>" + HtmlText(messageInfo.Creator.DecodeEncodedNonAsciiCharacters()) + "</strong></span></div>" +
                    "<div class=\"dividerLine\"></div>" +
                    "<div><span>To: </span><span><strong>"+ HtmlText(messageInfo.Recipients.DecodeEncodedNonAsciiCharacters()) +"</strong></span></div>" +
                    "<div class=\"dividerLine\"></div>" +
                    "<div><strong>" + HtmlText(messageInfo.MessageTitle.DecodeEncodedNonAsciiCharacters()) + "</strong></div>" +
                    "<div style=\"font-size:12px;margin:4px 0;\">" + messageInfo.CreateDate.ToString("dd MMMM yyyy HH:mm") + "</div>" +
                    "<div class=\"dividerLine\"></div>" +
                    messageInfo.HtmlContent.DecodeEncodedNonAsciiCharacters() +
                    "</body></html>";
        }

        /// <summary>
        /// Null goes through unchanged. "&amp;" is replaced first so the entities added by the
        /// later replacements are not escaped a second time; for example, A &amp; &lt;B&gt; becomes
        /// A &amp;amp; &amp;lt;B&amp;gt;.
        /// </summary>
        private static string HtmlText(string text) {
            if (text == null) {
                return null;
            }
            return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&#39;");
        }
    }
}
