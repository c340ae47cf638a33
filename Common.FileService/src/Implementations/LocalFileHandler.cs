/*
 * Reads, writes and describes entries on the local file system at the path in UriToOpen, so that
 * property must be set before any other call. GetMetadataAsync returns one entry for an existing
 * file, and for an existing directory one root entry holding a nested Children tree. It returns an
 * empty list when the path is neither. Each file entry is passed to the optional document
 * directory once its basic fields are filled. OpenFileAsync keeps the stream it opens in a field
 * so that Dispose can close it.
 */
using Common.Error;
using Common.Error.Exceptions;
using Common.File.Service.Interfaces;
using Common.File.Service.Model;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace Common.File.Service.Implementations
{
    public class LocalFileHandler : IFileHandler
    {
        /// <summary>Stream (if open) which we're accessing</summary>
        private Stream _stream;
        /// <summary>Optional document directory object</summary>
        private IDocumentDirectory _documentDirectory = null;

        /// <summary>Constructor</summary>
        [DebuggerStepThrough]
        internal LocalFileHandler(IDocumentDirectory documentDirectory)
        {
            // May be null; every use below checks for null first.
            _documentDirectory = documentDirectory;
        }

        /// <summary>Attempt to resolve the provided URI</summary>
        public Uri UriToOpen { get; set; }

        /// <summary>Return the metadata for the object</summary>
        public async Task<IEnumerable<EntryMetadata>> GetMetadataAsync(string searchPattern)
        {
            var ret = new List<EntryMetadata>();

            // The file check runs first. A path that is neither a file nor a directory skips both
            // branches, so a missing path gives an empty list rather than an exception.
            if (System.IO.File.Exists(UriToOpen.LocalPath))
            {
                ret.Add(await CreateMetadataFromFileAsync(UriToOpen.LocalPath));
            }
            else if (Directory.Exists(UriToOpen.LocalPath))
            {
                // The whole directory subtree comes back as a single entry whose Children hold
                // everything beneath it.
                ret.Add(await CreateMetadataFromDirAsync(new DirectoryInfo(UriToOpen.LocalPath),searchPattern));
            }

            return ret;
        }

        /// <summary>Create a metadata object from the Local File path</summary>
        private async Task<EntryMetadata> CreateMetadataFromFileAsync(string localPath)
        {
            var fi = new FileInfo(localPath);
            // Name holds only the file name, while FullyQualified holds the absolute path as a
            // file URI.
            var ret = new EntryMetadata
            {
                UTCCreateDate = fi.CreationTimeUtc,
                UTCModifiedDate = fi.LastWriteTimeUtc,
                FullyQualified = new Uri(localPath),
                Name = fi.Name
            };

            // The document directory receives the already populated entry, and only when one was
            // supplied to the constructor.
            if (_documentDirectory != null)
            {
                await _documentDirectory.SetDocumentDirectoryEntryOnMetadataAsync(ret);
            }

            return ret;
        }

        /// <summary>Create a metadata object from the Dir Path</summary>
        private async Task<EntryMetadata> CreateMetadataFromDirAsync(DirectoryInfo directory, string searchPattern)
        {
            var childMetadatas = new List<EntryMetadata>();

            List<DirectoryInfo> directories = null;

            // A null or empty pattern falls back to "*", so every subdirectory is visited.
            if(string.IsNullOrEmpty(searchPattern))
            {
                directories = new List<DirectoryInfo>(directory.EnumerateDirectories("*", SearchOption.TopDirectoryOnly));
            }
            else
            {
                directories = new List<DirectoryInfo>(directory.EnumerateDirectories(searchPattern, SearchOption.TopDirectoryOnly));
            }

            // The recursion is depth-first and reapplies the same pattern at each level. With
            // "a*", a subdirectory "apps" is walked, but "bin" and everything under it are
            // skipped.
            foreach(var dir in directories)
            {
                childMetadatas.Add(await CreateMetadataFromDirAsync(dir,searchPattern));
            }

            // The files are appended after the subdirectory entries, so Children lists directories
            // first and files second.
            childMetadatas.AddRange(await CreateFileMetadatasFromDirAsync(directory,searchPattern)); //files

            // Unlike file entries, Name here is the full path, and this entry is not passed to the
            // document directory.
            return new EntryMetadata
            {
                Name = directory.FullName,
                FullyQualified = new Uri(directory.FullName),
                UTCCreateDate = directory.CreationTimeUtc,
                UTCModifiedDate = directory.LastWriteTimeUtc,
                Children = childMetadatas
            };
        }

        /// <summary>Create entry metadata from directory</summary>
        private async Task<IEnumerable<EntryMetadata>> CreateFileMetadatasFromDirAsync(DirectoryInfo directory,string searchPattern)
        {
            // Only the files directly in this directory are listed. Deeper files are reached
            // through the recursion in CreateMetadataFromDirAsync.
            var files = directory.GetFiles();
            var ret = new List<EntryMetadata>();

            foreach (var entry in files)
            {
                EntryMetadata entryMetadata = new EntryMetadata
                {
                    Name = entry.Name,
                    FullyQualified = new Uri(entry.FullName),
                    UTCCreateDate = entry.CreationTimeUtc,
                    UTCModifiedDate = entry.LastWriteTimeUtc
                };

                if (_documentDirectory != null)
                {
                    await _documentDirectory.SetDocumentDirectoryEntryOnMetadataAsync(entryMetadata);
                }

                ret.Add(entryMetadata);
            }

            return ret;
        }

        /// <summary>Dispose of the resources</summary>
        public void Dispose()
        {
            // Only a stream opened by OpenFileAsync is held here. If none was opened, there is
            // nothing to close.
            if(_stream != null)
            {
                _stream.Close();
            }
        }

        /// <summary>Open a file for reading</summary>
        public Task<Stream> OpenFileAsync()
        {
            // The directory check comes first so that a directory path gets its own message
            // instead of "does not exist".
            if (Directory.Exists(UriToOpen.LocalPath))
            {
                throw new OperationException($"The entry {UriToOpen.LocalPath} is a directory and could not be opened.");
            }

            if (!System.IO.File.Exists(UriToOpen.LocalPath))
            {
                throw new OperationException($"The file {UriToOpen.LocalPath} does not exist and could not be opened.");
            }

            // The caller reads from this same stream instance, which Dispose later closes.
            _stream = System.IO.File.OpenRead(UriToOpen.LocalPath);

            // The work is synchronous, so the result is wrapped in an already completed task.
            return Task.FromResult(_stream);
        }

        /// <summary>Is this a URI we can open?</summary>
        public bool UseThisProvider(Uri uri)
        {
            // Any file-scheme URI is accepted here; whether the path exists is not checked until a
            // later call.
            return uri.IsFile;
        }

        /// <summary>Save - writes a stream to a local file</summary>
        public async Task SaveAsync(Stream toSave, bool overwrite = false)
        {
            // A null stream is rejected before the disk is touched.
            Validation.Ck(v => v.Null($"The stream cannot be null.", toSave));

            // An existing file is replaced only when overwrite is true.
            if (System.IO.File.Exists(UriToOpen.LocalPath) && !overwrite)
            {
                throw new OperationException($"The file: {UriToOpen.LocalPath} cannot be overwritten.");
            }

            // File.Create creates the file or truncates an existing one. The copy starts at the
            // current position of toSave, and the using block releases the file handle after the
            // flush.
            using(var tmpStream = System.IO.File.Create(UriToOpen.LocalPath))
            {
                await toSave.CopyToAsync(tmpStream);
                await tmpStream.FlushAsync();
            }
        }
    }
}
