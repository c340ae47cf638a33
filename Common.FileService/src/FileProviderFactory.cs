/*
 * Picks a file handler for a URI. Each Create call builds a new factory, takes handlers from the
 * optional service provider or falls back to a local and a web handler, then returns the first
 * handler that accepts the URI, with that URI set on it.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Error;
using Common.File.Service.Implementations;
using Common.File.Service.Interfaces;

namespace Common.File.Service
{
    public class FileProviderFactory
    {
        private IDocumentDirectory _documentDirectory;

        private IEnumerable<IFileHandler> _fileProviders = new List<IFileHandler>();

        private FileProviderFactory(IServiceProvider di = null)
        {
            IEnumerable<IFileHandler> fileHandler = null;
            if (di != null)
            {
                fileHandler = di.GetService<IEnumerable<IFileHandler>>();

                _documentDirectory = di.GetService<IDocumentDirectory>();
            }

            // An empty registered set counts as none, so the built-in handlers are used; their
            // document directory stays null when no provider is given.
            if (fileHandler != null && fileHandler.Count() > 0)
            {
                _fileProviders = fileHandler;
            }
            else
            {
                _fileProviders = new List<IFileHandler>
                {
                    new LocalFileHandler(_documentDirectory),
                    new WebFileHandler(_documentDirectory)
                };
            }
        }

        public static IFileHandler Create(Uri uri, IServiceProvider di = null)
        {
            var fileFactory = new FileProviderFactory(di);
            return fileFactory.SelectFileProvider(uri);
        }

        private IFileHandler SelectFileProvider(Uri uri)
        {
            IFileHandler fileProvider = null;
            // Order decides, because the first match wins; null is returned when no handler
            // accepts the URI.
            foreach (var fh in _fileProviders)
            {
                if (fh.UseThisProvider(uri))
                {
                    fileProvider = fh;
                    fileProvider.UriToOpen = uri;
                    break;
                }
            }

            return fileProvider;
        }
    }
}
