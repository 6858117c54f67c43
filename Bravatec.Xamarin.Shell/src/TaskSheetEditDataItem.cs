using Bravatec.Xamarin.Forms;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class TaskSheetEditDataItem
    {
        string title = string.Empty;

        /// <summary>
        /// Each item starts with its own random ClassId, so items are grouped only when a caller
        /// gives them the same value.
        /// </summary>
        string classId = System.Guid.NewGuid().ToString();
        /// <summary>
        /// The text that will be output next to the control
        /// </summary>
        public string Title { get { return !string.IsNullOrWhiteSpace(title) ? title.ConvertUnicode() + ":" : ""; } set { title = value; } }
        /// <summary>
        /// If set to a non empty or null string, all the items with the same ClassId will be displayed in a grid and seperated by seperators
        /// </summary>
        public string ClassId { get { return classId; } set { classId = value; } }
        /// <summary>
        /// The colour of the Title
        /// </summary>
        public Color TitleTextColor { get; set; }
        /// <summary>
        /// The control displayed next to the title
        /// </summary>
        public ControlType Type { get; set; }
        /// <summary>
        /// The colour of the text within the Control Type
        /// </summary>
        public Color TypeControlTextColor { get; set; }
        /// <summary>
        /// The colour of the Control Type background
        /// </summary>
        public Color TypeControlBackgroundColor { get; set; }
        /// <summary>
        /// Where the current value of the Control Type is stored
        /// </summary>
        public object ReturnData { get { return returnData; } set { returnData = value; } }
        object returnData = null;
        /// <summary>
        /// This is a list of events that will be executed when the Control Type value changes. Note you do not have to add special code to update the ReturnData field
        /// as this is done automatically for you within the ControlCallbacks. (Point of Note: all the list items are called)
        /// </summary>
        public List<EventHandler> ControlCallbacks { get { if (controlCallbacks == null) { controlCallbacks = new List<EventHandler> { new EventHandler((sender, e) => { switch (Type) { case ControlType.Text: ReturnData = ((Entry)sender).Text; break; case ControlType.Number: ReturnData = ((Entry)sender).Text; break; case ControlType.Date: ReturnData = ((DatePickerExtended)sender).Date; break; case ControlType.Picker: PickerExtended Picker = ((PickerExtended)sender); if (Picker.SelectedIndex != -1) ReturnData = Picker.Items[Picker.SelectedIndex]; break; } }) }; } return controlCallbacks; } set { if (controlCallbacks == null && value == null) return; ControlCallbacks.AddRange(value); } }
        List<EventHandler> controlCallbacks = null;
        /// <summary>
        /// Contains data neccesary for the control type. If ControlType = Picker, this should be a List<string>, if ControlType = Text, this should be a Keyboard here
        /// </summary>
        public object ControlData { get; set; }
        /// <summary>
        /// When a taksheet entry control is made, the task model is always stored here unless the control is on the main task list for convienence, if not needed
        /// </summary>
        public TaskSheetTask Task { get; set; }

        public enum ControlType
        {
            Text,
            Number,
            Date,
            Picker
        }
    }
}
