/*
 * Shows an image picked from a URL, the camera or the gallery, sends it to an emotion service and
 * a computer vision service, and lists the returned values in two switchable lists. The URL path
 * and the byte-array path both go through DisplayImageData to a GetCognitiveData overload. That
 * method awaits the emotion call and then the vision call, and each call fills its own ListView.
 * ShowData switches between three ListViews stacked in one grid cell, using the ServiceType value
 * attached to each. The field currentColor is shared by every list row and is reset before each
 * list is filled.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Bravatec.Xamarin.Forms;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
	public class Emotions : ContentPage
	{
		readonly NoAutoCorrectEntry searchBox;
		Image imagePreview;
		Grid dataGrid;
		ListView emoteList, computerVisionList;

		/// <summary>
		/// State for NextRowColor. GetCognitiveData resets it to Black before each service call, so
		/// row striping starts from a known value.
		/// </summary>
		Color currentColor;
		DataManager DataManager;

		/// <summary>
		/// Each read flips the shared color and returns the new value. The even color turns into
		/// the odd color, and any other value, including the Black reset, turns into the even
		/// color. Reading it changes state, so each read stripes one row.
		/// </summary>
		Color NextRowColor
		{
			get
			{
				currentColor = currentColor == Defaults.ROW_EVEN_COLOR ? Defaults.ROW_ODD_COLOR : Defaults.ROW_EVEN_COLOR;
				return currentColor;
			}
		}

		Random random = new Random();

		public Emotions(DataManager dataManager)
		{
			DataManager = dataManager;

			Title = "Emotions";

			BackgroundColor = Defaults.BACKGROUND_COLOR;
			// Four rows: a 40-unit menu bar, an image area sized from the device height, a 40-unit
			// tab bar, and the rest for the data lists. For example, a height of 1040 gives an
			// image row of 1040 / 2.6 = 400.
			Grid mainGrid = new Grid
			{
				Margin = new Thickness(0, 10, 0, 0),
				RowSpacing = 0,
				ColumnDefinitions = {
					new ColumnDefinition  { Width = new GridLength(1, GridUnitType.Star) }
				},
				RowDefinitions =  {
					new RowDefinition { Height = new GridLength (40, GridUnitType.Absolute) },
					new RowDefinition { Height = new GridLength (DependencyService.Get<IDevice>().GetHeight() / 2.6, GridUnitType.Absolute) },
					new RowDefinition { Height = new GridLength (40, GridUnitType.Absolute) },
					new RowDefinition { Height = new GridLength (1, GridUnitType.Star) }
				}
			};

			Grid topMenuGrid = new Grid
			{
				Margin = new Thickness(10, 0),
				ColumnDefinitions =
				{
					new ColumnDefinition  { Width = new GridLength(0.75, GridUnitType.Star) },
					new ColumnDefinition  { Width = new GridLength(0.25, GridUnitType.Star) }
				},
				RowDefinitions =
				{
					new RowDefinition { Height = new GridLength (1, GridUnitType.Star) }
				}
			};

			searchBox = new NoAutoCorrectEntry
			{
				PlaceholderColor = Defaults.PLACEHOLDER_TEXT_COLOR,
				Placeholder = "Please enter an image url",
				BackgroundColor = Defaults.ENTRY_BACKGROUND_COLOR
			};

			Button searchButton = new Button
			{
				Text = "Select",
				TextColor = Defaults.DARK_TEXT_COLOR,
				BackgroundColor = Color.Transparent,
				BorderColor = Color.FromHex("#eaeaea")
			};
			searchButton.Clicked += OnSearchButtonClick;


			topMenuGrid.Children.Add(searchBox, 0, 0);
			topMenuGrid.Children.Add(searchButton, 1, 0);
			mainGrid.Children.Add(topMenuGrid, 0, 0);

			Grid imageGrid = new Grid
			{
				Margin = new Thickness(10, 10),
				ColumnDefinitions = {
					new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) }
				},
				RowDefinitions = {
					new RowDefinition { Height = new GridLength (1, GridUnitType.Star) }
				}
			};

			var imageUrl = GetRandomPlaceholderImage();
			imagePreview = new Image
			{
				Source = imageUrl
			};
			imageGrid.Children.Add(imagePreview);
			mainGrid.Children.Add(imageGrid, 0, 1);

			Grid tabGrid = new Grid
			{
				ColumnDefinitions = {
					new ColumnDefinition  { Width = new GridLength (0.5, GridUnitType.Star) },
					new ColumnDefinition  { Width = new GridLength (0.5, GridUnitType.Star) }
				},
				RowDefinitions = {
					new RowDefinition { Height = new GridLength (1, GridUnitType.Star) }
				},
				BackgroundColor = Defaults.TAB_SELECTION_BACKGROUND
			};

			// Both tab buttons share TabSelectEvent, which picks the list to show from the
			// ServiceType value read off the sender.
			TabButton emoteDataButton = new TabButton
			{
				Text = "Computer Vision",
				TabType = ServiceType.ComputerVision
			};
			emoteDataButton.Clicked += TabSelectEvent;

			TabButton cognitiveButton = new TabButton
			{
				Text = "Emotion",
				TabType = ServiceType.Emotion
			};
			cognitiveButton.Clicked += TabSelectEvent;

			tabGrid.Children.Add(cognitiveButton, 0, 0);
			tabGrid.Children.Add(emoteDataButton, 1, 0);
			mainGrid.Children.Add(tabGrid, 0, 2);

			dataGrid = new Grid
			{
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
				},
				RowDefinitions =
				{
					new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
				}
			};

			// All three lists sit in the same dataGrid cell and are told apart only by the
			// attached ServiceType value. ShowData depends on every child having that value set.
			emoteList = new ListView
			{
				IsVisible = false,
				SeparatorVisibility = SeparatorVisibility.None,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			emoteList.SetValue(ServiceTypeData.ServiceTypeProperty, ServiceType.Emotion);

			computerVisionList = new ListView
			{
				IsVisible = false,
				SeparatorVisibility = SeparatorVisibility.None,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			computerVisionList.SetValue(ServiceTypeData.ServiceTypeProperty, ServiceType.ComputerVision);


			// Tagged None, so ShowData(ServiceType.None) brings this refreshing list forward as
			// the loading indicator while the services run.
			var loadingList = new ListView
			{
				IsVisible = true,
				SeparatorVisibility = SeparatorVisibility.None,
				VerticalOptions = LayoutOptions.FillAndExpand,
				IsRefreshing = true
			};
			loadingList.SetValue(ServiceTypeData.ServiceTypeProperty, ServiceType.None);

			dataGrid.Children.Add(emoteList, 0, 0);
			dataGrid.Children.Add(computerVisionList, 0, 0);
			dataGrid.Children.Add(loadingList, 0, 0);

			mainGrid.Children.Add(dataGrid, 0, 3);

			Content = mainGrid;

			// Starts the first analysis on a random placeholder image as soon as the page is
			// built.
			DisplayImageData(new Uri(imageUrl));
		}

		async void OnSearchButtonClick(object sender, EventArgs eventArgs)
		{
			string value;

			// The chosen button's text picks the branch. Any other result, such as "Close",
			// matches no case and does nothing.
			value = await DisplayActionSheet("Image input method", "Close", null, "URL", "Take photo", "Gallery");
			try
			{
				switch (value)
				{
					case "URL":
						{
							// An empty box falls back to a new random placeholder rather than
							// showing an error.
							if (string.IsNullOrWhiteSpace(searchBox.Text))
							{
								var uri = new Uri(GetRandomPlaceholderImage());
								imagePreview.Source = uri;
								DisplayImageData(uri);
							}
							else
							{
								// The untrimmed text is checked, and only the trimmed text is
								// turned into the Uri.
								if (Uri.IsWellFormedUriString(searchBox.Text, UriKind.Absolute) == false)
								{
									Defaults.DisplayError(this, "Please ensure you've entered a valid web link!");
								}
								else
								{
									DisplayImageData(new Uri(searchBox.Text.Trim()));
								}
							}
						}
						break;

					case "Take photo":
						{
							// Initialize runs before the availability flags are read so that they
							// reflect the device.
							await CrossMedia.Current.Initialize();
							if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
							{
								await DisplayAlert("Error", "Cannot access device camera", "Close");
							}
							else
							{
								// CHECK PERMISSIONS
								var cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
								// When permission is missing, a rationale may be shown first. The
								// method then requests permission and stops if it is still not
								// granted, so TakePhotoAsync only runs with camera access.
								if (cameraStatus != PermissionStatus.Granted)
								{
									if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Camera))
									{
										await DisplayAlert("Notice", "This app requires access to your camera. Please allow this permission in your settings.", "OK");
									}

									var newStatus = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera);
									if (newStatus[Permission.Camera] != PermissionStatus.Granted)
									{
										await DisplayAlert("Notice", "This app requires access to your camera. Please allow this permission in your settings.", "OK");
										return;
									}
								}

								// A GUID file name keeps each saved photo from overwriting an
								// earlier one in the "emote" directory.
								var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
								{
									Directory = "emote",
									Name = $"{Guid.NewGuid()}.jpg",
									SaveToAlbum = true,
									DefaultCamera = CameraDevice.Front
								});

								// The file is null when no photo comes back, for example when the
								// user cancels, and then nothing is analysed.
								if (file != null)
								{
									// The stream is copied into a byte array so the same bytes can
									// serve both the preview and the upload.
									using (var stream = new System.IO.MemoryStream())
									{
										file.GetStream().CopyTo(stream);
										DisplayImageData(stream.ToArray());
									}
								}
							}
						}
						break;

					case "Gallery":
						{
							await CrossMedia.Current.Initialize();
							if (!CrossMedia.Current.IsPickPhotoSupported)
							{
								await DisplayAlert("Error", "Cannot select images using this device!", "Close");
							}
							else
							{
								var file = await CrossMedia.Current.PickPhotoAsync();
								if (file != null)
								{
									using (var stream = new System.IO.MemoryStream())
									{
										file.GetStream().CopyTo(stream);
										DisplayImageData(stream.ToArray());
									}
								}
							}
						}
						break;
				}
			}
			catch
			{ }
		}

		void DisplayImageData(byte[] imageData)
		{
			if (imageData == null)
			{
				DisplayAlert("Please select an image", "", "OK");
			}
			else
			{
				try
				{
					// The factory makes a fresh MemoryStream on each call, so the image source can
					// read the bytes again without a consumed stream.
					imagePreview.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(imageData));
					GetCognitiveData(imageData);
				}
				catch
				{
					DisplayAlert("Error", "There was an error trying to read this image!", "Close");
				}
			}
		}

		public void DisplayImageData(Uri imageUri)
		{
			var source = ImageSource.FromUri(imageUri);
			if (source == null)
			{
				Defaults.DisplayError(this, "Please ensure the link that you use is a valid image!");
			}
			else
			{
				// If the current preview's string form matches the URI, the method returns without
				// loading the preview again or calling the services.
				if (imagePreview.Source != null && imagePreview.Source.ToString() == imageUri.ToString() == true)
				{
					// This image is already selected
					return;
				}
				imagePreview.Source = imageUri;

				GetCognitiveData(imageUri);
			}
		}

		/// <summary>
		/// This is async void, so callers go on at once. Loading shows until both awaited calls
		/// finish. A failed call reports its own error and returns false, which is ignored, and the
		/// Emotion list is shown afterwards either way.
		/// </summary>
		async void GetCognitiveData(Uri imageUri)
		{
			ShowData(ServiceType.None);
			currentColor = Color.Black;
			await GetEmotionData(imageUri);
			currentColor = Color.Black;
			await GetComputerVision(imageUri);
			ShowData(ServiceType.Emotion);
		}

		async void GetCognitiveData(byte[] imageData)
		{
			ShowData(ServiceType.None);
			// currentColor is reset before each call, so each list's striping starts from the same
			// state.
			currentColor = Color.Black;
			await GetEmotionData(imageData);
			currentColor = Color.Black;
			await GetComputerVision(imageData);
			ShowData(ServiceType.Emotion);
		}

		public async Task<bool> GetEmotionData(Uri imageUri)
		{
			var emoteData = await EmoteService.GetEmoteData(Defaults.EMOTE_SUB_KEY, imageUri);
			return DisplayEmotionData(emoteData);
		}

		public async Task<bool> GetEmotionData(byte[] imageData)
		{
			var emoteData = await EmoteService.GetEmoteData(Defaults.EMOTE_SUB_KEY, imageData);
			return DisplayEmotionData(emoteData);
		}

		bool DisplayEmotionData(EmoteData emoteData)
		{
			// A missing response or missing scores shows an error. No activity is recorded, and
			// the list keeps its previous items.
			if (emoteData == null || emoteData.scores == null)
			{
				Defaults.DisplayError(this, "Could not read image emotion data!");
				return false;
			}

			// Always eight rows in a fixed order, one per score, each converted to text.
			var list = new System.Collections.Generic.List<ListDataItem>();
			list.Add(new ListDataItem { Key = "Anger", Value = emoteData.scores.anger.ToString() });
			list.Add(new ListDataItem { Key = "Contempt", Value = emoteData.scores.contempt.ToString() });
			list.Add(new ListDataItem { Key = "Disgust", Value = emoteData.scores.disgust.ToString() });
			list.Add(new ListDataItem { Key = "Fear", Value = emoteData.scores.fear.ToString() });
			list.Add(new ListDataItem { Key = "Happiness", Value = emoteData.scores.happiness.ToString() });
			list.Add(new ListDataItem { Key = "Neutral", Value = emoteData.scores.neutral.ToString() });
			list.Add(new ListDataItem { Key = "Sadness", Value = emoteData.scores.sadness.ToString() });
			list.Add(new ListDataItem { Key = "Suprise", Value = emoteData.scores.surprise.ToString() });

			DataManager.RecordActivity(60, emoteData.RAW_JSON);

			emoteList.ItemsSource = list;
			// The template is set after ItemsSource. Both lists get their own template, but each
			// row calls NextRowColor.
			emoteList.ItemTemplate = GetDataTemplate();

			return true;
		}

		public async Task<bool> GetComputerVision(Uri imageUri)
		{
			var computerVisionData = await ComputerVisionService.GetComputerVisionData(Defaults.COMPUTER_VISION_SUB_KEY, imageUri);
			return DisplayCompterVisionData(computerVisionData);
		}

		public async Task<bool> GetComputerVision(byte[] imageData)
		{
			var computerVisionData = await ComputerVisionService.GetComputerVisionData(Defaults.COMPUTER_VISION_SUB_KEY, imageData);
			return DisplayCompterVisionData(computerVisionData);
		}


		/// <summary>
		/// Only a null response counts as a failure. Each missing section is skipped, so an empty
		/// list still returns true and is recorded.
		/// </summary>
		bool DisplayCompterVisionData(ComputerVisionData computerVisionData)
		{
			if (computerVisionData == null)
			{
				Defaults.DisplayError(this, "Could not read computer vision data!");
				return false;
			}

			var list = new System.Collections.Generic.List<ListDataItem>();
			if (computerVisionData.faces != null)
			{
				// Each face adds two rows, Age and Gender. Two faces, three categories, five tags,
				// metadata and color give 4 + 3 + 5 + 3 + 4 = 19 rows.
				foreach (var face in computerVisionData.faces)
				{
					list.Add(new ListDataItem { Key = "Age", Value = face.age.ToString() });
					list.Add(new ListDataItem { Key = "Gender", Value = face.gender });
				}
			}

			if (computerVisionData.categories != null)
			{
				foreach (var cat in computerVisionData.categories)
				{
					// Category keys get a "[CAT] " prefix and tag keys get a "[TAG] " prefix, so
					// both can share one list with the face, metadata and color rows.
					list.Add(new ListDataItem { Key = $"[CAT] {cat.name.Capitalize().ReplaceUnderscores()}", Value = cat.score.ToString() });
				}
			}

			if (computerVisionData.tags != null)
			{
				foreach (var tag in computerVisionData.tags)
				{
					list.Add(new ListDataItem { Key = $"[TAG] {tag.name}", Value = tag.confidence.ToString() });
				}
			}

			if (computerVisionData.metadata != null)
			{
				list.Add(new ListDataItem { Key = "Width", Value = computerVisionData.metadata.width.ToString() });
				list.Add(new ListDataItem { Key = "Height", Value = computerVisionData.metadata.height.ToString() });
				list.Add(new ListDataItem { Key = "Image Format", Value = computerVisionData.metadata.format });

			}

			if (computerVisionData.color != null)
			{
				list.Add(new ListDataItem { Key = "Foreground colour", Value = computerVisionData.color.dominantColorForeground });
				list.Add(new ListDataItem { Key = "Background colour", Value = computerVisionData.color.dominantColorBackground });
				list.Add(new ListDataItem { Key = "Accent colour", Value = computerVisionData.color.accentColor });
				list.Add(new ListDataItem { Key = "Black & White?", Value = computerVisionData.color.isBWImg.ToString() });
			}

			DataManager.RecordActivity(60, computerVisionData.RAW_JSON);
			computerVisionList.ItemsSource = list;
			computerVisionList.ItemTemplate = GetDataTemplate();

			return true;
		}

		public void ShowData(ServiceType serviceType)
		{
			// Returns quietly if the grid has not been built or has no children, so calls made
			// before the constructor fills dataGrid do nothing.
			if (dataGrid == null ||
				dataGrid.Children == null ||
				dataGrid.Children.Count == 0)
			{
				return;
			}

			// Every list is hidden first, so at most one is visible afterwards.
			foreach (var child in dataGrid.Children)
			{
				child.IsVisible = false;
			}

			// Picks the first child whose attached ServiceType equals the request. None selects
			// the loading list.
			var selected = dataGrid.Children.FirstOrDefault(v => (ServiceType)v.GetValue(ServiceTypeData.ServiceTypeProperty) == serviceType);

			// If no child matches, all lists stay hidden.
			if (selected == null)
			{
				return;
			}

			selected.IsVisible = true;
		}

		public string GetRandomPlaceholderImage()
		{
			// Next(0, 2) returns 0 or 1 to choose the folder, and Next(0, 99) returns 0 to 98 for
			// the file number. The portraits' address is the setting BRAVATEC_PORTRAITS_URL, the
			// portrait site when unset.
			return (Environment.GetEnvironmentVariable("BRAVATEC_PORTRAITS_URL") ?? "https://randomuser.me/api/portraits/") + (random.Next(0, 2) == 1 ? "women" : "men") + "/" + random.Next(0, 99) + ".jpg";
		}

		public void TabSelectEvent(object sender, EventArgs e)
		{
			// Senders that are not TabButton instances are ignored.
			if (!(sender is TabButton))
			{
				return;
			}

			var btn = (TabButton)sender;
			// The list to show comes from the button's attached ServiceTypeData value.
			ShowData((ServiceType)btn.GetValue(ServiceTypeData.ServiceTypeProperty));
		}

		public DataTemplate GetDataTemplate()
		{
			// The factory runs once per created cell. Each run reads NextRowColor, which moves the
			// shared striping state forward.
			return new DataTemplate(() =>
			{
				var viewCell = new ViewCell();
				// Key takes 55% of the width and value takes 45%, in a row 44 units high.
				var grid = new Grid
				{
					ColumnDefinitions =
					{
						new ColumnDefinition  { Width = new GridLength(0.55, GridUnitType.Star) },
						new ColumnDefinition  { Width = new GridLength(0.45, GridUnitType.Star) }
					},
					RowDefinitions =
					{
						new RowDefinition { Height = new GridLength(44, GridUnitType.Absolute) }
					},
					BackgroundColor = NextRowColor,
					VerticalOptions = LayoutOptions.Center
				};

				var keyLabel = new Label
				{
					TextColor = Defaults.DARK_TEXT_COLOR,
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalOptions = LayoutOptions.Center,
				};
				keyLabel.SetBinding(Label.TextProperty, "Key");

				var valueLabel = new Label
				{
					TextColor = Defaults.DARK_TEXT_COLOR,
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalOptions = LayoutOptions.Center
				};
				// Binds to ValueFormatted on the item rather than to the raw Value string the
				// display methods set.
				valueLabel.SetBinding(Label.TextProperty, "ValueFormatted");

				grid.Children.Add(keyLabel, 0, 0);
				grid.Children.Add(valueLabel, 1, 0);

				viewCell.View = grid;
				return viewCell;
			});
		}
	}
}
