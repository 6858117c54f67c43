using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Writes a message (new, reply or forward) and sends it to each user chosen as a recipient.
    /// </summary>
    public class MessagesCompose : MenuContainerPage
    {
        #region Fields

        private DataManager DataManager;
        private MessagesPage m_ParentPage;
        private string s_QuotedContent;
        private List<Recipient> l_Recipients;
        private Label lbl_Recipients;
        private Entry e_Subject;
        private Editor e_Body;
        private Button btn_Send;
        private int i_MessagesToSend;

        #endregion

        #region Constructor

        /// <summary>
        /// Builds the page. MessageInfo is the message replied to or forwarded (null for a new
        /// one) and Type says which; MessageId is the subject the message starts with ("RE: …",
        /// "FW: …", or empty or null for a new message), named so by the callers; Recipients are
        /// those it starts with; Parent is the messages page, refreshed once the message is sent;
        /// ForwardContent is the forwarded message's content, sent under the text written (as
        /// is the message replied to when Options.EnableMessageHistory is set).
        /// </summary>
        public MessagesCompose(DataManager dataManager, GetMultiUserMessagesResult MessageInfo, MessageType Type, string MessageId = null, List<Recipient> Recipients = null, MessagesPage Parent = null, string ForwardContent = null) : base(false)
        {
            DataManager = dataManager;
            m_ParentPage = Parent;
            // A reply carries the message replied to when the options keep message history.
            s_QuotedContent = ForwardContent ?? (Type == MessageType.Reply && MessageInfo != null && DataManager.Options.EnableMessageHistory ? MessageInfo.HtmlContent.DecodeEncodedNonAsciiCharacters() : null);
            l_Recipients = Recipients ?? new List<Recipient>();

            Title = Type == MessageType.Reply ? "Reply" : Type == MessageType.Forward ? "Forward Message" : "New Message";
            BackgroundColor = DataManager.Options.PageBackground;
            if (DataManager.Options.MessagesComposeBg != null)
            {
                BackgroundImageSource = DataManager.Options.MessagesComposeBg;
            }

            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            StackLayout sl_Main = new StackLayout { Orientation = StackOrientation.Vertical, Padding = 15, Spacing = 5 };

            sl_Main.Children.Add(new Label { Text = "To", FontSize = DataManager.Options.SmallTextSize, TextColor = DataManager.Options.DarkText });
            lbl_Recipients = new Label { FontSize = DataManager.Options.PrimaryTextSize, TextColor = DataManager.Options.DarkText };
            sl_Main.Children.Add(lbl_Recipients);

            Button btn_SelectRecipients = NewButton("Select Recipients", DataManager.Options.ButtonBackground);
            btn_SelectRecipients.Clicked += (sender, e) => Navigation.PushAsync(new RecipientPicker(DataManager, this, l_Recipients, true));
            sl_Main.Children.Add(btn_SelectRecipients);

            sl_Main.Children.Add(new Label { Text = "Subject", FontSize = DataManager.Options.SmallTextSize, TextColor = DataManager.Options.DarkText });
            e_Subject = new Entry { Text = MessageId, PlaceholderColor = DataManager.Options.PlaceholderTextColour, BackgroundColor = DataManager.Options.SearchBar, TextColor = DataManager.Options.DarkText, Placeholder = "Subject" };
            sl_Main.Children.Add(e_Subject);

            sl_Main.Children.Add(new Label { Text = "Message", FontSize = DataManager.Options.SmallTextSize, TextColor = DataManager.Options.DarkText });
            e_Body = new Editor { HeightRequest = 150, TextColor = DataManager.Options.DarkText, BackgroundColor = DataManager.Options.iOSEditorBackground };
            sl_Main.Children.Add(e_Body);

            if (s_QuotedContent != null)
            {
                sl_Main.Children.Add(new Label { Text = Type == MessageType.Forward ? "Forwarded message" : "Message history", FontSize = DataManager.Options.SmallTextSize, TextColor = DataManager.Options.DarkText });
                sl_Main.Children.Add(new MyWebView { HeightRequest = 150, OpenLinksInNewTab = true, Source = new HtmlWebViewSource { Html = s_QuotedContent } });
            }

            btn_Send = NewButton("Send", DataManager.Options.ComposeButtonBackground);
            btn_Send.IsEnabled = !DataManager.Options.SampleAppView;
            btn_Send.Clicked += BtnSend_Clicked;
            sl_Main.Children.Add(btn_Send);

            Content = new ScrollView { Content = sl_Main, Padding = 0 };
            ShowRecipients();
        }

        #endregion

        #region Recipients

        /// <summary>
        /// Adds a recipient (the recipient picker calls it).
        /// </summary>
        internal void AddRecipient(Recipient RecipientInfo)
        {
            l_Recipients.Add(RecipientInfo);
            ShowRecipients();
        }

        /// <summary>
        /// Takes off the recipient of the same type and id (the recipient picker calls it).
        /// </summary>
        internal void RemoveRecipient(Recipient RecipientInfo)
        {
            l_Recipients.RemoveAll(r => r.Id == RecipientInfo.Id && r.Type == RecipientInfo.Type);
            ShowRecipients();
        }

        /// <summary>
        /// Takes off every recipient (the recipient picker calls it).
        /// </summary>
        internal void ClearRecipients()
        {
            l_Recipients.Clear();
            ShowRecipients();
        }

        private void ShowRecipients()
        {
            lbl_Recipients.Text = l_Recipients.Count == 0 ? "No recipients selected" : string.Join(", ", l_Recipients.Select(s => s.Description));
        }

        #endregion

        #region Sending

        private Button NewButton(string Text, Color Background)
        {
            return new BackgroundButton { Text = Text, FontFamily = DataManager.Options.TextFamily, FontSize = DataManager.Options.LargeTextSize, BackgroundColor = Background, TextColor = DataManager.Options.ButtonText, FontAttributes = FontAttributes.Bold, BorderRadius = DataManager.Options.MainButtonBorders };
        }

        /// <summary>
        /// Checks the form, then sends the message to each recipient, one call each.
        /// </summary>
        private void BtnSend_Clicked(object sender, EventArgs e)
        {
            if (l_Recipients.Count == 0)
            {
                DisplayAlert("No Recipient", "Please select one or more recipients", "OK");
                return;
            }
            if (string.IsNullOrWhiteSpace(e_Subject.Text))
            {
                DisplayAlert("No Subject", "Please enter a subject", "OK");
                return;
            }
            if (string.IsNullOrWhiteSpace(e_Body.Text) && s_QuotedContent == null)
            {
                DisplayAlert("No Message", "Please enter a message", "OK");
                return;
            }

            DataManager.RecordActivity((int)DataManager.ActivityTypes.ButtonNavigation, "Messages - Send Message Button");
            btn_Send.IsEnabled = false;

            string s_Body = (e_Body.Text ?? "") + (s_QuotedContent != null ? "\n\n" + s_QuotedContent : "");
            i_MessagesToSend = l_Recipients.Count;
            foreach (Recipient r in l_Recipients.ToList())
            {
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "SendMessage", new List<Param>
                {
                    new Param("FromMultiUserId", DataManager.MultiUser.MultiUserId),
                    new Param("ToMultiUserId", r.Id),
                    new Param("Title", e_Subject.Text),
                    new Param("Body", s_Body),
                    new Param("MessageLink", "")
                }, SendMessageCompleted);
            }
        }

        /// <summary>
        /// Once the last recipient's call is back, says so, refreshes the messages and closes.
        /// </summary>
        private void SendMessageCompleted(IAsyncResult result)
        {
            try
            {
                DataManager.DataAccess.GetObject<StringResult>(result);

                if (Interlocked.Decrement(ref i_MessagesToSend) == 0)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await DisplayAlert("Message Sent", "Your message has been sent.", "OK");
                        m_ParentPage?.LoadMessages();
                        await Navigation.PopAsync();
                    });
                }
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() => btn_Send.IsEnabled = true);
                DataManager.GenericFaultHandling(ex);
            }
        }

        #endregion
    }
}
