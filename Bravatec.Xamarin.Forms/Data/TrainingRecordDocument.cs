namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A document held against a training record entry.
    /// </summary>
    public class TrainingRecordDocument
    {
        /// <summary>Training record id.</summary>
        public int TrainingRecordId { get; set; }

        /// <summary>Document type.</summary>
        public string DocumentType { get; set; }
    }
}
