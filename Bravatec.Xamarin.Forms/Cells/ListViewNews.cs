using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// News row with the icon, title and description, and the item's comment and like counts;
    /// tapping the like icon runs the item's LikeItem command, tapping the comments its
    /// ViewCommentsPage command.
    /// </summary>
    public class ListViewRowWithIconAndComments : ViewCell
    {
        /// <summary>Builds the row and binds it to the item.</summary>
        public ListViewRowWithIconAndComments()
        {
            StackLayout sl_Row = ListViewRowWithIcon.IconRow();
            sl_Row.Children.Add(ListViewNewsFullView.Counts());
            View = CellParts.Framed(sl_Row);
        }
    }

    /// <summary>
    /// News row showing the whole item: title, author and age, its media, its text and the
    /// comment and like counts. Tapping the text runs the item's ViewFullScreenNewsItem command.
    /// </summary>
    public class ListViewNewsFullView : ViewCell
    {
        #region Constructor

        /// <summary>Builds the row and binds it to the item.</summary>
        public ListViewNewsFullView()
        {
            StackLayout sl_Item = new StackLayout { Padding = new Thickness(8, 6), Spacing = 4 };
            sl_Item.Children.Add(ListViewRowWithIcon.IconRow());

            Label lbl_Owner = CellParts.BoundLabel("NewsOwner", 11);
            sl_Item.Children.Add(lbl_Owner);

            ContentView cv_Media = new ContentView();
            cv_Media.SetBinding(ContentView.ContentProperty, "MediaView");
            sl_Item.Children.Add(cv_Media);

            Label lbl_Text = CellParts.BoundLabel("NewsDescriptionStripped", 13);
            lbl_Text.LineBreakMode = LineBreakMode.WordWrap;
            TapGestureRecognizer tgr_Text = new TapGestureRecognizer();
            tgr_Text.SetBinding(TapGestureRecognizer.CommandProperty, "ViewFullScreenNewsItem");
            lbl_Text.GestureRecognizers.Add(tgr_Text);
            sl_Item.Children.Add(lbl_Text);

            StackLayout sl_Counts = Counts();
            sl_Counts.HorizontalOptions = LayoutOptions.End;
            sl_Item.Children.Add(sl_Counts);

            View = CellParts.Framed(sl_Item);
        }

        #endregion

        #region Parts

        /// <summary>
        /// The comment count (tap: ViewCommentsPage) and the like icon and count (tap: LikeItem;
        /// tapping the count: ViewLikesPage).
        /// </summary>
        internal static StackLayout Counts()
        {
            StackLayout sl_Counts = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 4, VerticalOptions = LayoutOptions.Center };

            Label lbl_Comments = new Label { FontSize = 11, VerticalOptions = LayoutOptions.Center };
            lbl_Comments.SetBinding(Label.TextProperty, "CommentsNum", stringFormat: "{0} comments");
            lbl_Comments.SetBinding(Label.TextColorProperty, "CommentsNumColor");
            TapGestureRecognizer tgr_Comments = new TapGestureRecognizer();
            tgr_Comments.SetBinding(TapGestureRecognizer.CommandProperty, "ViewCommentsPage");
            lbl_Comments.GestureRecognizers.Add(tgr_Comments);
            sl_Counts.Children.Add(lbl_Comments);

            Image img_Like = new Image { WidthRequest = 16, HeightRequest = 16, VerticalOptions = LayoutOptions.Center };
            img_Like.SetBinding(Image.SourceProperty, "LikedIconURL");
            TapGestureRecognizer tgr_Like = new TapGestureRecognizer();
            tgr_Like.SetBinding(TapGestureRecognizer.CommandProperty, "LikeItem");
            img_Like.GestureRecognizers.Add(tgr_Like);
            sl_Counts.Children.Add(img_Like);

            Label lbl_Likes = new Label { FontSize = 11, VerticalOptions = LayoutOptions.Center };
            lbl_Likes.SetBinding(Label.TextProperty, "LikesNum");
            lbl_Likes.SetBinding(Label.TextColorProperty, "CommentsNumColor");
            TapGestureRecognizer tgr_Likes = new TapGestureRecognizer();
            tgr_Likes.SetBinding(TapGestureRecognizer.CommandProperty, "ViewLikesPage");
            lbl_Likes.GestureRecognizers.Add(tgr_Likes);
            sl_Counts.Children.Add(lbl_Likes);

            return sl_Counts;
        }

        #endregion
    }
}
