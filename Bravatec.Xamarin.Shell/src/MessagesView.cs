/*
 * Shows one message as HTML in a web view, with Forward and Reply buttons when someone else wrote
 * it, plus a Reply All button when there is more than one other recipient. The constructor builds
 * a grid with a star-sized message row and an optional auto-sized buttons row. It then starts
 * three server calls: MarkMessageRead, Get_MessageAssign and GetDocuments. Their callbacks change
 * the page through Device.BeginInvokeOnMainThread. Attachments are resolved one at a time:
 * GetNextDocument asks for the storage URL of the first document still lacking one, and its
 * callback shows that document and calls GetNextDocument again. Image attachments go into a
 * horizontal strip inserted just above the buttons.
 */
#region Using Directives

using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;

using Param=Bravatec.Xamarin.Forms.Param;
using MultiUser=Bravatec.Xamarin.Forms.MultiUser;
using GetMultiUserMessagesResult=Bravatec.Xamarin.Forms.GetMultiUserMessagesResult;
using StringResult=Bravatec.Xamarin.Forms.StringResult;
using Recipient=Bravatec.Xamarin.Forms.Recipient;
using MessageAssign=Bravatec.Xamarin.Forms.MessageAssign;
using Documents=Bravatec.Xamarin.Forms.Documents;
using System.Runtime.CompilerServices;
using System;
using FFImageLoading.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using MessageType=Bravatec.Xamarin.Forms.MessageType;
using MultiUserSummary=Bravatec.Xamarin.Forms.MultiUserSummary;


#endregion




namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Page for a single message; its buttons open MessagesCompose, and reading the message updates
    /// the parent MessagesPage.
    /// </summary>
    public class MessagesView : MenuContainerPage
    {
        // *******************************************************
        #region Instance Variables
        

        DataManager                 DataManager;
        /// <summary>
        /// Parent list page; when the read call completes, its l_Messages entry is flagged read and
        /// DrawMessages redraws the list.
        /// </summary>
        MessagesPage                m_ParentPage;
        /// <summary>
        /// The message being shown; the constructor may overwrite its Recipients text before the
        /// HTML is built.
        /// </summary>
        GetMultiUserMessagesResult  m_Message;
        /// <summary>
        /// Filled by ReplyAllRecipientsCompleted, without the current user; starts empty until that
        /// callback runs.
        /// </summary>
        List<MessageAssign>         l_ReplyAllRecipients            = new List<MessageAssign>();
        /// <summary>
        /// Kept as a field so ReplyAllRecipientsCompleted can shrink its font and margin when the
        /// third button is added.
        /// </summary>
        Button                      btn_Reply;
        /// <summary>
        /// Kept as a field so ReplyAllRecipientsCompleted can shorten its text to "Fwd" when Reply
        /// All appears.
        /// </summary>
        Button                      forwardButton;
        WebView                     wv_Message;

        /// <summary>
        /// Rows in order: message, then the image strip if any image attachment exists, then the
        /// buttons if they were created.
        /// </summary>
        Grid                        _mainGrid;
        /// <summary>
        /// Stays null when the current user created the message; DisplayAttachment checks this
        /// before moving the buttons row.
        /// </summary>
        Grid                        _messageButtonsGrid;
        /// <summary>
        /// Attachment list. An empty AzureUrl means the URL has not been fetched yet; the value
        /// "NULL" marks a lookup that returned nothing, so later searches skip it.
        /// </summary>
        List<Documents>             _documents;

        /// <summary>
        /// Set by the first unsupported attachment so the notice alert is shown only once per page.
        /// </summary>
        bool _unsupportedFileTypes;

        /// <summary>
        /// Created when the first image attachment arrives; later images are appended to it.
        /// </summary>
        StackLayout                 _images;
        IDevice                     _IDevice;

        #region Port to Core

        /// <summary>
        /// Platform service used to save an attached image to the device gallery.
        /// </summary>
        public IDevice IDevice
        {
            get
            {
                // Looked up through DependencyService on first use, then cached in _IDevice.
                return _IDevice ??
                       (_IDevice = DependencyService.Get<IDevice>());
            }
        }
        #endregion


        #endregion
        // *******************************************************
        #region Constructors
        

        public MessagesView( DataManager dataManager, MessagesPage ParentPage, GetMultiUserMessagesResult MessageInfo ) : base( false )
        {     
            DataManager                 = dataManager;
            m_ParentPage                = ParentPage;
            m_Message                   = MessageInfo;
            
            Title                       = "View Message";
            BackgroundColor             = DataManager.Options.PageBackground;

            if (DataManager.Options.MenuBackgroundImage != null)
                BackgroundImage = DataManager.Options.BackgroundImage;

            // Mark Message As Read
            if( m_Message.HasRead == 0 )
				DataManager.DataAccess.CallProcedure( DataManager.SessionId, "MarkMessageRead", new List<Param> { new Param( "MultiUserId", DataManager.MultiUser.MultiUserId ), new Param( "MessageId", m_Message.MessageId ) }, MarkMessageReadCompleted );

            // Get All Recipients (Reply All Button)
            if (MessageInfo.CreateId != DataManager.MultiUser.MultiUserId)
                DataManager.DataAccess.CallProcedure( DataManager.SessionId, "Get_MessageAssign", new List<Param> { new Param( "Id", null ), new Param( "MessageId", m_Message.MessageId ) }, ReplyAllRecipientsCompleted );
            // *************************************************
            //										    GRIDS
            // *************************************************
            // Page Grid
            NavigationPage.SetHasNavigationBar( this, DataManager.Options.ShowNavBarMenu );
            // Layout starts here: the message takes all remaining height and the buttons row sizes
            // to its content.
            NavigationPage.SetHasBackButton( this, DataManager.Options.ShowNavbarButtons );
            _mainGrid = new Grid { Padding = 0, ColumnSpacing = 0, RowSpacing = 0, BackgroundColor = DataManager.Options.PageBackground };

            // Message
            if (!m_Message.Recipients.Contains( "," ) && m_Message.Recipients == m_Message.Creator)
            {
                // Don't show user their own company name aswell as their name, just show their name
                m_Message.Recipients = DataManager.MultiUser.Firstname + " " + DataManager.MultiUser.Surname;
            }
            // HTML comes from MessagesPage.BuildMessage, so the Recipients change above is already
            // reflected in it.
            wv_Message = new MyWebView
            {
                Source              = new HtmlWebViewSource { Html = MessagesPage.BuildMessage( m_Message ) },
                DisableGestures     = true,
                HeightRequest       = global::Xamarin.Forms.Application.Current.MainPage.Height,
                WidthRequest        = 5000,
                OpenLinksInNewTab   = true,
            };

            // The first row holds the message; Count() - 1 gives row index 0.
            _mainGrid.RowDefinitions.Add( new RowDefinition { Height = new GridLength( 1, GridUnitType.Star ) } );			       // Message
            _mainGrid.Children.Add(wv_Message, 0, _mainGrid.RowDefinitions.Count() - 1);

            // MessageButtons
            if (MessageInfo.CreateId != DataManager.MultiUser.MultiUserId)
            {

                // Two equal 4-star columns for Forward and Reply. A 5-star Reply All column may be
                // added later, giving a 4:4:5 split in which Reply All takes 5/13 of the width.
                _messageButtonsGrid = new Grid { ColumnSpacing = 0, RowSpacing = 0, BackgroundColor = DataManager.Options.PageBackground };
                _messageButtonsGrid.RowDefinitions.Add( new RowDefinition { Height = new GridLength( 1, GridUnitType.Star ) } );
                _messageButtonsGrid.ColumnDefinitions.Add( new ColumnDefinition { Width = new GridLength( 4, GridUnitType.Star ) } );
                _messageButtonsGrid.ColumnDefinitions.Add( new ColumnDefinition { Width = new GridLength( 4, GridUnitType.Star ) } );

                // Forward

                forwardButton = new BackgroundButton { Text = "Forward", Margin = new Thickness( 5, 5, 2.5, 5 ) };
                forwardButton.BackgroundColor = DataManager.Options.ButtonBackground;
                forwardButton.TextColor = DataManager.Options.ButtonText;
                forwardButton.FontSize = 20 ;
                forwardButton.FontAttributes = FontAttributes.Bold;
                forwardButton.BorderRadius = DataManager.Options.MainButtonBorders;

                // Forward opens the composer with no recipients, passing the decoded HTML content
                // as the body.
                forwardButton.Clicked += ( sender, e ) =>
                {
                    // Every "RE: " and "FW: " in the title is removed before a single "FW: " is
                    // prefixed, so "RE: FW: Rota" becomes "FW: Rota".
                    string sForwardSubject = "FW: " + m_Message.MessageTitle.Replace( "RE: ", "" ).Replace( "FW: ", "" ).DecodeEncodedNonAsciiCharacters();
                    Navigation.PushAsync( new MessagesCompose( DataManager, MessageInfo, MessageType.Forward, sForwardSubject, null, m_ParentPage, m_Message.HtmlContent.DecodeEncodedNonAsciiCharacters()) );
                };
                // Forward sits in column 0 and Reply in column 1; the left and right margins of 5
                // and 2.5 leave a 5-unit gap between them.
                _messageButtonsGrid.Children.Add(forwardButton, 0, 0 );

                // Reply
                btn_Reply = new BackgroundButton { Text = "Reply", Margin = new Thickness( 2.5, 5, 5, 5 ) };
                btn_Reply.BackgroundColor = DataManager.Options.ButtonBackground;
                btn_Reply.TextColor = DataManager.Options.ButtonText;
                btn_Reply.FontSize = 20;
                btn_Reply.FontAttributes = FontAttributes.Bold;
                btn_Reply.BorderRadius = DataManager.Options.MainButtonBorders;
                btn_Reply.Clicked += ( sender, e ) =>
                {
                    // The creator's display name goes into Firstname with an empty Surname, so the
                    // Description below becomes that name followed by a trailing space.
                    MultiUserSummary recipient  = new MultiUserSummary { MultiUserId = m_Message.CreateId, Firstname = m_Message.Creator, Surname = "" };
                    // Same prefix handling as Forward, e.g. "FW: Rota" becomes "RE: Rota";
                    // decoding is applied when the title is passed to MessagesCompose.
                    string           replyTitle = "RE: " + m_Message.MessageTitle.Replace( "RE: ", "" ).Replace( "FW: ", "" );

                    // Activity code 34 is shared by the Reply and Reply All buttons; only the
                    // description text differs.
                    DataManager.RecordActivity( 34, "View Message - Reply Button" );
                    Navigation.PushAsync( new MessagesCompose( DataManager, MessageInfo, MessageType.Reply, replyTitle.DecodeEncodedNonAsciiCharacters(), new List<Recipient> { new Recipient { Id = recipient.MultiUserId, Type = "User", Description = recipient.Firstname + " " + recipient.Surname } }, m_ParentPage, null ) );
                };
                // In the sample app view, Forward and Reply are shown but disabled.
                if (dataManager.Options.SampleAppView)
                {
                    btn_Reply.IsEnabled = false;
                    forwardButton.IsEnabled = false;
                }
                _messageButtonsGrid.Children.Add( btn_Reply, 1, 0 );

                // The buttons go in a second row after the message, at index 1.
                _mainGrid.RowDefinitions.Add( new RowDefinition { Height = new GridLength( 1, GridUnitType.Auto ) } );			       // Buttons
                _mainGrid.Children.Add( _messageButtonsGrid, 0, _mainGrid.RowDefinitions.Count - 1);
            }

            Content = _mainGrid;

            // Called after Content is set, so _mainGrid and _messageButtonsGrid already exist when
            // attachment callbacks add rows.
            LoadDocuments();
        }

        #endregion

        // *******************************************************
        #region API Callbacks


        private void MarkMessageReadCompleted( IAsyncResult result )
        {
            // The returned string is read and discarded; if reading it throws, the list is not
            // updated.
            try
            {
                // Get Result // Throwaway :)
                DataManager.DataAccess.GetObject<StringResult>( result );

                Device.BeginInvokeOnMainThread(() => { 
                    // Refresh Message List to indicate Message Now Read
                    m_ParentPage.l_Messages.Single(s => s.MessageId == m_Message.MessageId).HasRead = 1;
                    m_ParentPage.DrawMessages();
                });
            }
            catch( Exception ex )
            {
                DataManager.GenericFaultHandling( ex );
            }
        }
        /// <summary>
        /// Runs only when someone else created the message, so the buttons grid and its two buttons
        /// already exist here.
        /// </summary>
        void ReplyAllRecipientsCompleted( IAsyncResult result )
        {
            try
            {
                // The current user is filtered out, so a message sent to the reader and one other
                // person leaves one entry.
                l_ReplyAllRecipients = DataManager.DataAccess.GetList<MessageAssign>( result );
                l_ReplyAllRecipients = l_ReplyAllRecipients.Where( w => w.MultiUserId != DataManager.MultiUser.MultiUserId ).ToList();
                // With one remaining recipient, Reply already covers it; Reply All is added only
                // when two or more remain.
                if (l_ReplyAllRecipients.Count > 1)
                {
                    Device.BeginInvokeOnMainThread(() => { 
                        // Third column, weighted 5 against the two 4-star columns.
                        _messageButtonsGrid.ColumnDefinitions.Add( new ColumnDefinition { Width = new GridLength( 5, GridUnitType.Star ) } );	// Reply All
                        Button replyAll = new BackgroundButton { Text = "Reply All", Margin = new Thickness( 2.5, 5, 5, 5 ) };
                        replyAll.BackgroundColor = DataManager.Options.ButtonBackground;
                        replyAll.TextColor = DataManager.Options.ButtonText;
                        replyAll.FontSize = 18;
                        replyAll.FontAttributes = FontAttributes.Bold;
                        replyAll.BorderRadius = DataManager.Options.MainButtonBorders;
                        _messageButtonsGrid.Children.Add( replyAll, 2, 0 );
       
                        // The font sizes shrink from 20 to 18 and Forward's text is shortened so
                        // three buttons fit in one row.
                        forwardButton.Text       = "Fwd";
                        forwardButton.FontSize   = 18;
                        btn_Reply.FontSize       = 18;
                        btn_Reply.Margin         = new Thickness( 2.5, 5, 2.5, 5 );
                        
                        replyAll.Clicked += ( sender, e ) =>
                        {
                            // Each remaining assignee becomes a "User" recipient described by
                            // first name and surname.
                            List<Recipient> recipients = new List<Recipient>();
                            foreach (MessageAssign recipient in l_ReplyAllRecipients)
                            {
                                recipients.Add( new Recipient { Id = recipient.MultiUserId, Type = "User", Description = recipient.FirstName + " " + recipient.Surname } );
                            }

                            string replyAllTitle = "RE: " + m_Message.MessageTitle.Replace( "RE: ", "" ).Replace( "FW: ", "" );
                            DataManager.RecordActivity( 34, "View Message - Reply All Button" );
                            Navigation.PushAsync( new MessagesCompose( DataManager, m_Message, MessageType.Reply, replyAllTitle.DecodeEncodedNonAsciiCharacters(), recipients, m_ParentPage, null ) );
                        };
                    });
                }
            }
            catch( Exception ex )
            {
                DataManager.GenericFaultHandling( ex );
            }
        }
        #endregion 

        private void LoadDocuments()
        {
            // Requests the "Attachment" documents owned by the message creator for this message
            // id; the result goes to GetDocumentsCompleted.
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetDocuments", new List<Param> { new Param( "MultiUserId", m_Message.CreateId ), new Param( "DocumentType", "Attachment" ), new Param( "ItemId", m_Message.MessageId ) }, GetDocumentsCompleted );
        }

        private void GetDocumentsCompleted( IAsyncResult result )
        {
            try
            {
                this._documents = DataManager.DataAccess.GetList<Documents>(result);
                // No attachments means no rows or requests are added.
                if (_documents == null || _documents.Count == 0)
                    return;

                // Starts the one-at-a-time URL lookup chain.
                GetNextDocument();

            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        private void GetNextDocument ()
        {

                // Picks the first document whose URL is still blank; when none is left, the chain
                // ends.
                var _document = _documents.FirstOrDefault(d => String.IsNullOrWhiteSpace(d.AzureUrl));
                if (_document == null)
                    return;

                // The stored file name is DocumentId, an underscore, then FileName, e.g. id 42
                // with "photo.jpg" gives "42_photo.jpg", in the "documents" container.
                DataManager.DataAccess.GetData("GetAzureStorageUrl", new List<Param> { new Param("Session", DataManager.SessionId), new Param("ContainerName", "documents"), new Param("FileName", _document.DocumentId + "_" + _document.FileName) }, (ar) =>
                {
                    try
                    {
                        var result = DataManager.DataAccess.GetObject<StringResult>(ar);
                        // Finds the index again as the first blank entry; with only one request in
                        // flight, this is the document just requested.
                        var documentIndex = _documents.IndexOf(_documents.FirstOrDefault(d => String.IsNullOrWhiteSpace(d.AzureUrl)));

                        // A null or blank result is recorded as "NULL", and the method returns
                        // without calling GetNextDocument, so the chain of requests ends at this
                        // point.
                        if ((result == null) || (string.IsNullOrWhiteSpace(result.Value)))
                        {
                            _documents[documentIndex].AzureUrl = "NULL";
                            return;
                        }
                        // Storing the URL removes this document from the blank search, so the next
                        // call moves on to the following one.
                        _documents[documentIndex].AzureUrl = result.Value;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DisplayAttachment(_documents[documentIndex].FileName.GetFileType(), _documents[documentIndex]);
                        });

                        // Recursion continues the chain: each callback starts the next request
                        // until no blank URLs remain.
                        GetNextDocument();

                     }
                    
                    catch (Exception Ex)
                    {
                        DataManager.GenericFaultHandling(Ex);
                    }
                }
                
                );
            } 
        
        /// <summary>
        /// The file type comes from the file name through GetFileType; only FileType.Image is
        /// displayed, and any other type falls to the default notice.
        /// </summary>
        private void DisplayAttachment (FileType type, Bravatec.Xamarin.Forms.Documents document)
        {
            // The whole switch runs on the main thread because it changes the grid and shows
            // alerts.
            Device.BeginInvokeOnMainThread(() =>
            { 
            switch (type)
            {    
                default:

                    // Only the first unsupported attachment shows the alert; later ones just set
                    // the flag again.
                    if (!_unsupportedFileTypes)
                        DisplayAlert("Notice", "This message contains attachments that are currently not supported within the app.", "Close");

                    _unsupportedFileTypes = true;

                    break;
                case FileType.Image:

                // If First, Create Images Panel
                    if (_images == null)
                    {
                        // A new auto-height row is appended for the image strip.
                        _mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }); 

                        _images = new StackLayout {Orientation = StackOrientation.Horizontal,  Margin = 5};

                        // With buttons present, rows are message 0, buttons 1 and new row 2; the
                        // strip goes to row 3 - 2 = 1. Without buttons there are two rows and the
                        // strip goes to row 2 - 1 = 1.
                        _mainGrid.Children.Add(new ScrollView { Content = _images, Orientation = ScrollOrientation.Horizontal }, 0, _mainGrid.RowDefinitions.Count() - ((m_Message.CreateId != DataManager.MultiUser.MultiUserId && _messageButtonsGrid != null) ? 2 : 1));


                    // Put Grid back... :)
                        if (m_Message.CreateId != DataManager.MultiUser.MultiUserId && _messageButtonsGrid != null)
                        {
                            // The buttons grid is added again with the last row index, 2, so it
                            // sits below the strip.
                            _mainGrid.Children.Add(_messageButtonsGrid, 0, _mainGrid.RowDefinitions.Count() - 1);
                        }
                    }
                    View image;

                    // 120 by 120 thumbnail loaded from the resolved storage URL and downsampled to
                    // that size; new Uri throws if the stored URL is not absolute.
                    image = new CachedImageExtended
                    {
                        HeightRequest = 120,
                        WidthRequest = 120,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Center,
                        DownsampleToViewSize = true,
                        Source = new Uri(document.AzureUrl)
                    };

                


                    // Add a tap gesture recognizer to handle attachment click
                    var gestureRecognizer = new TapGestureRecognizer();
                    // Tapping a thumbnail opens the document modally in ViewDocument.
                    gestureRecognizer.Tapped += (sender, e) =>
                    {
                        Navigation.PushModalAsync(new ViewDocument(DataManager, document));
                    };
                    if (image is CachedImageExtended)
                    {
                        var imageView = (CachedImageExtended)image;
                        // Long pressing offers to save the image to the device gallery.
                        imageView.LongPress += (sender, e) =>
                        {
                            Device.BeginInvokeOnMainThread(async () => {
                                var action = await DisplayActionSheet("Options", "Cancel", null, "Save to gallery");
                                // Cancel or dismissing the sheet returns without saving.
                                if (action != "Save to gallery") return;

                                try
                                {
                                    // Any exception from the platform save is caught below and
                                    // reported with an alert instead of the success notice.
                                    IDevice.SaveImageSourceToDevice(imageView.Source);
                                    await DisplayAlert("Notice", "The image has successfully been saved to your gallery!", "Close");
                                }
                                catch
                                {
                                    await DisplayAlert("Notice", "Unable to save image to gallery.", "Close");
                                }
                            });
                        };
                    }
                    image.GestureRecognizers.Add(gestureRecognizer);

                    // Images are appended left to right in arrival order, and the strip scrolls
                    // horizontally.
                    _images.Children.Add(image);
                    break;
            }
        });
        }

    }
}
