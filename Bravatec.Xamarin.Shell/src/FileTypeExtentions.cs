using System.IO;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Tells a file's <see cref="FileType"/> from its name or URL.
    /// </summary>
    public static class FileTypeExtentions
    {
        /// <summary>
        /// The kind of file by its extension (any query after "?" is ignored); Other when the
        /// extension is unknown or missing.
        /// </summary>
        public static FileType GetFileType(this string path)
        {
            string s_Extension = Path.GetExtension(path.Split('?')[0]).TrimStart('.').ToLowerInvariant();
            switch (s_Extension)
            {
                case "bmp":
                case "gif":
                case "jpg":
                case "jpeg":
                case "png":
                    return FileType.Image;
                case "mov":
                case "mp4":
                case "wmv":
                    return FileType.Video;
                case "doc":
                case "docx":
                    return FileType.Docs;
                case "xls":
                case "xlsx":
                    return FileType.Excel;
                case "pdf":
                    return FileType.Pdf;
                default:
                    return FileType.Other;
            }
        }
    }
}
