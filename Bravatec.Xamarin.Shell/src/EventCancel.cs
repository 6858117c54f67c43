/*
 * Lets the user enter a reason for cancelling an event booking and sends it to the server. The
 * constructor lays out a prompt, an editor and a submit button. Clicking submit reads the editor
 * text and calls the NotAttendingEvent procedure with the multi-user id and the parent view's
 * event course id. The completion callback either reports a fault or shows a confirmation and
 * returns to the root page.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;

namespace Bravatec.Xamarin.Shell
{
	public class EventCancel : MenuContainerPage
	{
		DataManager DataManager;
		Bravatec.Xamarin.Forms.Events_View ev;
		/// <summary>
		/// Holds the text sent with the last submission; it stays empty until submit is clicked.
		/// </summary>
		internal string s_reason;
		EditorAutoHeight e_reason;

		public EventCancel(DataManager dataManager, Events_View parentpage) :base(false)
		{
			DataManager = dataManager;
			ev = parentpage;
			s_reason = "";

			if (DataManager.Options.BackgroundImage != null)
			{
				BackgroundImage = DataManager.Options.BackgroundImage;
			}

			NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
			NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

			var content = new Grid
			{
				Padding = 5
			};
			// Three rows: a fixed 70-unit row for the prompt, a star row that gives the editor all
			// remaining height, and an auto row sized to the button.
			content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(70, GridUnitType.Absolute) });
			content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

			var lbl_cancelEvent = new Label
			{
				Text = "Please type in a reason for you cancelling your " + dataManager.Options.EventLabelText + " booking."
			};

			Frame f_cancelEvent = new Frame
			{
				Content = lbl_cancelEvent,
				HasShadow = false,
				Padding = new Thickness(5, 20, 5, 5)
			};

			content.Children.Add(f_cancelEvent, 0, 0);

			e_reason = new EditorAutoHeight
			{
				FontSize = 16,
				BackgroundColor = DataManager.Options.iOSEditorBackground,
				Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence),
			};
			content.Children.Add(e_reason, 0, 1);

			var btn_SubmitCancelEvent = new BackgroundButton
			{
				BackgroundColor = DataManager.Options.MainButtonBackground,
				TextColor = DataManager.Options.MainButtonText,
				BorderRadius = DataManager.Options.MainButtonBorders,
				Text = "Submit Reason",
				FontFamily = DataManager.Options.TextFamily,
				FontSize = DataManager.Options.LargeTextSize,
			};
			btn_SubmitCancelEvent.Clicked += btn_SubmitCancelEvent_Clicked;
			content.Children.Add(btn_SubmitCancelEvent, 0, 2);

			Content = content;
		}

		void btn_SubmitCancelEvent_Clicked(object sender, EventArgs e)
		{
			// The event course id comes from the parent view passed to the constructor, and the
			// reply goes to NotAttendingEventCompleted.
			s_reason = e_reason.Text;

			//NotAttendingEvent
			DataManager.DataAccess.CallProcedure(DataManager.SessionId, "NotAttendingEvent", new List<Param> { new Param("MultiUserId", DataManager.MultiUser.MultiUserId), new Param("EventCourseId", ev.EventCourseId), new Param("Reason", s_reason) }, NotAttendingEventCompleted);
		}

		/// <summary>
		/// The reply is read first, so a failed call goes to the fault handling in place of the
		/// success alert. The alert and navigation run on the main thread.
		/// </summary>
		private void NotAttendingEventCompleted(IAsyncResult result)
		{
			try
			{
				// The returned value is not used; the call only surfaces a server fault as an
				// exception.
				DataManager.DataAccess.GetObject<StringResult>(result);
			}
			catch (Exception ex)
			{
				DataManager.GenericFaultHandling(ex);
				return;
			}

			Device.BeginInvokeOnMainThread(async () =>
			{
				await DisplayAlert("Notice", "You have successfully submitted a reason for cancelling your "+DataManager.Options.EventLabelText+" booking", "OK");
				// Awaiting the alert means the pop happens only after OK is tapped. It goes back
				// to the root page, past the parent event view.
				await Navigation.PopToRootAsync();
			});
		}
	}
}
