/*
 * A list view shows one editable row per data item, with the item's title above an input control
 * whose kind is chosen from the item's Type. When a cell's binding context changes, the cell is
 * matched back to its item through ClassId. The control is created then, remembered per item in
 * DataViews and added beneath the title. Values reach each item's ReturnData when seeded and, for
 * text and number controls, when the control loses focus. GetDataFromViewByName reads them back by
 * title, and items with ControlCallbacks have every callback run on each change event of their
 * control.
 */
using Bravatec.Xamarin.Forms;
using System.Collections.Generic;
using Xamarin.Forms;
using System;
using System.Linq;

namespace Bravatec.Xamarin.Shell
{
    public class TaskSheetEditListView : ListView
    {
        /// <summary>
        /// The same list instance given to ItemsSource. CellBind and GetViewByName search it, so an
        /// item must be in it to get a control or to be found by title.
        /// </summary>
        readonly List<TaskSheetEditDataItem> DataItems;
        /// <summary>
        /// Maps each item to the control most recently created for it. GetDataFromViewByName uses
        /// it to unfocus that control before reading.
        /// </summary>
        Dictionary<TaskSheetEditDataItem, View> DataViews = new Dictionary<TaskSheetEditDataItem, View>();
        
        public TaskSheetEditListView(List<TaskSheetEditDataItem> items)
        {
            // A null list becomes an empty one so the searches over DataItems never run on null.
            if (items == null)
            {
                items = new List<TaskSheetEditDataItem>();
            }

            this.DataItems = items;
            this.ItemsSource = items;
            this.ItemTemplate = this.GetDataTemplate();
            this.SeparatorVisibility = SeparatorVisibility.None;
            // Clearing the selection on every tap stops a row from staying selected.
            this.ItemTapped += (sender, e) => { this.SelectedItem = null; };
            // Rows differ in height because the control in the second row varies by type.
            this.HasUnevenRows = true;
        }

        DataTemplate GetDataTemplate()
        {
            return new DataTemplate(() =>
            {
                var cellGrid = new Grid();
                // One full-width column and two auto-height rows: row 0 holds the title, and row 1
                // receives the control added by CellBind.
                cellGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                cellGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                cellGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                cellGrid.Padding = new Thickness(10, 5);                

                var titleLabel = new Label {
                    FontSize = 14,
                    TextColor = Color.FromHex("#333333")
                };
                titleLabel.SetBinding(Label.TextProperty, "Title");
                titleLabel.SetBinding(Label.TextColorProperty, "TitleTextColor");
                cellGrid.Children.Add(titleLabel, 0, 0);

                // ClassId is the key CellBind uses to find this row's item in DataItems.
                cellGrid.SetBinding(Element.ClassIdProperty, "ClassId");
                cellGrid.BindingContextChanged += (sender, e) =>
                {
                    // On Windows the bind is posted to the main thread and runs later instead of
                    // inside this event.
                    if (Device.OS == TargetPlatform.Windows)
                    {
                        Device.BeginInvokeOnMainThread(() => CellBind(cellGrid));
                        return;
                    }

                    this.CellBind(cellGrid);
                };

                return new ViewCell { View = cellGrid };
            });
        }

        void CellBind(Grid cellGrid)
        {
            // Matching is by ClassId. With duplicate ids the first item wins, and no match leaves
            // the row with only its title.
            var item = this.DataItems.FirstOrDefault(i => i.ClassId == cellGrid.ClassId);
            if (item == null)
            {
                return;
            }
            var dataType = item.Type;
            View cellData = new Grid();

            cellData = CreateCell(item, dataType);

            // Dictionary.Add throws on an existing key, so an earlier entry for a rebound item is
            // removed first and the newest control is stored.
            if (this.DataViews.Keys.Contains(item))
            {
                this.DataViews.Remove(item);
            }

            this.DataViews.Add(item, cellData);

            cellData.SetBinding(Element.ClassIdProperty, "ClassId");

            // Column 0, row 1, which places the control under the title.
            cellGrid.Children.Add(cellData, 0, 1);
        }

        View CreateCell(TaskSheetEditDataItem dataItem, TaskSheetEditDataItem.ControlType type)
        {
            // A type not covered by the switch yields this empty Grid.
            View cell = new Grid();

            switch (type)
            {
                case TaskSheetEditDataItem.ControlType.Text:
                    {
                        cell = new Entry {
                            BackgroundColor = dataItem.TypeControlBackgroundColor,
                            TextColor = dataItem.TypeControlTextColor,
                        };
                        // Only a string ControlData prefills the entry. ReturnData is then seeded
                        // with it and replaced by the entry's text whenever the entry loses focus.
                        if (dataItem.ControlData != null && dataItem.ControlData is string)
                        {
                            ((Entry)cell).Text = (string)dataItem.ControlData;
                            dataItem.ReturnData = (string)dataItem.ControlData;
                            var entryView = cell as Entry;
                            ((Entry)cell).Unfocused += (s, ea) =>
                            {
                                if (entryView == null)
                                {
                                    return;
                                }

                                dataItem.ReturnData = entryView.Text;
                            };
                        }
                        // TextChanged fires on every text change, so the callbacks run once per
                        // edit.
                        if (dataItem.ControlCallbacks != null)
                        {
                            ((Entry)cell).TextChanged += (s, ea) => this.HandleDataItemEvent(s, ea, dataItem);
                        }

                    } break;
                case TaskSheetEditDataItem.ControlType.Number:
                    {
                        cell = new IntegerOnlyEntry {
                            BackgroundColor = dataItem.TypeControlBackgroundColor,
                            TextColor = dataItem.TypeControlTextColor
                        };
                        // Any non-null ControlData is shown through ToString: 42 becomes the text
                        // "42", and ReturnData also becomes the string "42", not a number.
                        if (dataItem.ControlData != null)
                        {
                            ((IntegerOnlyEntry)cell).Text = dataItem.ControlData.ToString();
                            dataItem.ReturnData = dataItem.ControlData.ToString();
                        }
                        if (dataItem.ControlCallbacks != null)
                        {
                            ((IntegerOnlyEntry)cell).TextChanged += (s, ea) => this.HandleDataItemEvent(s, ea, dataItem);
                        }
                        // This unfocus handler is attached whether or not ControlData was set, so
                        // ReturnData always ends up as the entry's text once it loses focus.
                        var intOnlyEntryView = cell as IntegerOnlyEntry;
                        ((IntegerOnlyEntry)cell).Unfocused += (s, ea) =>
                        {
                            if (intOnlyEntryView == null)
                            {
                                return;
                            }

                            dataItem.ReturnData = intOnlyEntryView.Text;
                        };
                    } break;
                case TaskSheetEditDataItem.ControlType.Date:
                    {
                        cell = new DatePickerExtended {
                            BackgroundColor = dataItem.TypeControlBackgroundColor
                        };
                        // ReturnData keeps the DateTime itself here, not a string.
                        if (dataItem.ControlData != null && dataItem.ControlData is DateTime)
                        {
                            ((DatePickerExtended)cell).Date = (DateTime)dataItem.ControlData;
                            dataItem.ReturnData = (DateTime)dataItem.ControlData;
                        }
                        if (dataItem.ControlCallbacks != null)
                        {
                            ((DatePickerExtended)cell).DateSelected += (s, ea) => this.HandleDataItemEvent(s, ea, dataItem);
                        }
                    } break;
                case TaskSheetEditDataItem.ControlType.Picker:
                    {
                        cell = new PickerExtended() {
                            BackgroundColor = dataItem.TypeControlBackgroundColor
                        };
                        // Only an IList<string> fills the picker's choices, in list order.
                        if (dataItem.ControlData != null && dataItem.ControlData is IList<string>)
                        {
                            foreach (string item in (IList<string>)dataItem.ControlData)
                            {
                                ((PickerExtended)cell).Items.Add(item);
                            }
                        }
                        if (dataItem.ControlCallbacks != null)
                        {
                            ((PickerExtended)cell).SelectedIndexChanged += (s, ea) => this.HandleDataItemEvent(s, ea, dataItem);
                        }
                    } break;
            }

            return cell;
        }

        public TaskSheetEditDataItem GetViewByName(string name)
        {
            // Returns the data item, not a view. A trailing colon is added to the name if missing,
            // so "Due date" and "Due date:" both match a title of "Due date:". A null name throws.
            return this.DataItems.FirstOrDefault(item => item.Title == (name.EndsWith(":") ? name : name + ":"));
        }

        public object GetDataFromViewByName(string name)
        {
            var dataItem = this.GetViewByName(name);
            if (dataItem == null)
            {
                return null;
            }

            // An item whose cell has never been bound has no stored view, so only ReturnData is read.
            View view;
            if (this.DataViews.TryGetValue(dataItem, out view))
            {
                // Unfocusing the stored control lets an entry's Unfocused handler copy its current
                // text into ReturnData before it is read below.
                view.Unfocus();
            }

            return dataItem.ReturnData;
        }

        void HandleDataItemEvent(object sender, EventArgs e, TaskSheetEditDataItem dataItem)
        {
            // Callbacks run in list order and receive the control's own sender and event args.
            foreach (var item in dataItem.ControlCallbacks)
            {
                item(sender, e);
            }
        }
    }
}
