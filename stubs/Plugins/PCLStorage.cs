// Stand-in for the PCLStorage package (namespace PCLStorage), which no package registry here serves.
// Folders are the real folders of this machine's file system.
using System.IO;
using System.Threading.Tasks;

namespace PCLStorage
{
    /// <summary>
    /// What a name in a folder is.
    /// </summary>
    public enum ExistenceCheckResult
    {
        /// <summary>Nothing has the name.</summary>
        NotFound,
        /// <summary>A file has the name.</summary>
        FileExists,
        /// <summary>A folder has the name.</summary>
        FolderExists
    }

    /// <summary>
    /// A folder on the file system.
    /// </summary>
    public interface IFolder
    {
        /// <summary>Full path of the folder.</summary>
        string Path { get; }

        /// <summary>Whether a file or folder of the given name is in this folder.</summary>
        Task<ExistenceCheckResult> CheckExistsAsync(string name);
    }

    /// <summary>
    /// Opens folders of the file system.
    /// </summary>
    public interface IFileSystem
    {
        /// <summary>The folder at the given path; null when there is none.</summary>
        Task<IFolder> GetFolderFromPathAsync(string path);
    }

    /// <summary>
    /// Gives the file system.
    /// </summary>
    public static class FileSystem
    {
        /// <summary>
        /// The file system of this machine.
        /// </summary>
        public static IFileSystem Current { get; } = new FileSystemImplementation();
    }

    /// <summary>
    /// This machine's file system.
    /// </summary>
    internal sealed class FileSystemImplementation : IFileSystem
    {
        public Task<IFolder> GetFolderFromPathAsync(string path)
        {
            return Task.FromResult<IFolder>(Directory.Exists(path) ? new FileSystemFolder(path) : null);
        }
    }

    /// <summary>
    /// A folder of this machine's file system.
    /// </summary>
    internal sealed class FileSystemFolder : IFolder
    {
        #region Ctor
        public FileSystemFolder(string path)
        {
            Path = path;
        }
        #endregion

        #region IFolder
        public string Path { get; }

        public Task<ExistenceCheckResult> CheckExistsAsync(string name)
        {
            string s_Path = System.IO.Path.Combine(Path, name);
            if (File.Exists(s_Path))
            {
                return Task.FromResult(ExistenceCheckResult.FileExists);
            }
            return Task.FromResult(Directory.Exists(s_Path) ? ExistenceCheckResult.FolderExists : ExistenceCheckResult.NotFound);
        }
        #endregion
    }
}
