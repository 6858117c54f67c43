/*
 * Holds the data for one task-sheet row (task, status, texts, points and three progress
 * percentages) and derives the colours and widths of a three-slot progress bar. Setting Mode is
 * the only step that fills the slots: it orders the percentages and colours for the chosen draw
 * mode, so percentages and points must be set before Mode. StatusColor is worked out on first read
 * and then cached.
 */
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
	public class TaskSheetListViewItem
	{
		TaskSheet.DrawMode drawMode;
		/// <summary>
		/// Later changes to the percentages or points do not reach the slot values until Mode is
		/// set again.
		/// </summary>
		public TaskSheet.DrawMode Mode { get { return drawMode; } set { drawMode = value; CalcValsAndColours(); } }
		public Bravatec.Xamarin.Forms.TaskSheetTask TaskData { get; set; }
		public Color TextColour { get; set; }
		public Color BackgroundColour { get; set; }
		public Color DividerColour { get; set; }
		string status;
		public string Status
		{
			// StatusColor compares this converted text, not the raw stored value.
			get { return Bravatec.Xamarin.Forms.StringExtentions.ConvertUnicode(status); }
			set
			{
				status = value;
			}
		}

		Color? statusColor;
		public Color StatusColor {
			get {
				if(statusColor.HasValue) return statusColor.Value;
				// Full points win over any status; otherwise null gives not-started, "Complete"
				// and "Part Complete" map to their colours, and any other text gives not-started.
				// For example, MaxPoints 0 with CurrentPoints 0 counts as complete.
				statusColor = MaxPoints == CurrentPoints ? Bravatec.Xamarin.Shell.TaskSheet.CompleteColor : Status == null ? Bravatec.Xamarin.Shell.TaskSheet.NotStartedColor : Status == "Complete" ? Bravatec.Xamarin.Shell.TaskSheet.CompleteColor : Status == "Part Complete" ? Bravatec.Xamarin.Shell.TaskSheet.InProgressColor : Bravatec.Xamarin.Shell.TaskSheet.NotStartedColor;
				return statusColor.Value;
			}
		}


		double completePercentage;
		public double CompletePercentage {
			get { return completePercentage; }
			// NaN, such as from a 0/0 ratio, and negative input are stored as 0, which
			// GetGridLength turns into a collapsed column.
			set { completePercentage = double.IsNaN(value) || value < 0 ? 0 : value; }
		}

		double inProgressPercentage;
		public double InProgressPercentage {
			get { return inProgressPercentage; }
			set { inProgressPercentage = double.IsNaN(value) || value < 0 ? 0 : value; }
		}

		double notStartedPercentage;
		public double NotStartedPercentage {
			get { return notStartedPercentage; }
			set { notStartedPercentage = double.IsNaN(value) || value < 0 ? 0 : value; }
		}

		string _rowTopText;
		public string RowTopText { get { return Bravatec.Xamarin.Forms.StringExtentions.ConvertUnicode(_rowTopText); } set { _rowTopText = value; } }
		string _rowBottomText;
		public string RowBottomText { get { return Bravatec.Xamarin.Forms.StringExtentions.ConvertUnicode(_rowBottomText); } set { _rowBottomText = value; } }
		public int MaxPoints { get; set; }
		public int CurrentPoints { get; set; }
		Page navigatePage;
		public Page NavigatePage { get { return navigatePage; } set { navigatePage = value; } }


		/// <summary>
		/// Slot values and colours are filled only by CalcValsAndColours; before Mode is set they
		/// keep their default values.
		/// </summary>
		double d_Val1;
		double d_Val2;
		double d_Val3;
		Color c_Col1;
		Color c_Col2;
		Color c_Col3;

		/// <summary>
		/// Default and Complete share one ordering; each mode puts its own percentage in slot 1.
		/// </summary>
		private void CalcValsAndColours()
		{
			switch (drawMode)
			{
				case TaskSheet.DrawMode.Default:
				case TaskSheet.DrawMode.Complete:
					d_Val1 = CompletePercentage;
					d_Val2 = InProgressPercentage;
					d_Val3 = NotStartedPercentage;
					c_Col1 = Bravatec.Xamarin.Shell.TaskSheet.CompleteColor;
					c_Col2 = Bravatec.Xamarin.Shell.TaskSheet.NotStartedColor;
					c_Col3 = Bravatec.Xamarin.Shell.TaskSheet.NotStartedColor;
					break;
				case TaskSheet.DrawMode.InProgress:
					d_Val1 = InProgressPercentage;
					d_Val2 = NotStartedPercentage;
					d_Val3 = CompletePercentage;
					c_Col1 = Bravatec.Xamarin.Shell.TaskSheet.NotStartedColor;
					c_Col2 = Bravatec.Xamarin.Shell.TaskSheet.NotStartedColor;
					c_Col3 = Bravatec.Xamarin.Shell.TaskSheet.CompleteColor;
					break;
				case TaskSheet.DrawMode.NotStarted:
					d_Val1 = NotStartedPercentage;
					d_Val2 = CompletePercentage;
					d_Val3 = InProgressPercentage;
					c_Col1 = Bravatec.Xamarin.Shell.TaskSheet.NotStartedColor;
					c_Col2 = Bravatec.Xamarin.Shell.TaskSheet.CompleteColor;
					c_Col3 = Bravatec.Xamarin.Shell.TaskSheet.NotStartedColor;
					break;
			}
			// This runs after the switch, so a fully scored row shows every slot in the complete
			// colour whatever the mode.
			if (MaxPoints == CurrentPoints)
			{
				c_Col1 = Bravatec.Xamarin.Shell.TaskSheet.CompleteColor;
				c_Col2 = Bravatec.Xamarin.Shell.TaskSheet.CompleteColor;
				c_Col3 = Bravatec.Xamarin.Shell.TaskSheet.CompleteColor;
			}

			
		}

		public GridLength Col1Width { get { return GetGridLength(d_Val1); } }
		public GridLength Col3Width { get { return GetGridLength(d_Val3); } }

		/// <summary>
		/// Zero gives a fixed width of 0 so the column disappears; any other value becomes a star
		/// weight shared out among the star columns.
		/// </summary>
		private GridLength GetGridLength(double value)
		{
			if (value != 0)
			{
				return new GridLength(value, GridUnitType.Star);
			}
			else
				return new GridLength(0, GridUnitType.Absolute);
		}
		public Color Col1Colour { get { return c_Col1; } }
		public Color Col2Colour { get { return c_Col2; } }
		public Color Col3Colour { get { return c_Col3; } }
	}
}
