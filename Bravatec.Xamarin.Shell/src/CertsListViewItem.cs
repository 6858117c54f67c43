/*
 * Plain mutable record with no logic of its own: integer ids, a date, two strings and three
 * Xamarin.Forms colours, each freely settable by whatever code builds it.
 */
using System;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell {
	public class CertsListViewItem {
		public int SingleId { get; set; }
		public int MultiUserId { get; set; }
		public int ProductId { get; set; }
		public int CustomCourseId { get; set; }
		public int FakedPass { get; set; }
		/// <summary>
		/// Left unset, this holds DateTime.MinValue, and each unset int property holds zero.
		/// </summary>
		public DateTime PassDate { get; set; }
		public Color TextColour { get; set; }
		public string StartText { get; set; }
		public string EndText { get; set; }
		public Color BackgroundColour { get; set; }
		public Color DividerColour { get; set; }
		public int CertId { get; set; }
		public int EventCourseId { get; set; }
	}
}
