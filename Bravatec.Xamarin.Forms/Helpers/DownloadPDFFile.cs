namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Downloads and opens a document with the platform's own viewer; got from the
    /// DependencyService on the platforms whose web view cannot show documents (the Windows
    /// family). A platform that needs it registers a subclass.
    /// </summary>
    public abstract class DownloadPDFFile
    {
        /// <summary>
        /// Downloads the document at the URL and opens it; the resource type tells what kind of
        /// document it is.
        /// </summary>
        public abstract void RunThis(string url, string resourceType);
    }
}
