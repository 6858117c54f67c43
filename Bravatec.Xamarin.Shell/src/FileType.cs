/*
 * Categories of file the shell tells apart, from images to PDFs.
 */
using PCLStorage;

namespace Bravatec.Xamarin.Shell
{
    public enum FileType
    {
        Image,
        Video,
        Docs,
        Excel,
        Other,
        Pdf
    }
}
