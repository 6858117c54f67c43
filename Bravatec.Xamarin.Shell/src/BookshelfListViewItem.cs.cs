/*
 * Adds list-row display data to a Resources item: a settable icon and colours, plus a title and
 * description derived from inherited members.
 */
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;


namespace Bravatec.Xamarin.Shell
{
	public class BookshelfListViewItem : Bravatec.Xamarin.Forms.Resources
	{
		public string IconUrl { get; set; }

		public string TitleText { get { return Description; } }
		/// <summary>
		/// Recomputed on every read, so it follows any later change to ResourceType.
		/// </summary>
		public string DescriptionText { get { return Bookshelf.GetResourceTypeDescription(ResourceType); } }

		public global::Xamarin.Forms.Color TextColour { get; set; }
		public global::Xamarin.Forms.Color BackgroundColour { get; set; }
		public global::Xamarin.Forms.Color DividerColour { get; set; }
	}
}
