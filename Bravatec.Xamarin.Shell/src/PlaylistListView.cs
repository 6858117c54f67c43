/*
 * Shows a list of playlists as tappable rows and lets the user drill down through them to their
 * videos. The list is built after construction: playlists with a display order come first, then
 * the rest by title, and each row gets the next alternating background colour. Tapping a row opens
 * another instance of this page for its child playlists when it has any. Otherwise it asks the
 * server for the playlist's items and opens the item page with them.
 */
using System;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Linq;
using ModernHttpClient;

using Bravatec.Xamarin.Forms.Menu;
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class PlaylistListViewItem : Playlist
    {
        public string IconUrl { get; set; }
        public string TitleText { get { return Title; } }

        public Color BackgroundColour { get; set; }
        public Color DividerColour { get; set; }
        public Color TextColour { get; set; }
    }

    public class VideosPlaylist : MenuContainerPage
    {
        DataManager DataManager;
        Playlist playlist;

        ListView lv_Playlists;
        DataAccess DataAccess;

        List<Playlist> Playlists;

        Color c_AlternatingRowColour;
        /// <summary>
        /// Each read flips the stored colour between the two option colours and returns the new
        /// one, so reading it changes state. The first read gives background 1 unless the unset
        /// default colour already equals background 1.
        /// </summary>
        Color AlternatingRowColour
        {
            get
            {
                if (c_AlternatingRowColour == this.DataManager.Options.AlternatingRowBackground1)
                {
                    c_AlternatingRowColour = this.DataManager.Options.AlternatingRowBackground2;
                }
                else
                {
                    c_AlternatingRowColour = this.DataManager.Options.AlternatingRowBackground1;
                }
                return c_AlternatingRowColour;
            }
        }

        /// <summary>
        /// Rows are not filled here: DrawPlaylists is queued on the main thread, so it runs after
        /// the constructor has returned.
        /// </summary>
        public VideosPlaylist(DataManager dataManager, Playlist playlist, List<Playlist> playlists) : base(false)
        {
            DataManager = dataManager;
            this.playlist = playlist;
            Playlists = playlists;
            DataAccess = new DataAccess();

            Title = playlist.Title;

            if (DataManager.Options.BackgroundImage != null)
            {
                BackgroundImage = DataManager.Options.BackgroundImage;
            }

            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);

            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            lv_Playlists = new ListView
            {
                IsVisible = true,
                RowHeight = 40,
                BackgroundColor = DataManager.Options.PageBackground,
                SeparatorVisibility = SeparatorVisibility.None,
            };

            // Android rows are 55 high instead of the default 40.
            if (Device.OS == TargetPlatform.Android) {
                lv_Playlists.RowHeight = 55;
            }

            lv_Playlists.ItemTemplate = new DataTemplate(typeof(ListViewRowWithIconNoDesc));
            lv_Playlists.ItemTapped += PlaylistItemClicked;

            Content = lv_Playlists;

            Device.BeginInvokeOnMainThread(DrawPlaylists);

        }

        /// <summary>
        /// Example: playlists with DisplayOrder 2, none ("B"), 1 and none ("A") come out as 1, 2,
        /// "A", "B".
        /// </summary>
        void DrawPlaylists()
        {
            List<Playlist> OrderedPlaylists = new List<Playlist>();
            // Add items with DisplayOrder first in DO order
            foreach (var item in Playlists.Where(c => c.DisplayOrder.HasValue).OrderBy(a => a.DisplayOrder.Value))
            {
                OrderedPlaylists.Add(item);
            }

            // Add in the alphabetical playlists
            foreach (var item in Playlists.Where(c => !c.DisplayOrder.HasValue).OrderBy(b => b.Title))
            {
                OrderedPlaylists.Add(item);
            }

            List<PlaylistListViewItem> PlaylistListItems = new List<PlaylistListViewItem>();

            foreach (Playlist pl in OrderedPlaylists)
            {
                // Only the title, id and colours are copied, so a tapped row carries just these
                // Playlist fields into LoadPlaylist.
                PlaylistListViewItem pli = new PlaylistListViewItem()
                {
                    BackgroundColour = AlternatingRowColour,
                    Title = pl.Title,
                    Id = pl.Id,
                    TextColour = DataManager.Options.DarkText,
                };

                // The divider colour is set only for this branding name; every other brand leaves
                // it at its default.
                if (DataManager.Options.BrandingName == "Loungers")
                {
                    pli.DividerColour = DataManager.Options.DarkGrey;
                }

                // The icon is the thumbnail of the first video resource whose ResourceId matches;
                // with no match IconUrl stays null.
                Resources Thumbnail = DataManager.l_VideoItems.FirstOrDefault(f => f.ResourceId == pl.ThumbnailResourceId);
                if (Thumbnail != null)
                {
                    pli.IconUrl = Thumbnail.ThumbnailUrl;
                }
                PlaylistListItems.Add(pli);
            }

            lv_Playlists.ItemsSource = PlaylistListItems;

        }

        void PlaylistItemClicked(object sender, ItemTappedEventArgs e)
        {
            // Rows are PlaylistListViewItem, a Playlist subclass, so this cast succeeds for the
            // rows built above.
            Playlist sel_Playlist = e.Item as Playlist;
            ((ListView)sender).SelectedItem = null;
            LoadPlaylist(sel_Playlist);
        }

        /// <summary>
        /// Returns false for a null playlist or a null or empty list; otherwise true when any entry
        /// names this playlist as its parent.
        /// </summary>
        bool HasPlaylistGotChildren(Playlist playlist, List<Playlist> playlists)
        {
            if (playlist == null || playlists == null || playlists.Count == 0)
            {
                return false;
            }
            return playlists.Any(p => p.Parent_Id == playlist.Id);
        }

        void LoadPlaylist(Playlist Playlist)
        {
            // Check for children play lists first, if we have children then we have drill down.
            if (HasPlaylistGotChildren(Playlist, DataManager.l_Playlists.Where(p => p.Parent_Id == Playlist.Id).ToList()))
            {
                // The new page receives only the children, so each level shows one step further
                // down the tree.
                this.Navigation.PushAsync(new VideosPlaylist(DataManager, Playlist, DataManager.l_Playlists.Where(p => p.Parent_Id == Playlist.Id).ToList()));
                return;
            }


            // A leaf playlist is logged as an activity, then its items are fetched by calling the
            // GetPlaylistItems procedure with its id.
            DataManager.RecordActivity((int)DataManager.ActivityTypes.ButtonNavigation, "Videos - Playlist Selected - PlaylistId:" + Playlist.Id);
            DataAccess.CallProcedure(DataManager.SessionId, "GetPlaylistItems", new List<Param>
            {
                new Param("PlaylistId", Playlist.Id)
            }, (result) =>
            {
                try
                {
                    List<GetPlaylistItemsResult> PlaylistItems = this.DataAccess.GetList<GetPlaylistItemsResult>(result, true, null);
                    // Navigation is sent to the main thread because the callback is not assumed to
                    // run on it.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.Navigation.PushAsync(new VideosPlaylistItems(DataManager, Playlist.Title, PlaylistItems));
                    });
                }
                catch (Exception e)
                {
                    // The try covers parsing and scheduling; the queued navigation runs later,
                    // outside it.
                    DataManager.GenericFaultHandling(e);
                }
            });
        }
    }

}
