namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A section of an appraisal.
    /// </summary>
    public class AppraisalSections
    {
        /// <summary>Appraisal section id.</summary>
        public int AppraisalSectionId { get; set; }

        /// <summary>Section order.</summary>
        public int SectionOrder { get; set; }

        /// <summary>Title.</summary>
        public string Title { get; set; }
    }
}
