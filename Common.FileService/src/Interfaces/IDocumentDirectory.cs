using Common.File.Service.Model;
using System.Threading.Tasks;

namespace Common.File.Service.Interfaces
{
    /// <summary>Document directory - associates document metadata to a file system entry</summary>
    public interface IDocumentDirectory
    {
        /// <summary>
        /// Called once per file entry; implementations fill in fields on the given object in place.
        /// </summary>
        Task SetDocumentDirectoryEntryOnMetadataAsync(EntryMetadata documentMetadata);
    }
}
