/*
 * Holds the state for one level of a task sheet: its list items, the parent item they belong to, a
 * task, and the image, text and target edit page for a bottom button. It only stores values. Every
 * property is read-write, and unset reference properties stay null.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class TaskSheetData
    {
        private ImageSource bottomButtonImage;
        public ImageSource BottomButtonImage
        {
            get { return bottomButtonImage; }
            set { bottomButtonImage = value; }
        }

        /// <summary>
        /// The bottom button text starts as "Add category" unless a caller overwrites it.
        /// </summary>
        private string bottomButtonText = "Add category";
        public string BottomButtonText
        {
            get { return bottomButtonText; }
            set { bottomButtonText = value; }
        }

        private TaskSheetEditPage bottomButtonNavigatePage;
        public TaskSheetEditPage BottomButtonNavigatePage
        {
            get { return bottomButtonNavigatePage; }
            set { bottomButtonNavigatePage = value; }
        }

        private TaskLevel level;
        public TaskLevel Level
        {
            get { return level; }
            set { level = value; }
        }

        private List<TaskSheetListViewItem> items;
        public List<TaskSheetListViewItem> Items
        {
            get { return items; }
            set { items = value; }
        }

        private TaskSheetListViewItem parentData;
        public TaskSheetListViewItem ParentData
        {
            get { return parentData; }
            set { parentData = value; }
        }

        /// <summary>
        /// Unlike the other properties, this is an auto-property with no explicit backing field; it
        /// stays null until assigned.
        /// </summary>
        public TaskSheetTask Task { get; set; }
    }
}
