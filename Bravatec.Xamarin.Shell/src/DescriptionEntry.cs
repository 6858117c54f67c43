/*
 * Builds a two-row block with a description label above and a caller-supplied Entry below. Setting
 * Description normalises the text and pushes it to the label on the main thread, adding an
 * asterisk prefix when Required is set.
 */
using System;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class DescriptionEntry : ContentView
    {
        string _description = "";
        public string Description
        {
            get
            {
                // Trims the text and adds a colon when one is missing: "  Name " gives "Name:",
                // while "Name: " is returned as stored, untrimmed. Null or blank text gives an
                // empty string.
                if (!string.IsNullOrWhiteSpace(_description))
                {
                    if (!_description.Trim().EndsWith(":"))
                        return _description.Trim() + ":";
                    else
                        return _description;
                }
                else
                    return "";
            }
            set
            {
                _description = value;
                UpdateDescriptionInView();
            }
        }


        Grid _container;
        Entry _entry;
        public Entry Entry
        {
            get { return _entry; }
            set
            {

                // The previous entry is detached before the new one goes into column 0, row 1, so
                // a replacement does not stack on top of the old one.
                if (_container != null && _entry != null && _container.Children.Contains(_entry))
                    _container.Children.Remove(_entry);

                _entry = value;
                _container.Children.Add(_entry, 0, 1);
            }
        }

        bool _required = false;

        public bool Required
        {
            get { return _required; }
            set { _required = value; }
        }

        Label _descriptionLabel;

        DataManager _dataManager;

        public DescriptionEntry(DataManager dataManager)
        {
            _dataManager = dataManager;

            _container = new Grid
            {
                ColumnSpacing = 0

            };
            _container.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            });

            // Both rows size to their content: row 0 holds the label and row 1 the entry.
            _container.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            });
            _container.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            });

            _descriptionLabel = new Label
            {
                TextColor = _dataManager.Options.DarkText
            };

            _container.Children.Add(_descriptionLabel, 0, 0);

            Content = _container;

        }

        private void UpdateDescriptionInView()
        {
            // Required is read only here, when Description is set, so it must be set before
            // Description for the asterisk to appear.
            Device.BeginInvokeOnMainThread(() =>
            {
                _descriptionLabel.Text = string.IsNullOrWhiteSpace(this.Description) ?
                    "" : Required ?
                    "* " + this.Description : this.Description;
            });
        }
    }
}
