// Stands in for PCLStorage (not served), handing on to System.IO. LocalStorage is the user's local application data
// folder; a name that is an absolute path stands for itself, as Path.Combine gives.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace PCLStorage
{
    public interface IFileSystem
    {
        IFolder LocalStorage { get; }
    }

    /// <summary>
    /// Only file lookup is kept; the library's folder can also create and list files and folders.
    /// </summary>
    public interface IFolder
    {
        Task<IFile> GetFileAsync(string name, CancellationToken cancellationToken = default);
    }

    public interface IFile
    {
        Task DeleteAsync(CancellationToken cancellationToken = default);
    }

    public static class FileSystem
    {
        public static IFileSystem Current { get; } = new LocalFileSystem();
    }

    class LocalFileSystem : IFileSystem
    {
        public IFolder LocalStorage { get; } =
            new LocalFolder(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create));
    }

    class LocalFolder : IFolder
    {
        readonly string _path;

        public LocalFolder(string path) { _path = path; }

        /// <summary>
        /// The cancellation token is ignored here, unlike the library, which checks it.
        /// </summary>
        public Task<IFile> GetFileAsync(string name, CancellationToken cancellationToken = default)
        {
            var path = Path.Combine(_path, name);
            if (!File.Exists(path))
                throw new FileNotFoundException("File does not exist: " + path, path);
            return Task.FromResult<IFile>(new LocalFile(path));
        }
    }

    class LocalFile : IFile
    {
        readonly string _path;

        public LocalFile(string path) { _path = path; }

        public Task DeleteAsync(CancellationToken cancellationToken = default)
        {
            if (!File.Exists(_path))
                throw new FileNotFoundException("File does not exist: " + _path, _path);
            File.Delete(_path);
            return Task.CompletedTask;
        }
    }
}
