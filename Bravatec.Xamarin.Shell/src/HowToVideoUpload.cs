/*
 * Lets a user pick a video, give it a title and upload it to the server in sequential chunks
 * through DataAccess callbacks. The select button stores the picked bytes and extension in fields.
 * The upload button calls StartHowToUserUpload, whose callback keeps the returned id and starts
 * UploadNextChunk. Each chunk's callback sends the next chunk only after the server answers
 * "Success", and once the byte list is empty EndHowToUserUpload finishes the sequence. Every
 * failure branch pops the page and shows an alert on the main thread.
 */
using System;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
	public class HowToVideoUpload : Bravatec.Xamarin.Forms.Menu.MenuContainerPage
	{
		DataAccess da_DataAccess;

		Entry e_Desc;
		Button btn_Select;
		Button btn_Upload;
		Label lbl_Status;
		/// <summary>
		/// Bytes still to send; UploadNextChunk removes each chunk from the front, so the list
		/// shrinks to empty as the upload proceeds.
		/// </summary>
		List<byte> l_BytesToUpload = new List<byte>();
		/// <summary>
		/// Set once when Upload is pressed and then kept fixed, so progress is measured against the
		/// original size.
		/// </summary>
		int i_TotalBytesToUpload;
		/// <summary>
		/// Positive id returned by StartHowToUserUpload; it names every chunk's file and is sent to
		/// EndHowToUserUpload.
		/// </summary>
		int i_UploadId;
		string s_UploadFileExtension = "";
		/// <summary>
		/// Each full chunk of 46080 bytes becomes a 61440-character Base64 string (46080 / 3 × 4).
		/// </summary>
		int i_UploadChunkSize = 46080;

		DataManager dataManager;

		public HowToVideoUpload(DataManager dm) : base(false)
		{
			BackgroundColor = Color.FromHex("3ADE34");
			Title = "Upload Video";

			dataManager = dm;

			var mainGrid = new Grid();

			var mainStack = new StackLayout
			{
				Padding = 15,
				Spacing = 15


			};
			mainStack.Children.Add(new Label
			{
				Text = "Upload your own 'How To' video...",
				TextColor = Color.White,
				FontSize = 16,
				FontAttributes = FontAttributes.Bold
			});
			e_Desc = new Entry()
			{
				Placeholder = "Title"
			};

			mainStack.Children.Add(e_Desc);

			btn_Select = new Button()
			{
				Text = "Select Video",
				BackgroundColor = 
					Color.FromHex("E12283"),
				TextColor = Color.White,
				FontSize = 20,
				FontAttributes = FontAttributes.Bold,
				BorderRadius = 0
			};

			btn_Select.Clicked += (sender, e) => 
			{
				MediaPicker mp = DependencyService.Get<ISettingsManager>().InitMediaPicker_video();

				// A new picker is created and subscribed on every click; only a non-null
				// VideoBytes replaces the stored bytes and reveals the Upload button.
				mp.ItemSelected +=  (s, ea) =>
				{
					if(mp.VideoBytes != null)
					{
						s_UploadFileExtension = mp.FileExtension;
						l_BytesToUpload = mp.VideoBytes.ToList();
						lbl_Status.IsVisible = true;
						btn_Upload.IsVisible = true;
					}
					else
					{
						DisplayAlert("Please select a video","","OK");
					}
				};
			};
			mainStack.Children.Add(btn_Select);
			lbl_Status = new Label()
			{
				Text = "Video Selected",
				IsVisible = false,
				TextColor = Color.White,
				FontSize = 15,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};
			mainStack.Children.Add(lbl_Status);
			btn_Upload = new Button()
			{
				Text = "Upload",
				IsVisible = false,
				BackgroundColor = 
					Color.FromHex("E12283"),
				TextColor = Color.White,
				FontSize = 20,
				FontAttributes = FontAttributes.Bold,
				BorderRadius = 0
			};
			btn_Upload.Clicked += (sender, e) =>
			{
				// A whitespace-only title is rejected before any server call; the title that is
				// sent is trimmed.
				if(!string.IsNullOrWhiteSpace(e_Desc.Text))
				{
					DependencyService.Get<ISettingsManager>().SetSleepMode(true);

					if(da_DataAccess == null)
					{
						da_DataAccess = new DataAccess();
					}
					// Hiding both buttons and locking the title keeps a second upload from
					// starting while the chunk chain runs.
					btn_Select.IsVisible = false;
					btn_Upload.IsVisible = false;
					e_Desc.IsEnabled = false;

					i_TotalBytesToUpload = l_BytesToUpload.Count;

					da_DataAccess.GetData("StartHowToUserUpload", new List<Param>() { 
						new Param("Session",dataManager.SessionId), 
						new Param("Title",e_Desc.Text.Trim())  
					}, StartHowToUserUploadCompleted);
				}
				else
				{
					DisplayAlert("Please enter a title", "", "OK");
				}
			};
			mainStack.Children.Add(btn_Upload);

			var mainScrollView = new ScrollView {
				Content = mainStack
			};

			mainGrid.Children.Add(mainScrollView);

			Content = mainGrid;
		}
		void StartHowToUserUploadCompleted(IAsyncResult result)
		{
			try
			{
				var idResult = da_DataAccess.GetObject<IntResult>(result);

				// A zero or negative id counts as a failed start, so no chunk is sent.
				if(idResult.Value > 0)
				{
					i_UploadId = idResult.Value;
					UploadNextChunk();
				}
				else
				{
					// Like the catch below, this branch marshals to the main thread
					// before navigating.
					Device.BeginInvokeOnMainThread(() => {
						Navigation.PopAsync();
						DisplayAlert("Error","Error starting upload","OK");
					});
				}
			}
			catch (Exception ex)
			{
				Device.BeginInvokeOnMainThread(() => {
					Navigation.PopAsync();
					DisplayAlert("Error", ex.Message, "OK");
				}); 
			}
		}
		void UploadNextChunk()
		{
			if(l_BytesToUpload.Count > 0)
			{
				// Take returns fewer bytes for the last piece and RemoveRange uses that actual
				// length, so 100000 bytes go out as 46080, 46080 and 7840.
				var bChunk = l_BytesToUpload.Take(i_UploadChunkSize).ToArray();

				l_BytesToUpload.RemoveRange(0,bChunk.Length);

				da_DataAccess.GetData("UploadFilePart", new List<Param>() { 
					new Param("Session",dataManager.SessionId), 
					new Param("FileName",i_UploadId.ToString() + s_UploadFileExtension), 
					new Param("BytesBase64String",Convert.ToBase64String(bChunk))  
				}, 
					UploadFilePartCompleted);
			}
			else
			{
				da_DataAccess.GetData("EndHowToUserUpload", new List<Param>() { 
					new Param("Session",dataManager.SessionId), 
					new Param("Id",i_UploadId)  
				}, 
					EndHowToUserUploadCompleted);
			}

			// Progress is computed after the chunk is removed, so it counts bytes already sent or
			// in flight: with 100000 bytes the first call shows round(46080 / 100000 × 100) = 46%.
			// With zero total bytes the division gives NaN, Convert.ToInt32 throws, and the empty
			// catch leaves the label unchanged.
			Device.BeginInvokeOnMainThread(() => {
				try
				{
					int percentage = Convert.ToInt32(Math.Round(Convert.ToDouble(i_TotalBytesToUpload - l_BytesToUpload.Count)/Convert.ToDouble(i_TotalBytesToUpload) * 100 ,0));
					lbl_Status.Text = "Uploading... " + percentage.ToString() + "%";
				}
				catch
				{
				}
			}); 
		}
		void UploadFilePartCompleted(IAsyncResult result)
		{
			try
			{
				var sr = da_DataAccess.GetObject<StringResult>(result);

				if(!string.IsNullOrWhiteSpace(sr.Value))
				{
					// Only the exact string "Success" continues the chain; any other non-empty
					// value is shown as the failure message.
					if(sr.Value == "Success")
					{
						UploadNextChunk();
					}
					else
					{
						Device.BeginInvokeOnMainThread(() => {
							Navigation.PopAsync();
							DisplayAlert("Upload Failed",sr.Value,"OK");
						}); 

					}
				}
				else
				{
					Device.BeginInvokeOnMainThread(() => {
						Navigation.PopAsync();
						DisplayAlert("Upload Failed","Unknown Error","OK");
					}); 
				}
			}
			catch (Exception)
			{
				Device.BeginInvokeOnMainThread(() => {
					Navigation.PopAsync();
					DisplayAlert("Upload Failed","","OK");
				}); 
			}

		}
		void EndHowToUserUploadCompleted(IAsyncResult result)
		{
			try
			{
				var bResult = da_DataAccess.GetObject<BoolResult>(result);

				// A false result closes the page and reports the failure.
				if(bResult.Value)
				{
					Device.BeginInvokeOnMainThread(() => {
						try
						{
							// A failed PopAsync is swallowed here so the sleep-mode reset and the
							// completion alert below still run.
							Navigation.PopAsync();
						}
						catch (Exception)
						{
						}
						DependencyService.Get<ISettingsManager>().SetSleepMode(false);
						DisplayAlert("Upload Complete","Your video has been submitted for approval","OK");
					}); 
				}
				else
				{
					Device.BeginInvokeOnMainThread(() => {
						Navigation.PopAsync();
						DisplayAlert("Upload Failed","Unknown Error","OK");
					});
				}


			}
			catch (Exception ex)
			{
				Device.BeginInvokeOnMainThread(() => {
					Navigation.PopAsync();
					DisplayAlert("Error",ex.Message,"OK");
				}); 

			}

		}

	}
}
