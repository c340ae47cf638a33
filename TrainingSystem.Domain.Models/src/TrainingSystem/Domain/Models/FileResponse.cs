/*
 * Pairs a content stream with its MIME type; both are set once by the constructor.
 */
using System.IO;

namespace TrainingSystem.Domain.Models
{
    public class FileResponse
    {
        public FileResponse (Stream stream, string mimeType)
        {
            FileStream = stream;
            MimeType = mimeType;
        }
        public Stream FileStream { get; private set; }
        public string  MimeType { get; private set; }

    }
}
