namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A task of a task sheet.
    /// </summary>
    public class TaskSheetTask
    {
        /// <summary>Id.</summary>
        public int? Id { get; set; }
    }
}
