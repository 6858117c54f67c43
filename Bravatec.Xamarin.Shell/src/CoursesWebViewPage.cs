/*
 * Shows an embedded web page reached through single sign-on. A spinner shows first; half a second
 * later a one-time SSO value is requested from the server, and the web view is added to the grid,
 * pointed at the console root with that value. The spinner is removed once the web view finishes a
 * navigation.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;

namespace Bravatec.Xamarin.Shell
{
	public class CoursesWebViewPage : MenuContainerPage
	{
		public CoursesWebViewPage (DataManager dataManager) : base(false)
		{			
			Grid grid = new Grid();
			var activityLoader = new ActivityIndicator { IsRunning = true, IsEnabled = true, HeightRequest = 30, WidthRequest = 30, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
			grid.Children.Add(activityLoader);

			WebView coursesWebView = new WebView();
			coursesWebView.Navigated += (sender, e) =>
			{
				grid.Children.Remove(activityLoader);
			};

			// Uses "0" as the key when no multi-user is signed in.
			string s_Key = dataManager.MultiUser != null ? dataManager.MultiUser.MultiUserId.ToString() : "0";
			DataAccess dataAccess = new DataAccess();
			// Returning false below makes this timer fire only once, 0.5 seconds after
			// construction.
			Device.StartTimer(TimeSpan.FromSeconds(0.5), () =>
			{
				dataAccess.GetData("SsoSet", new List<Param> 
				{
					new Param("Session", dataManager.SessionId),
					new Param("Key", s_Key),
					new Param("Guid", "Launch "+(dataManager.Options.BrandingName == ProductBrand.MIRIVOSystems.ToString() ? ProductBrand.MIRIVOSystems.ToString() : "") + "Course inside app - "+Device.OS)
				}, (IAsyncResult result) =>
				{
					try
					{
						string s_SsoGuid = dataAccess.GetObject<StringResult>(result).Value;
						Device.BeginInvokeOnMainThread(() =>
						{
							coursesWebView.Source = dataManager.Options.ConsoleRootUrl + "/?SSO=" + s_SsoGuid;
							grid.Children.Add(coursesWebView);
						});
					}
					catch (Exception ex)
					{
						// On failure the web view is never added, so the spinner keeps running.
						dataManager.GenericFaultHandling(ex);
					}
				});
				return false;
			});

			Content = grid;
		}
	}
}
