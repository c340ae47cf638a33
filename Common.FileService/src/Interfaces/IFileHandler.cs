using Common.File.Service.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Common.File.Service.Interfaces
{
    /// <summary>Interface for any service which returns a handle to a file like object for reading</summary>
    public interface IFileHandler : IDisposable
    {
        /// <summary>The object to resolve to a file handle</summary>
        Uri UriToOpen { get; set; }

        /// <summary>Use this provider</summary>
        bool UseThisProvider(Uri uri);

        /// <summary>Open a file handle</summary>
        Task<Stream> OpenFileAsync();

        /// <summary>Get metadata about the object - None if the object does not exist</summary>
        Task<IEnumerable<EntryMetadata>> GetMetadataAsync(string searchPattern = null);

        /// <summary>Save a stream to the path</summary>
        Task SaveAsync(Stream toSave, bool overwrite = false);
    }
}
