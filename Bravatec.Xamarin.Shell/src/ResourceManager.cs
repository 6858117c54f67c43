/*
 * Opens a resource by id. One shared manager per id loads the resource record from the server,
 * then picks a handler from its type and file name. Depending on that handler, it plays the
 * resource as video, asks the server for a storage URL, or shows it in a web view or the device's
 * URI handler. PrepareOpen drives the flow: when nothing is loaded yet, it calls Load with itself
 * as the callback, so it runs again once the record arrives. State, Resource and the cached
 * handler type stay on the shared instance between opens, and most ending paths, failures
 * included, raise ResourceOpened.
 */
namespace Bravatec.Xamarin.Shell
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Bravatec.Xamarin.Forms;
    using Bravatec.Xamarin.Forms.Menu;
    using global::Xamarin.Forms;
    using System.IO;
    using Bravatec.Xamarin.Forms.Service;

    public class ResourceManager
    {
        /// <summary>
        /// Registry keyed by resource id, created on first use by GetManager, so every caller
        /// asking for the same id shares one manager and its loaded state.
        /// </summary>
        private static Dictionary<int, ResourceManager> _resourceManagers;
        private int _resourceId;
        /// <summary>
        /// Unsupported also marks the handler type as not yet worked out; see HandlerType.
        /// </summary>
        private ResourceHandlerType _handlerType = ResourceHandlerType.Unsupported;
        /// <summary>
        /// Read on each use from the menu's shared data manager; the explicit cast throws if that
        /// object is not this shell's DataManager.
        /// </summary>
        private DataManager _dataManager { get { return (DataManager)Bravatec.Xamarin.Forms.Menu.Menu.DataManager; } }

        public State State { get; set; }
        public EventHandler ResourceOpened;
        public ResourceHandlerType HandlerType
        {
            get
            {
                // Works the type out on first read and stores it; a resource whose result is
                // Unsupported (zip on iOS) is therefore worked out again on every read, which
                // needs Resource to be loaded.
                if (_handlerType == ResourceHandlerType.Unsupported)
                    return _handlerType = GetHandlerType();
                else
                    return _handlerType;
            }
        }
        public Bravatec.Xamarin.Forms.Resources Resource { get; private set; }
        public int ResourceId
        {
            get
            {
                // Before Load has filled Resource, this falls back to the id given to the
                // constructor.
                if (Resource != null)
                    return Resource.ResourceId;
                else
                    return _resourceId;
            }
        }

        public ResourceManager(int resourceId)
        {
            _resourceId = resourceId;
        }

        /// <summary>
        /// Returns the single manager for an id, creating it on first request; two calls with 42
        /// return the same instance, so a Loaded or Failed state carries over to the next open of
        /// that id.
        /// </summary>
        public static ResourceManager GetManager(int resourceId)
        {
            if (_resourceManagers == null)
            {
                _resourceManagers = new Dictionary<int, ResourceManager>();
            }
            if (!_resourceManagers.ContainsKey(resourceId))
            {
                _resourceManagers.Add(resourceId, new ResourceManager(resourceId));
            }
            return _resourceManagers[resourceId];
        }

        public void Load(System.Action callback = null)
        {
            // Asks the server for the record by the constructor's id; the lambda runs when the
            // call completes, and its UI work is sent to the main thread with
            // BeginInvokeOnMainThread.
            _dataManager.DataAccess.CallProcedure(_dataManager.SessionId, "GetResourceById", new List<Param>() {
                new Param("ResourceId", _resourceId)
            },
            result => 
            {
                try
                {
                    var data = _dataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.Resources>(result);
                    // No rows, or a null first row, counts as failure: the user is alerted, State
                    // becomes Failed and ResourceOpened fires so listeners stop waiting; the
                    // callback is not run.
                    if (data == null || data.Count == 0 || data.FirstOrDefault() == null)
                    {
                        global::Xamarin.Forms.Device.BeginInvokeOnMainThread(() => Application.Current.MainPage.DisplayAlert("Notice", "Error while loading resource " + ResourceId, "Close"));
                        State = State.Failed;
                        OnResourceOpened(this, new EventArgs());
                        return;
                    }
                    // If the procedure returns several rows, only the first is kept.
                    Resource = data.FirstOrDefault();
                    State = State.Loaded;
                    // The callback runs on the main thread; PrepareOpen passes itself here so the
                    // open carries on once the record is in.
                    if (callback != null)
                        global::Xamarin.Forms.Device.BeginInvokeOnMainThread(callback);
                }
                catch (Exception e)
                {
                    // An exception while reading the result also sets Failed, so the next
                    // PrepareOpen starts a fresh load.
                    State = State.Failed;
                    _dataManager.GenericFaultHandling(e);
                    OnResourceOpened(this, new EventArgs());
                }
            });
        }

        /// <summary>
        /// Starts an open. An Unloaded or Failed state starts a load and returns; a successful Load
        /// calls this again with State Loaded. It then checks the record and dispatches on
        /// HandlerType.
        /// </summary>
        public void PrepareOpen()
        {
            if (State == State.Unloaded || State == State.Failed)
            {
                Load(PrepareOpen);
                State = State.Attempting;
                return;
            }
            // Reached when State is neither Unloaded nor Failed but no record is present;
            // ResourceOpened is raised before the throw so listeners are released.
            if (Resource == null)
            {
                OnResourceOpened(this, new EventArgs());
                throw new NullReferenceException("Resouce is null");
            }
            // A Category record is rejected the same way: listeners are notified first, then the
            // exception is thrown.
            if (Resource.ResourceType == "Category")
            {
                OnResourceOpened(this, new EventArgs());
                throw new InvalidDataException("Open method does not support the opening of categories!");
            }
            switch (HandlerType)
            {
                case ResourceHandlerType.YouTube:
                    // HandlerType is YouTube only when the file name holds a YouTube address, so
                    // that file name is played directly.
                    _dataManager.PlayVideo(Resource.Description, Resource.FileName, ResourceId, 0);
                    OnResourceOpened(this, new EventArgs());
                    break;
                case ResourceHandlerType.Video:
                case ResourceHandlerType.Regular:
                    // Video and Regular files are fetched remotely. The server builds a URL for
                    // the 'resources' container and the name ResourceId_FileName (id 12 with
                    // report.pdf gives 12_report.pdf). GetAzureStorageUrlCompleted then continues
                    // the open.
                    _dataManager.DataAccess.GetData("GetAzureStorageUrl", new List<Param>() {
                        new Param("Session", _dataManager.SessionId),
                        new Param("ContainerName", "resources"),
                        new Param("FileName", ResourceId + "_" + Resource.FileName) },
                        GetAzureStorageUrlCompleted
                    );
                    break;
                case ResourceHandlerType.Link:
                    // A Link opens its file name as the URL on the main thread. ResourceOpened is
                    // raised here without waiting for Open, which raises it as well when it ends.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Open(Resource.FileName);
                    });

                    OnResourceOpened(this, new EventArgs());
                    break;
                default:
                    // Unsupported types, such as zip on iOS, only get a notice pointing to the web
                    // console.
                    global::Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Notice", "The resource type '" + Resource.ResourceType + "' is not supported on your platform. Please go to our web console to view this resource.", "Close");
                    OnResourceOpened(this, new EventArgs());
                    break;
            }
        }

        /// <summary>
        /// Continues PrepareOpen for Video and Regular with the URL string returned by the server;
        /// a missing or blank value alerts the user and releases listeners.
        /// </summary>
        private void GetAzureStorageUrlCompleted(IAsyncResult result)
        {
            try
            {
                var dataRet = _dataManager.DataAccess.GetObject<StringResult>(result);
                if (dataRet == null || string.IsNullOrWhiteSpace(dataRet.Value))
                {
                    global::Xamarin.Forms.Device.BeginInvokeOnMainThread(() => Application.Current.MainPage.DisplayAlert("Notice", "Error while opening resource " + ResourceId, "Close"));
                        OnResourceOpened(this, new EventArgs());
                    return;
                }
                // Video plays from the returned URL. Other types open it in the viewer on the main
                // thread, where Open raises ResourceOpened itself.
                switch (HandlerType)
                {
                    case ResourceHandlerType.Video:
                        {
                            _dataManager.PlayVideo(Resource.Description, dataRet.Value, ResourceId, 0);
                            OnResourceOpened(this, new EventArgs());
                            break;
                        }
                    default:
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Open(dataRet.Value);
                            });
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                // State is not changed here, so it stays Loaded and a later open repeats only the
                // URL request.
                _dataManager.GenericFaultHandling(e);
                OnResourceOpened(this, new EventArgs());
            }
        }

        /// <summary>
        /// Shows a URL, choosing by resource and file type. YouTube url resources play as video,
        /// and images are wrapped in an HTML page. On Android, other non-video files go to the
        /// device's URI handler, and on Windows-family platforms storage-handler links go to a
        /// download service. Everything else gets a pushed web view page. Needs Resource loaded,
        /// and being async void, any exception it throws is raised on the synchronization context,
        /// not returned to the caller.
        /// </summary>
        public async void Open(string url, bool markAsViewed = false, string description = null)
        {
            // Marking as viewed does not hold up the open; its result goes to the data manager's
            // own handler.
            if (markAsViewed)
                _dataManager.DataAccess.CallProcedure(_dataManager.SessionId, "MarkResourceViewed", new List<Param>() { new Param("MultiUserId", _dataManager.MultiUser.MultiUserId), new Param("ResourceId", ResourceId) }, 
                _dataManager.MarkResourceViewedCompleted);
            // A null description falls back to the resource's, which becomes the page title.
            if (description == null)
                description = Resource.Description;
            // For url resources with a YouTube file name, the file name is played and the url
            // argument is ignored.
            if (Resource.ResourceType.Equals(
				"url", StringComparison.CurrentCultureIgnoreCase))
            {
                if (Resource.FileName.ToLower().Contains("youtube.com/") || Resource.FileName.ToLower().Contains("youtu.be/"))
                {
                    _dataManager.PlayVideo(description, Resource.FileName, ResourceId, 0);
                    OnResourceOpened(this, new EventArgs());
                    return;
                }
            }
            // This check comes after the YouTube case, so an empty url still works there.
            if (String.IsNullOrWhiteSpace(url))
            {
                OnResourceOpened(this, new EventArgs());
                throw new Exception("You must pass through a URL that has a value!");
            }

			var openPage = new Grid()
			{
				BackgroundColor = Color.White
			};

			var pageLoader = new ActivityIndicator()
			{
				Color = Color.Black,
				IsVisible = (Device.OS != TargetPlatform.Windows),
				IsEnabled = true,
				IsRunning = true,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};

			// Page pushed onto the main page's navigation stack, titled with the description and
			// using the configured page background.
			var cp_ResourceViewer = new ContentPage
            {
                Title = description,
                BackgroundColor = _dataManager.Options.PageBackground
            };

            var wv = new MyWebViewFullScreen
            {
                BackgroundColor = _dataManager.Options.PageBackground,
                IsVisible = true
            };

			// Images are embedded full width in a small HTML page, so they scale to the screen
			// width rather than loading at their own size.
			if (FileTypeExtentions.GetFileType(url) == FileType.Image)
			{
				string LHtml = "<html><head><style type=\"text/css\"> html,body { margin:0; padding:0; background: #FFFFFF; color: #242424; font-size:13px; font-family: Verdana, Geneva, sans-serif; } </style></head><body><div style=\"width:100%;text-align:center;\"><img style=\"width:100%;\" src=\"" +
					Bravatec.Xamarin.Forms.HelperMethods.GetUrl(url) + "\" /></div></body></html>";

				NavigationPage.SetHasNavigationBar(cp_ResourceViewer, _dataManager.Options.ShowNavBarMenu);

				openPage.Children.Add(wv, 0, 0);

				if (Device.OS == TargetPlatform.iOS || Device.OS == TargetPlatform.Android)
				{
					wv.Navigated += (sender, e) =>
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							if (pageLoader != null && openPage.Children.Contains(pageLoader))
							{
								wv.IsVisible = true;
								openPage.Children.Remove(pageLoader);
							}
						});
					};
				}

				wv.Source = new HtmlWebViewSource { Html = LHtml };
				cp_ResourceViewer.Content = wv;

				// ResourceOpened is raised only after the push has completed.
				await Application.Current.MainPage.Navigation.PushAsync(cp_ResourceViewer);

				OnResourceOpened(this, EventArgs.Empty);
				return;
			}

			// On Android, anything that is neither an image nor a video goes to the device's URI
			// handler; the raw url must be absolute or the Uri constructor throws.
			if (Device.OS == TargetPlatform.Android && FileTypeExtentions.GetFileType(url) != FileType.Video)
			{
				Device.OpenUri(new Uri(url, UriKind.Absolute));
				OnResourceOpened(this, EventArgs.Empty);
				return;
			}

			NavigationPage.SetHasNavigationBar(cp_ResourceViewer, _dataManager.Options.ShowNavBarMenu);
			// Windows, Windows Phone and Other load the URL returned by GetUrl. Links to the
			// storage handler are passed to the DownloadPDFFile service with the resource type,
			// and a page holding only a spinner, without a navigation bar, is pushed.
			if (Device.OS == TargetPlatform.Windows || Device.OS == TargetPlatform.WinPhone || Device.OS == TargetPlatform.Other)
			{
				var WebUrl = Bravatec.Xamarin.Forms.HelperMethods.GetUrl(url);
				if (WebUrl.Contains("http://www.learning-portal.example/SecureHandlers/AzureStorage.ashx"))
				{
					DependencyService.Get<DownloadPDFFile>(DependencyFetchTarget.GlobalInstance).RunThis(WebUrl, Resource.ResourceType);

					cp_ResourceViewer.Content = new ActivityIndicator
					{
						IsEnabled = true,
						IsRunning = true
					};
					NavigationPage.SetHasNavigationBar(cp_ResourceViewer, false);
					await Application.Current.MainPage.Navigation.PushAsync(cp_ResourceViewer);
					OnResourceOpened(this, EventArgs.Empty);
					return;
				}
				wv.Source = WebUrl;



				openPage.Children.Add(wv, 0, 0);

				wv.Navigated += (sender, e) =>
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						if (pageLoader != null && openPage.Children.Contains(pageLoader))
						{
							wv.IsVisible = true;
							openPage.Children.Remove(pageLoader);
						}
					});
				};

				cp_ResourceViewer.Content = openPage;

				await Application.Current.MainPage.Navigation.PushAsync(cp_ResourceViewer);
				OnResourceOpened(this, EventArgs.Empty);
				return;


			}
			// Remaining cases, iOS and videos on Android, show the URL in a full-screen web view
			// page.
			wv.Source = Bravatec.Xamarin.Forms.HelperMethods.GetUrl(url);

			cp_ResourceViewer.Content = wv;

			await Application.Current.MainPage.Navigation.PushAsync(cp_ResourceViewer);
			OnResourceOpened(this, EventArgs.Empty);
			return;
        }

        private ResourceHandlerType GetHandlerType()
        {
            string resType = Resource.ResourceType.ToLower();
            if (resType == "zip" && Device.OS == global::Xamarin.Forms.TargetPlatform.iOS)
                return ResourceHandlerType.Unsupported;
            if (resType.StartsWith("mp4") || resType.StartsWith("video") || resType.StartsWith("mov"))
                return ResourceHandlerType.Video;
            string f_url = Resource.FileName.ToLower();
            if (resType.StartsWith("url"))
            {
                if (f_url.Contains("youtube.com/") || f_url.Contains("youtu.be/"))
                    return ResourceHandlerType.YouTube;
            }
            if (f_url.StartsWith("http://") || f_url.StartsWith("https://"))
                return ResourceHandlerType.Link;
            return ResourceHandlerType.Regular;
        }

        public void OnResourceOpened(object sender, EventArgs args)
        {
            if (ResourceOpened != null)
                ResourceOpened(sender, args);
        }
    }
}
