/*
 * Shows a full-page message: an image loaded from a URL, a title, a body text and an OK button,
 * with colours and fonts taken from the options of the passed DataManager. The constructor builds
 * a five-row grid, wraps it in an outer grid and sets that as the page content. Tapping OK pops
 * the page from its navigation stack.
 */
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
	public class CustomisedPopUp : Bravatec.Xamarin.Forms.Menu.MenuContainerPage
	{
		DataManager DataManager;

		public CustomisedPopUp(DataManager dataManager ,string s_Title,string s_Text, string Url):base(false)
		{
			DataManager = dataManager;


			this.Title = s_Title;
			this.BackgroundColor = DataManager.Options.PageBackground;

			// Without a configured image, the page keeps whatever background image it already had.
			if (DataManager.Options.BackgroundImage != null) {
				this.BackgroundImage = DataManager.Options.BackgroundImage;
			}

			var StackgPrincipale = new Grid {
				BackgroundColor = DataManager.Options.PageBackground
			};
					
			var stackContenu = new Grid {
				Padding = new Thickness (5, 10, 5, 10)
			};
					
			// Star rows share the height left after the Auto rows at 5:1. With 600 units left, the
			// image row gets 500 and the empty spacer row 3 gets 100, which pushes the button to
			// the bottom.
			stackContenu.RowDefinitions.Add(new RowDefinition(){ Height=new GridLength(5,GridUnitType.Star)});
			stackContenu.RowDefinitions.Add(new RowDefinition(){ Height=new GridLength(1,GridUnitType.Auto)});
			stackContenu.RowDefinitions.Add(new RowDefinition(){ Height=new GridLength(1,GridUnitType.Auto)});
			stackContenu.RowDefinitions.Add(new RowDefinition(){ Height=new GridLength(1,GridUnitType.Star)});
			stackContenu.RowDefinitions.Add(new RowDefinition(){ Height=new GridLength(1,GridUnitType.Auto)});

			// The URL string is converted implicitly to an image source.
			stackContenu.Children.Add(new Image(){ Source=Url, Aspect=Aspect.AspectFit, HorizontalOptions=LayoutOptions.Center, VerticalOptions=LayoutOptions.Center }, 0,0);

			// The title appears twice: as the page title and in this label.
			stackContenu.Children.Add(new Label(){ Text = s_Title, TextColor = dataManager.Options.DarkText ,
				FontSize = 18, HorizontalOptions = LayoutOptions.Start, 
				VerticalOptions = LayoutOptions.Center, Margin=new Thickness(10,10) },0,1); 

			stackContenu.Children.Add (new Label(){Text=s_Text, TextColor=dataManager.Options.DarkText,
				FontSize=16, HorizontalOptions=LayoutOptions.Start, 
				VerticalOptions=LayoutOptions.Center, Margin=new Thickness(10,0)},0,2);


			var btn = new Bravatec.Xamarin.Forms.BackgroundButton () {
				FontFamily = DataManager.Options.TextFamily,
				FontSize = DataManager.Options.LargeTextSize,
				FontAttributes = FontAttributes.Bold,
				Text = "OK",
				BackgroundColor = DataManager.Options.MainButtonBackground,
				TextColor=DataManager.Options.MainButtonText,
				BorderRadius = DataManager.Options.MainButtonBorders,
				HeightRequest = 40,
				WidthRequest = 100
			};

			// Row 3 stays empty on purpose as the spacer.
			stackContenu.Children.Add (btn, 0, 4);
					
			btn.Clicked+= (sender,e) => {
				Navigation.PopAsync();
			};

			StackgPrincipale.Children.Add (stackContenu);

			Content = StackgPrincipale;
		}
	}
}
