/*
 * Shows one news item and lets the user save its media to the device. The constructor marks unread
 * items as read and, for video items, first requests a short-lived single sign-on token before
 * DrawPage builds the HTML view and the likes, comments and download controls on the main thread.
 * A video download starts at DownloadAction, goes through the permission and existing-file checks
 * in CheckFileExistsAndPromt and DisplayOverwriteAlert, and then DownloadRequested fetches a
 * second token and hands the handler URL to the download manager. HandleDownloadCallback reports
 * status and progress back into the download button, and the downloadButtonClicked flag plus the
 * tap recognizer keep the steps from running twice at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using PCLStorage;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;

namespace Bravatec.Xamarin.Shell
{
	public class NewsView : MenuContainerPage
	{
		DataManager DataManager;

		NewsPage n_ParentPage;
		NewsWithReadFlag n_News;
		Button btn_Likes, btn_Comments;
		Image img_LikesCountBg, img_CommentsCountBg;
		Label lbl_LikesCount, lbl_CommentsCount;
		ActivityIndicator ai_Loading;
		Grid grid;
		string _videoLinkUrl = null;
		private IDevice _iDevice;
		/// <summary>
		/// Resolved from the DependencyService on first use and cached in _iDevice after that.
		/// </summary>
		public IDevice IDevice { get { return _iDevice ?? (_iDevice = DependencyService.Get<IDevice>()); } }

		private PCLStorage.IFolder fileDownloadFolder
		{
			get
			{
				// Each access looks the gallery folder up again and blocks on the async lookup
				// with .Result until it finishes.
				return PCLStorage.FileSystem.Current.GetFolderFromPathAsync(IDevice.GetLocalGalleryPath()).Result;
			}
		}

		Label downloadProgressLabel;
		Image downloadButtonImage;
		/// <summary>
		/// Set at the start of DownloadAction and cleared only when a permission is denied or an
		/// overwrite is declined, so repeated taps during a download are ignored.
		/// </summary>
		bool downloadButtonClicked;
		Grid g_DownloadButtonGrid;

		DownloadManager downloadManager;

		TapGestureRecognizer downloadButtonTapped;

		public IDownloadFile File;

		protected override bool OnBackButtonPressed()
		{
			if (downloadManager != null)
				downloadManager.DownloadPropertyChangedEvent -= HandleDownloadCallback;
			return base.OnBackButtonPressed();
		}

		string filePath
		{
			get
			{
				// The full target path is the gallery folder plus the name from DownloadFileName,
				// and CrossDownloadManager is told to write every downloaded file there.
				return Path.Combine(fileDownloadFolder.Path, DownloadFileName());
			}
		}

		private string DownloadFileName()
		{
			// Builds the file name from the title. For example, "My News: Part 1/2" loses its
			// spaces to give "MyNews:Part1/2", the filter then drops '/', '\' and ':' to give
			// "MyNewsPart12", and the result is "MyNewsPart12.mp4".
			var name = n_News.NewsTitle.Replace(" ", string.Empty);
			name = new string(name.Where(c => c != '/' && c != '\\' && c != ':').ToArray());
			return name + ".mp4";
		}

		public NewsView(DataManager dataManager, NewsPage ParentPage, NewsWithReadFlag NewsInfo)
			: base(false)
		{
			this.DataManager = dataManager;

			n_ParentPage = ParentPage;
			n_News = NewsInfo;

			if (DataManager.Options.BackgroundImage != null)
			{
				BackgroundImage = DataManager.Options.BackgroundImage;
			}
			NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
			NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);
			Title = "View News";

			BackgroundColor = DataManager.Options.PageBackground;

			grid = new Grid
			{
				BackgroundColor = DataManager.Options.PageBackground,
				RowSpacing = 0,
				ColumnSpacing = 0,
				Padding = 0,
			};

			// The read mark is sent only for unread items and only when a multi-user is signed in.
			// The parent list is updated later in MarkNewsReadCompleted.
			if (n_News.HasRead == 0 && DataManager.MultiUser != null) // Not Yet Read
			{
				DataManager.DataAccess.CallProcedure(DataManager.SessionId, "MarkNewsRead", new List<Param> { new Param("MultiUserId", DataManager.MultiUser.MultiUserId), new Param("NewsId", n_News.NewsId) }, MarkNewsReadCompleted);
			}


			// A video page shows only a spinner until the token call returns. DrawPage is called
			// from its callback, so a failed or empty token response leaves the spinner showing.
			if (n_News.NewsType == "Video") // Live Stream from Azure Media Services
			{
				Grid VideoGrid = new Grid
				{
					BackgroundColor = DataManager.Options.PageBackground,
					RowSpacing = 0,
					ColumnSpacing = 0,
					Padding = 0,
				};
				ai_Loading = new ActivityIndicator
				{
					IsVisible = true,
					IsRunning = true,

					WidthRequest = 30,
					HeightRequest = 30,

					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center,

					Color = Color.Black
				};
				VideoGrid.Children.Add(ai_Loading);

				Content = VideoGrid;

				// The key packs the single user id, the multi-user id and the news id, with "0"
				// for a missing user. For example, no single user, MultiUserId 7 and NewsId 42
				// give "0;7;newsmedia;42". The token expires after 30 seconds.
				DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Insert_SSO", new List<Param> { new Param("Client_Guid", "App to AzureMedia Handler"), new Param("Key", string.Format("{0};{1};newsmedia;{2}", DataManager.SingleUser == null ? "0" : DataManager.SingleUser.SingleId.ToString(), DataManager.MultiUser == null ? "0" : DataManager.MultiUser.MultiUserId.ToString(), n_News.NewsId)), new Param("Expiry_Seconds", 30) }, ar =>
						{
							List<Forms.SSO> SSO = DataManager.DataAccess.GetList<Forms.SSO>(ar, true);

							if (SSO == null || SSO.Count == 0)
								return;

							var item = SSO.FirstOrDefault();

							// The handler URL is built by trimming any trailing slash from the
							// service URL and appending the token's session guid.
							var url = DataManager.DataAccess.WEBSERVICE_URL.TrimEnd('/') + "/handlers/AzureMedia.ashx?SSO=" + item.Session_Guid;
							_videoLinkUrl = url;
							DrawPage();

						});
			}
			else
			{
				DrawPage();
			}
		}

		void DrawPage()
		{
			// Everything runs on the main thread because DrawPage can be called from a service
			// callback as well as from the constructor.
			Device.BeginInvokeOnMainThread(() =>
			{

				// On Windows the grid gets a star row for the web view and an auto row for the
				// buttons. Other platforms stack both in a StackLayout inside a ScrollView.
				if (global::Xamarin.Forms.Device.OS == TargetPlatform.Windows)
				{
					grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
					grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
				}

				StackLayout sl_ScrollLayout = new StackLayout
				{
					Padding = 5,
					Spacing = 15
				};

				// Author and title are decoded before they are inserted, and the whole page is
				// decoded once more when it is handed to the web view.
				string strContent = @"<html><head><style type=""text/css""> html,body { background: #FFFFFF; color: #242424; font-size:13px; font-family: Verdana, Geneva, sans-serif; } .dividerLine { width:97%; height:1px; background:#CCCCCC; margin: 10px 5px; } </style></head><body>" +
	@"<div><span>Author: </span><span><strong>" + n_News.Author.DecodeEncodedNonAsciiCharacters() + "</strong></span></div>" +
	@"<div class=""dividerLine""></div>" +
	@"<div><strong>" + n_News.NewsTitle.DecodeEncodedNonAsciiCharacters() + "</strong></div>" +
	@"<div style=""font-size:12px;margin:4px 0;"">" + n_News.CreateDate.ToString("dd MMMM yyyy HH:mm") + "</div>" +
	@"<div class=""dividerLine""></div>";

				// The content is chosen by NewsType. Text is inserted as raw HTML, and Image,
				// Video and Audio reference the URL that HelperMethods.GetUrl builds from
				// NewsContent.
				if (n_News.NewsType == "Text") // Display as string
				{
					strContent += n_News.NewsContent;
				}
				else if (n_News.NewsType == "Image") // Display using webview
				{
					strContent += @"<img src=""" + HelperMethods.GetUrl(n_News.NewsContent) + @""" style=""width:100%;"" />";
				}
				else if (n_News.NewsType == "Video" && Device.OS != TargetPlatform.Windows)
				{
					strContent += @"<div style=""width:100%;height:200px;""><video style=""position:absolute;width:290px;height:200px;left:50%;margin-left:-145px;"" width=""290"" height=""200"" controls><source src=""" + HelperMethods.GetUrl(n_News.NewsContent) + @""" type=""video/mp4"">Your browser does not support the video tag.</video></div>";
				}
				else if (n_News.NewsType == "Audio")
				{
					strContent += @"<audio style=""width:100%;"" controls autoplay><source src=""" + HelperMethods.GetUrl(n_News.NewsContent) + @""" type=""audio/mpeg"">Your browser does not support the audio tag.</audio>";
				}
				else if (global::Xamarin.Forms.Device.OS == TargetPlatform.Windows)
				{
					strContent += @"<div style=""width:100%;height:600px;""><video style=""position:absolute;width:840px;height:600px;left:50%;margin-left:-435px;"" width=""840"" height=""600"" controls autoplay><source src=""" + HelperMethods.GetUrl(n_News.NewsContent) + @""" type=""video/mp4"">Your browser does not support the video tag.</video></div>";
				}
				strContent += @"<div class=""dividerLine""></div>";
				strContent += @"<div><strong>" + n_News.Caption + @"</strong></div>";
				strContent += @"</body></html>";


				MyWebView htmlView = new MyWebView { Source = new HtmlWebViewSource { Html = strContent.DecodeEncodedNonAsciiCharacters() } };
				htmlView.HeightRequest = 5000;
				htmlView.WidthRequest = 5000;
				htmlView.BackgroundColor = Color.Black;

				// The long press save option is attached only to image items.
				if (this.n_News.NewsType == "Image")
				{
					htmlView.LongPress += async (sender, e) =>
					{
						string result = await DisplayActionSheet("Options", "Cancel", null, "Save to gallery");

						if (result == "Save to gallery")
						{
							// The flag lets the failure alert be shown after the try block. It is
							// set when any step throws, including the success alert itself.
							int errored = 0;
							try {

								var webImageSrc = HelperMethods.GetUrl(n_News.NewsContent);
								Image image = new Image { Source = webImageSrc };
								this.IDevice.SaveImageSourceToDevice(image.Source);

								await DisplayAlert("Notice", "The image has successfully been saved to your gallery!", "Close");
							} catch (Exception) {
								errored = 1;							
							}
							if (errored == 1)
								await DisplayAlert("Notice", "Unable to save image to gallery.", "Close");
						}
					};
				}
				sl_ScrollLayout.Children.Add(htmlView);

				AbsoluteLayout layout = new AbsoluteLayout { HorizontalOptions = LayoutOptions.End };

				// Both buttons are disabled in sample app view.
				btn_Likes = new BackgroundButton
				{
					IsEnabled = DataManager.Options.SampleAppView ? false : true,
					WidthRequest = 115,
					HeightRequest = 40,
					FontFamily = DataManager.Options.TextFamily,
					Text = DataManager.Options.NewsButtonText,
					BackgroundColor = DataManager.Options.ButtonBackground,
					TextColor = DataManager.Options.ButtonText,
					FontAttributes = FontAttributes.Bold,
					BorderRadius = DataManager.Options.MainButtonBorders
				};
				btn_Likes.FontSize = DataManager.Options.PrimaryTextSize;
				btn_Likes.Clicked += likeHandler;
				// The buttons use fixed coordinates: likes at x 0, comments at x 125 and the
				// download button at x 250, each 40 high.
				AbsoluteLayout.SetLayoutBounds(btn_Likes, new Rectangle(0, 0, 110, 40));
				layout.Children.Add(btn_Likes);

				btn_Comments = new BackgroundButton
				{
					IsEnabled = DataManager.Options.SampleAppView ? false : true,
					WidthRequest = 115,
					HeightRequest = 40,
					FontFamily = DataManager.Options.TextFamily,
					Text = "Comments",
					BackgroundColor = DataManager.Options.ButtonBackground,
					TextColor = DataManager.Options.ButtonText,
					FontAttributes = FontAttributes.Bold,
					BorderRadius = DataManager.Options.MainButtonBorders
				};
				btn_Comments.FontSize = DataManager.Options.PrimaryTextSize;
				btn_Comments.Clicked += commentHandler;
				AbsoluteLayout.SetLayoutBounds(btn_Comments, new Rectangle(125, 0, 110, 40));
				layout.Children.Add(btn_Comments);

				// The download button appears only when the options enable it and the item is a
				// video. This is also the only case where ai_Loading exists for DownloadRequested
				// to reuse.
				if (DataManager.Options.ShowDownloadButton)
				{
					if (n_News.NewsType == "Video")
					{
						g_DownloadButtonGrid = new Grid
						{
							BackgroundColor = DataManager.Options.ButtonBackground,
							RowSpacing = 0,
							ColumnSpacing = 0,
							Padding = 0,
							WidthRequest = 50,
							HeightRequest = 40,
						};
						downloadProgressLabel = new Label
						{
							BackgroundColor = Color.Transparent,
							TextColor = Color.Black,
							FontSize = 9,
							VerticalTextAlignment = TextAlignment.Center,
							HorizontalTextAlignment = TextAlignment.Center
						};
						downloadButtonImage = new Image
						{
							Source = DataManager.Options.DownloadIcon,
							BackgroundColor = DataManager.Options.ButtonBackground,
							WidthRequest = 50,
							HeightRequest = 40,
							Margin = new Thickness(10, 10, 10, 10)
						};

						g_DownloadButtonGrid.Children.Add(downloadButtonImage);
						g_DownloadButtonGrid.Children.Add(downloadProgressLabel);

						// The recognizer is kept in a field so it can be added back after
						// DisableGestureRecognizer clears it.
						downloadButtonTapped = new TapGestureRecognizer
						{
							Command = new Command(DownloadAction)
						};
						g_DownloadButtonGrid.GestureRecognizers.Add(downloadButtonTapped);


						AbsoluteLayout.SetLayoutBounds(g_DownloadButtonGrid, new Rectangle(250, 0, 55, 40));
						layout.Children.Add(g_DownloadButtonGrid);
					}
				}

				// The count badges start hidden and are placed over the top right corner of their
				// button, at x 90 for likes and x 215 for comments.
				img_LikesCountBg = new Image { IsVisible = false, WidthRequest = 24, HeightRequest = 24, };
				img_LikesCountBg.Source = DataManager.Options.NewsNotificationBubbleColor;
				AbsoluteLayout.SetLayoutBounds(img_LikesCountBg, new Rectangle(90, 26, 24, 24));
				layout.Children.Add(img_LikesCountBg);
				lbl_LikesCount = new Label { IsVisible = false, WidthRequest = 24, Text = "0", TextColor = DataManager.Options.LightText, FontSize = 14, HorizontalTextAlignment = TextAlignment.Center };
				AbsoluteLayout.SetLayoutBounds(lbl_LikesCount, new Rectangle(90, 29, 24, 24));
				layout.Children.Add(lbl_LikesCount);

				img_CommentsCountBg = new Image { IsVisible = false, WidthRequest = 24, HeightRequest = 24, };
				img_CommentsCountBg.Source = DataManager.Options.NewsNotificationBubbleColor;
				AbsoluteLayout.SetLayoutBounds(img_CommentsCountBg, new Rectangle(215, 26, 24, 24));
				layout.Children.Add(img_CommentsCountBg);
				lbl_CommentsCount = new Label { IsVisible = false, WidthRequest = 24, Text = "0", TextColor = DataManager.Options.LightText, FontSize = 14, HorizontalTextAlignment = TextAlignment.Center };
				AbsoluteLayout.SetLayoutBounds(lbl_CommentsCount, new Rectangle(215, 29, 24, 24));
				layout.Children.Add(lbl_CommentsCount);

				// When comments are off, the comments button is hidden and likes moves into its
				// slot. At x 145 with width 90, the likes button ends at 235, which lines it up
				// with the badge moved to x 215.
				if (n_News.AllowComments == null || n_News.AllowComments.Value == 0)
				{
					btn_Comments.IsVisible = false;
					AbsoluteLayout.SetLayoutBounds(img_LikesCountBg, new Rectangle(215, 26, 24, 24));
					AbsoluteLayout.SetLayoutBounds(lbl_LikesCount, new Rectangle(215, 29, 24, 24));
					AbsoluteLayout.SetLayoutBounds(btn_Likes, new Rectangle(145, 0, 90, 40));
				}
				else if (n_News.NoOfComments != null)
				{
					if (n_News.NoOfComments.Value > 0)
					{
						img_CommentsCountBg.IsVisible = true;
						lbl_CommentsCount.Text = n_News.NoOfComments.Value.ToString();
						lbl_CommentsCount.IsVisible = true;
					}
				}
				if (n_News.NoOfLikes != null)
				{
					if (n_News.NoOfLikes.Value > 0)
					{
						img_LikesCountBg.IsVisible = true;
						lbl_LikesCount.Text = n_News.NoOfLikes.Value.ToString();
						lbl_LikesCount.IsVisible = true;
					}
				}
				sl_ScrollLayout.Children.Add(layout);

				if (global::Xamarin.Forms.Device.OS == TargetPlatform.Windows)
				{
					grid.Children.Add(htmlView, 0, 0);
					grid.Children.Add(layout, 0, 1);
				}
				else
				{
					grid.Children.Add(sl_ScrollLayout);
				}


				// ai_Loading is set only for video items. It is hidden here, once the real content
				// replaces it.
				if (ai_Loading != null)
				{
					ai_Loading.IsVisible = false;
					ai_Loading.IsRunning = false;
				}

				ScrollView sv_Layout = new ScrollView();
				if (global::Xamarin.Forms.Device.OS == TargetPlatform.Windows)
				{
					Content = grid;
				}
				else
				{
					sv_Layout.Content = grid;
					Content = sv_Layout;
				}
			});
		}
		/// <summary>
		/// Android asks for storage permission and iOS for Photos permission, and other platforms
		/// skip the check. A denial puts back the tap recognizer and clears the flag so the user
		/// can tap again.
		/// </summary>
		async void CheckFileExistsAndPromt(string fileName)
		{
			var permissionStatus = PermissionStatus.Unknown;

			if (Device.RuntimePlatform == Device.Android)
			{
				permissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
				if (permissionStatus != PermissionStatus.Granted)
				{
					if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage))
					{
						await DisplayAlert("Need Access", "This app requires access to storage in order to download files", "OK");
					}

					var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);

					if (results[Permission.Storage] != PermissionStatus.Granted)
					{
						await DisplayAlert("Storage Access Denied", "Operation cannot continue", "OK");
						g_DownloadButtonGrid.GestureRecognizers.Add(downloadButtonTapped);
						downloadButtonClicked = false;
						return;
					}
				}
			}
			else if (Device.RuntimePlatform == Device.iOS)
			{
				permissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Photos);
				if (permissionStatus != PermissionStatus.Granted)
				{
					if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Photos))
					{
						await DisplayAlert("Need Access", "This app requires access to Photos in order to save files, to your gallery", "OK");
					}

					var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Photos);

					if (results[Permission.Photos] != PermissionStatus.Granted)
					{
						await DisplayAlert("Photos Access Denied", "Operation cannot continue. Please allow Photos access permission to this app via Settings", "OK");
						g_DownloadButtonGrid.GestureRecognizers.Add(downloadButtonTapped);
						downloadButtonClicked = false;
						return;
					}
				}
			}
			// The existence check uses the same gallery folder and file name that the download
			// will write to.
			ExistenceCheckResult result = await fileDownloadFolder.CheckExistsAsync(fileName);
			if (result == ExistenceCheckResult.FileExists)
			{
				// The overwrite prompt is sent to the main thread because this method resumes
				// after awaits.
				Device.BeginInvokeOnMainThread(DisplayOverwriteAlert);
			}
			else
			{
				DownloadRequested();
			}
		}

		async void DownloadRequested()
		{
			// The page spinner is moved into the download button grid in place of the icon, to
			// show that the download is starting.
			if (ai_Loading != null)
			{

				Device.BeginInvokeOnMainThread(() =>
				{
					downloadButtonImage.IsVisible = false;
					g_DownloadButtonGrid.Children.Add(ai_Loading);
					ai_Loading.IsVisible = true;
					ai_Loading.IsRunning = true;
				});
			}

			DataManager.RecordActivity((int)DataManager.ActivityTypes.ButtonNavigation, "News - View Item - Download Button");

			// Download Section
			downloadManager = new DownloadManager();

			// Asks for a fresh token with the same key layout as the constructor, but valid for 60
			// seconds. An empty response returns without starting a download, so the spinner and
			// the cleared tap recognizer stay as they are.
			DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Insert_SSO", new List<Param> { new Param("Client_Guid", "App to AzureMedia Handler"), new Param("Key", string.Format("{0};{1};newsmedia;{2}", DataManager.SingleUser == null ? "0" : DataManager.SingleUser.SingleId.ToString(), DataManager.MultiUser == null ? "0" : DataManager.MultiUser.MultiUserId.ToString(), n_News.NewsId)), new Param("Expiry_Seconds", 60) }, ar =>
															{
																List<Forms.SSO> SSO = DataManager.DataAccess.GetList<Forms.SSO>(ar, true);



																if (SSO == null || SSO.Count == 0)
																	return;

																Device.BeginInvokeOnMainThread(() =>
																{
																	// The path function ignores its IDownloadFile
																	// argument and always returns filePath, so the
																	// download lands at the path the existence check
																	// used.
																	CrossDownloadManager.Current.PathNameForDownloadedFile = new Func<IDownloadFile, string>(File => filePath);
																});

																var item = SSO.FirstOrDefault();

																var url = DataManager.DataAccess.WEBSERVICE_URL.TrimEnd('/') + "/handlers/AzureMedia.ashx?SSO=" + item.Session_Guid;
																InitializeDownload(url);
																// Removing the handler before adding it keeps it
																// from being attached twice to the same manager.
																downloadManager.DownloadPropertyChangedEvent -= HandleDownloadCallback;
																downloadManager.DownloadPropertyChangedEvent += HandleDownloadCallback;

															});
		}

		void InitializeDownload(string url)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				// The manager is started with the handler URL and the same file name used for the
				// path and the existence check.
				downloadManager.IntializeDownload(url, DownloadFileName());
			});
		}

		async void HandleDownloadCallback(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			var download = (IDownloadFile)sender;

			switch (e.PropertyName)
			{
				// Status changes update the UI: RUNNING removes the spinner, COMPLETED shows a
				// platform-specific message and the finished icon, and FAILED or CANCELED show an
				// alert.
				case "Status":
					{
						switch (((IDownloadFile)sender).Status)
						{
							case DownloadFileStatus.RUNNING:
								{
									Device.BeginInvokeOnMainThread(() =>
									{
										g_DownloadButtonGrid.Children.Remove(ai_Loading);
										ai_Loading.IsVisible = false;
										ai_Loading.IsRunning = false;
									});
									break;
								}
							case DownloadFileStatus.COMPLETED:
								{
									// Android reports the video under Downloads and other
									// platforms report it in the gallery, matching the different
									// permissions asked for in CheckFileExistsAndPromt.
									if (Device.RuntimePlatform == Device.Android)
									{
										Device.BeginInvokeOnMainThread(() =>
										{
											DisplayAlert("Notice", "The video has successfully been saved to your Downloads!", "Close");
										});
									}
									else
									{
										Device.BeginInvokeOnMainThread(() =>
										{
											DisplayAlert("Notice", "The video has successfully been saved to your gallery!", "Close");
										});
									}
									Device.BeginInvokeOnMainThread(() =>
									{
										downloadButtonImage.Source = DataManager.Options.FinishedDownloadIcon;
										downloadButtonImage.IsVisible = true;
										downloadButtonImage.IsEnabled = true;
										downloadProgressLabel.IsVisible = false;
									});
									break;
								}
							case DownloadFileStatus.FAILED:
								{
									Device.BeginInvokeOnMainThread(() =>
									{
										// Failure and cancel alerts go through the application's
										// main page rather than this page, and they add the
										// manager's StatusDetails when the sender is present.
										Application.Current.MainPage.DisplayAlert("Download Failed", "An error has occured, more details below: " + download?.StatusDetails, "OK");
									});
									break;
								}
							case DownloadFileStatus.CANCELED:
								{
									Device.BeginInvokeOnMainThread(() =>
									{
										Application.Current.MainPage.DisplayAlert("Download Canceled", "Operation was cancelled", "OK");
									});
									break;
								}
						}
						break;
					}
			}

			// Progress is recalculated on a change to either byte count. It is computed only when
			// the expected size is above zero, which avoids a division by zero before the size is
			// known.
			if (e.PropertyName == "TotalBytesWritten" || e.PropertyName == "TotalBytesExpected")
			{
				var expectedBytes = ((IDownloadFile)sender).TotalBytesExpected;
				var totalBytesWritten = ((IDownloadFile)sender).TotalBytesWritten;

				if (expectedBytes > 0)
				{
					var percentage = Math.Round((totalBytesWritten / expectedBytes) * 100);

					Device.BeginInvokeOnMainThread(() =>
					{
						downloadProgressLabel.Text = percentage + "%";
					});
				}
			}
		}

		void DisableGestureRecognizer()
		{
			// Clearing the recognizers removes the only tap handler, so the download button
			// ignores taps until the recognizer is added back.
			this.g_DownloadButtonGrid.GestureRecognizers.Clear();
		}


		void MarkNewsReadCompleted(IAsyncResult result)
		{
			try
			{
				// The result is read only for its side effect. If reading it throws, the parent
				// list is left unchanged and the exception goes to GenericFaultHandling.
				DataManager.DataAccess.GetObject<StringResult>(result);
				Device.BeginInvokeOnMainThread(() =>
				{
					if (n_ParentPage == null)
						return;

					// Single expects exactly one entry with this id in the parent's list. That
					// entry is flagged as read and the list is redrawn so it no longer shows as
					// unread.
					n_ParentPage.l_News.Single(s => s.NewsId == n_News.NewsId).HasRead = 1;
					n_ParentPage.DrawNewsList();
				});
			}
			catch (Exception ex)
			{
				DataManager.GenericFaultHandling(ex);
			}
		}

		/// <summary>
		/// Unlike DrawPage, which hides a zero count, these setters always show the badge, even for
		/// zero.
		/// </summary>
		internal void SetLikeCount(int NoOfLikes)
		{
			lbl_LikesCount.Text = NoOfLikes.ToString();
			lbl_LikesCount.IsVisible = true;
			img_LikesCountBg.IsVisible = true;
		}

		internal void SetCommentCount(int NoOfComments)
		{
			lbl_CommentsCount.Text = NoOfComments.ToString();
			lbl_CommentsCount.IsVisible = true;
			img_CommentsCountBg.IsVisible = true;
		}

		private void likeHandler(object sender, EventArgs e)
		{
			DataManager.RecordActivity((int)DataManager.ActivityTypes.ButtonNavigation, "News - View Item - Likes Button");
			// This page is passed to the likes page along with the parent list page and the news
			// item.
			Navigation.PushAsync(new NewsLikesPage(DataManager, this, n_ParentPage, n_News));
		}

		private void commentHandler(object sender, EventArgs e)
		{
			DataManager.RecordActivity((int)DataManager.ActivityTypes.ButtonNavigation, "News - View Item - Comments Button");
			Navigation.PushAsync(new NewsCommentsPage(DataManager, this, n_ParentPage, n_News));
		}

		private async void DownloadAction(object x)
		{
			// The flag guards against a second tap arriving while the scale animation is running
			// and before the recognizer is cleared.
			if (downloadButtonClicked)
			{
				return;
			}
			else
			{
				downloadButtonClicked = true;
				await g_DownloadButtonGrid.ScaleTo(0.5, 750, Easing.CubicOut);
				await g_DownloadButtonGrid.ScaleTo(1, 750, Easing.BounceOut);

				// This call is not awaited. It runs until its first await and then returns here,
				// so the recognizer is cleared before any permission denial can add it back.
				CheckFileExistsAndPromt(DownloadFileName());

				// Prevent multiple button taps
				DisableGestureRecognizer();
			}
		}

		private async void DisplayOverwriteAlert()
		{
			// The accept button is labelled "Cancel" and the cancel button "Overwrite", so
			// DisplayAlert returns false when the user picks Overwrite, and that starts the
			// download.
			bool confirmation = await Application.Current.MainPage.DisplayAlert("File Exists", "A file with the same name already exists, would you like to overwrite it? ", "Cancel", "Overwrite");
			if (confirmation == false)
			{
				DownloadRequested();
			}
			else
			{
				// Declining the overwrite restores the tap recognizer and clears the flag, so the
				// button works again.
				g_DownloadButtonGrid.GestureRecognizers.Add(downloadButtonTapped);
				downloadButtonClicked = false;
			}
		}
	}
}
