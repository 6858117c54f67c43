/*
 * Wraps an Events_View record as a list row, turning its event data into display strings alongside
 * settable icon and colour values and a fixed spacing for binding.
 */
using System;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class EventDateListItem : Events_View
    {
        public string Location
        {
            get { return EventLocation.ToString(); }
        }

        public string Day
        {
            get
            {
                // Joins the shortened weekday name, day number, shortened full month name and
                // year, separated by spaces; EventDate must hold a value.
                return $"{HelperMethods.ShortenDayMonthText(EventDate.Value.DayOfWeek.ToString())} {EventDate.Value.Day} {HelperMethods.ShortenDayMonthText(EventDate.Value.ToString("MMMM"))} {EventDate.Value.Year}";
            }
        }
        public string StartDate
        {
            // Shows a 12-hour time with AM/PM designator after the town name.
            get { return Town + " - " + EventDate.Value.ToString("hh:mm tt"); }
        }

        public DateTime? Date { get { return EventDate; } }

        public ImageSource CurrentEventStatus { get; set; }

        public Color TextColour { get; set; }

        public Color BackgroundColour { get; set; }

        public Color DividerColour { get; set; }

        public GridLength Spacing
        {
            // Always zero, so rows get no spacing.
            get { return new GridLength(0); }
        }
    }
}
