using System.IO;

namespace Miko2.Interfaces
{
    /// <summary>
    /// Provides stream based, resource/file access.
    /// </summary>
    public interface IResourceProvider
    {
        Stream OpenWriteFile(string path);

        /// <summary>
        /// The size is returned through the out parameter along with the stream.
        /// </summary>
        Stream OpenBinaryFile(string path, out int fileSize);
    }
}
