using Common.Error.Exceptions;
using Common.File.Service.Interfaces;
using Common.File.Service.Model;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace Common.File.Service.Implementations
{
    public class WebFileHandler : IFileHandler
    {
        /// <summary>Request used to get the handle to the object</summary>
        private WebRequest _request;
        /// <summary>Response object (could be null)</summary>
        private WebResponse _response;
        /// <summary>Stream which contains the data to read</summary>
        private Stream _stream;
        /// <summary>Optional document directory object</summary>
        private IDocumentDirectory _documentDirectory = null;

        /// <summary>Constructor</summary>
        [DebuggerStepThrough]
        internal WebFileHandler(IDocumentDirectory documentDirectory)
        {
            _documentDirectory = documentDirectory;
        }

        /// <summary>Attempt to resolve the provided URI</summary>
        public Uri UriToOpen { get; set; }

        /// <summary>Return the metadata for the object</summary>
        public Task<IEnumerable<EntryMetadata>> GetMetadataAsync(string searchPattern = null)
        {
            var metadatas = new List<EntryMetadata>();

            // The request is actually issued to probe the address; a failing request throws here
            // rather than returning an empty list.
            _request = WebRequest.Create(UriToOpen);
            // Sends the current process credentials, so authenticated intranet addresses can be
            // read.
            _request.UseDefaultCredentials = true;
            _response = _request.GetResponse();
            // Only the name is filled; dates, mime type and children stay at defaults for web
            // entries.
            metadatas.Add(new EntryMetadata
            {
                Name = UriToOpen.ToString()
            });
            
            return Task.FromResult((IEnumerable<EntryMetadata>)metadatas);
        }

        /// <summary>Dispose of anything</summary>
        public void Dispose()
        {
            if(_stream != null)
            {
                _stream.Close();
                _stream = null;
            }

            // Closed after the stream because the stream belongs to this response.
            if(_response != null)
            {
                _response.Close();
                _response = null;
            }

            _request = null;
        }

        /// <summary>Open a file for reading</summary>
        public Task<Stream> OpenFileAsync()
        {
            _request = WebRequest.Create(UriToOpen);
            _request.UseDefaultCredentials = true;
            // Called synchronously despite the Task return, so the caller blocks until the server
            // answers.
            _response = _request.GetResponse();
            _stream = _response.GetResponseStream();

            return Task.FromResult(_stream);
        }

        /// <summary>Is this a URI we can open?</summary>
        public bool UseThisProvider(Uri uri)
        {
            // Any non-file address, whatever its scheme, is routed to this handler.
            return !uri.IsFile;
        }

        public Task SaveAsync(Stream toSave, bool overwrite = false)
        {
            throw new OperationException("The web file handler cannot save output.");
        }
    }
}
