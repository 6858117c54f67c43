/*
 * Builds a one-column form from a list of EntryItem values, placing each item's caption label
 * above the item's own input view. EntryItem is a plain holder of the caption text, the input view
 * and a required flag. DataGrid reads all three once in its constructor, so later changes to an
 * item's Name or Required do not change a label already built.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.NetworkInformation;

using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;

using Plugin.Media;
using Plugin.Media.Abstractions;

using SlideOverKit;

using Xamarin.Forms;
using Xamarin.Forms.Maps;

using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;

using FFImageLoading.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PCLStorage;
using ImageCircle.Forms.Plugin.Abstractions;

namespace Bravatec.Xamarin.Shell
{
    public class DataGrid : Grid
    {
        DataManager DataManager;

        public DataGrid(DataManager dataManager, List<EntryItem> entryItems)
        {
            this.DataManager = dataManager;
            this.BackgroundColor = Color.Transparent;

            this.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = GridLength.Star}
            };

            // A null list hides the grid and adds no rows, while an empty list leaves the grid
            // visible with no rows.
            if (entryItems == null)
            {
                this.IsVisible = false;
                return;
            }

            foreach (EntryItem entryItem in entryItems)
            {
                // The caption adds a colon unless the trimmed name already ends in one, then " *"
                // when the item is required: a required "Email" gives "Email: *", and "Email:"
                // stays "Email:". Name must not be null, because Trim is called on it.
                Label fieldLabel = new Label()
                {
                    TextColor = this.DataManager.Options.DarkText,
                    Text = entryItem.Name + (entryItem.Name.Trim().EndsWith(":") ? "" : ":") + (entryItem.Required ? " *" : "")
                };

                // Each item adds two auto-height rows, so after the third item Count is 6 and that
                // item's label and input go in rows 4 and 5.
                this.RowDefinitions.AddRange(new RowDefinitionCollection
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                });

                this.Children.Add(fieldLabel, 0, this.RowDefinitions.Count - 2);
                this.Children.Add(entryItem.Input, 0, this.RowDefinitions.Count - 1);
            }
        }
    }

    public class EntryItem
    {
        string _name = "";
        public string Name
        {
            get
            {
                return this._name;
            }
            set
            {
                _name = value;
            }
        }

        View _input;
        public View Input
        {
            get
            {
                return this._input;
            }
            set
            {
                this._input = value;
            }
        }

        bool _required = false;
        public bool Required
        {
            get
            {
                return this._required;
            }
            set
            {
                this._required = value;
            }
        }
    }
}
