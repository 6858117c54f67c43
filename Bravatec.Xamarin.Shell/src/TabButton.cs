/*
 * A borderless button using the default tab text and background colours that centres and expands
 * horizontally and carries a ServiceType in a bindable property.
 */
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
	public class TabButton : Button
	{
		public TabButton ()
		{
			this.TextColor = Defaults.TAB_TEXT_COLOR;
		    this.HorizontalOptions = LayoutOptions.CenterAndExpand;
            this.BorderWidth = 0;
            this.BackgroundColor = Defaults.TAB_BACKGROUND_COLOR;
		}

		public ServiceType TabType {
			get { return (ServiceType)this.GetValue (ServiceTypeData.ServiceTypeProperty); }
			set { this.SetValue (ServiceTypeData.ServiceTypeProperty, value); }
		}
	}
}
