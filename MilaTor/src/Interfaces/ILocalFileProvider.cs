using System.IO;
using System.Threading.Tasks;

namespace MilaTor.Interfaces
{
    public interface ILocalFileProvider
    {
        /// <summary>
        /// Returns a string built from the stream and file name, for use with DoesFileExist.
        /// </summary>
        Task<string> SaveFileToDisk(Stream stream, string filename);
        bool DoesFileExist(string path);
    }
}
