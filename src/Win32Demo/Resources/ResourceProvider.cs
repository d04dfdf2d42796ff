namespace Miko2.Win32Demo.Resources
{
    using System.IO;
    using System.IO.Compression;
    using Miko2.Core;
    using Miko2.Core.Audio;
    using Miko2.Core.Texture;
    using Miko2.Interfaces;
    using Miko2.Win32Demo.Game;

    /// <summary>
    /// Provides resources.
    /// </summary>
    public class ResourceProvider : IResourceProvider
    {
        /// <summary>
        /// Assets folder name.
        /// </summary>
        private const string AssetsBase = @"Win32-Demo.Data\";

        /// <summary>
        /// The resource list.
        /// </summary>
        private ResourceList resourceList;

        /// <summary>
        /// Initializes a new instance of the <see cref="ResourceProvider"/> class.
        /// </summary>
        public ResourceProvider()
        {
            // Loads the resource index once. Every later open looks up the requested path in it,
            // so a path missing from the list throws KeyNotFoundException.
            this.resourceList = ResourceList.Create(new FileStream(AssetsBase + @"miko2demo.dat", FileMode.Open, FileAccess.Read));
        }

        /// <summary>
        /// Opens a write file stream.
        /// </summary>
        /// <param name="path">The path requested.</param>
        /// <returns>A stream with a handle to the file.</returns>
        public Stream OpenWriteFile(string path)
        {
            // The requested path is only a lookup key. The file on disk is the translated name
            // under AssetsBase.
            string translatedFileName = this.resourceList.GetTranslatedFileName(path);
            // FileMode.Create truncates any existing file of that name.
            FileStream innerStream = new FileStream(AssetsBase + translatedFileName, FileMode.Create, FileAccess.Write);

            // The caller must dispose the returned stream, or the final padded block is never
            // written.
            return this.resourceList.GetEncryptionStream(innerStream, path);
        }

        /// <summary>
        /// Opens a read file stream.
        /// </summary>
        /// <param name="path">The path requested.</param>
        /// <param name="fileSize">The file size.</param>
        /// <returns>A stream with a handle to the file.</returns>
        public Stream OpenBinaryFile(string path, out int fileSize)
        {
            // The extension comes from the requested path, not the translated name, and the
            // comparison is case-sensitive.
            bool gzipFile = false;
            string extension = Path.GetExtension(path);
            if (extension == ".tbw" || extension == ".sbw")
            {
                gzipFile = true;
            }

            string translatedFileName = this.resourceList.GetTranslatedFileName(path);
            fileSize = this.resourceList.GetFileSize(path);
            FileStream innerStream = new FileStream(AssetsBase + translatedFileName, FileMode.Open, FileAccess.Read);

            // Decryption wraps the file and decompression wraps decryption, so these files are
            // read as compressed, then encrypted.
            Stream outerStream = this.resourceList.GetDecryptionStream(innerStream, path);
            if (!gzipFile)
            {
                return outerStream;
            }
            else
            {
                // Disposing the GZipStream also closes the decryption stream and the file beneath
                // it.
                return new GZipStream(outerStream, CompressionMode.Decompress);
            }
        }
    }
}
