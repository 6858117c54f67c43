#region Using Directives

using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;

#endregion

namespace Bravatec.Xamarin.Shell
{
	/// <summary>
	/// Training Calendar Item
	/// </summary>
	public class TrainingRecordListViewItem : MIRIVOTrainingRecord
	{
		/// <summary>
		/// Gets or sets the header text colour.
		/// </summary>
		/// <value>The header text colour.</value>
		public Color HeaderTextColour { get; set; }

		/// <summary>
		/// Gets or sets the title text colour.
		/// </summary>
		/// <value>The title text colour.</value>
		public Color TitleTextColour { get; set; }

		/// <summary>
		/// Gets or sets the description text colour.
		/// </summary>
		/// <value>The description text colour.</value>
		public Color DescriptionTextColour { get; set; }

		/// <summary>
		/// Gets or sets the icon URL.
		/// </summary>
		/// <value>The icon URL.</value>
		public string IconUrl { get; set; }

		/// <summary>
		/// Gets the header text.
		/// </summary>
		/// <value>The header text.</value>
		public string HeaderText
		{
			get
			{
				// Either date may be missing; each part of the range is added only when its value
				// is present.
				var start = HelperMethods.GetMirivoDateTime(this.StartDate);
				var end = HelperMethods.GetMirivoDateTime(this.EndDate);

				var str = "";

				if (start.HasValue)
					str += start.Value.ToString("dd MMMM yyyy");
				
				if (end.HasValue)
				{
					// A one-day record shows its date once, e.g. 03 May 2016 to 03 May 2016 gives
					// "03 May 2016" rather than a repeated range.
					if (!start.HasValue || start.Value.Date != end.Value.Date)
					{
						// The separator is only written when a start date precedes it, so an
						// end-only record shows just the end date.
						if (str != "")
							str += " - ";

						str += end.Value.ToString("dd MMMM yyyy");
					}
				}

				// Empty when neither date is set.
				return str;
			}

		}

		/// <summary>
		/// Gets or sets the right icon.
		/// </summary>
		/// <value>The right icon.</value>
		public View RightIcon { get; set; }

		/// <summary>
		/// Gets the title text.
		/// </summary>
		/// <value>The title text.</value>
		public string TitleText
		{
			get
			{
				return this.Description;
			}
		}

		/// <summary>
		/// Gets the description text.
		/// </summary>
		/// <value>The description text.</value>
		public string DescriptionText
		{
			get
			{
				// Matching is exact and case-sensitive; any unlisted supplier falls through to the
				// bare outcome.
				switch (this.Supplier)
				{
					case "*BRAVATEC e-Learning":
					case "*BRAVATEC e-Learning Custom":
						return "e-Learning" + ", " + this.Outcome;
					case "*BRAVATEC e-Learning Complaint":
						return "Complaint" + ", " + this.Outcome;
					case "*BRAVATEC e-Learning Incident":
						return "Incident" + ", " + this.Outcome;
					case "*BRAVATEC e-Learning Enforcement Liaison":
						return "Enforcement Liaison" + ", " + this.Outcome;
					case "*BRAVATEC e-Learning Enquiry":
						return "Enquiry" + ", " + this.Outcome;
					case "*BRAVATEC e-Learning News":
						// News, resource and role entries ignore the outcome and show fixed text.
						return "News Viewed";
					case "*BRAVATEC Appraisal":
						return "Appraisal" + ", " + this.Outcome;
					case "*BRAVATEC e-Learning Resource":
						return "Bookshelf Resource Viewed";
					case "*BRAVATEC Role":
						return "Role Assigned";
					case "*BRAVATEC Event":
						return "Event" + ", " + this.Outcome;
					default:
						return this.Outcome;
				}
			}
		}

		/// <summary>
		/// Gets or sets the colour of the background.
		/// </summary>
		/// <value>The colour of the background.</value>
		public Color BackgroundColour { get; set; }

		/// <summary>
		/// Gets or sets the divider colour.
		/// </summary>
		/// <value>The divider colour.</value>
		public Color DividerColour { get; set; }
	}
}
