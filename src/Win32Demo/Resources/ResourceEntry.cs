namespace Miko2.Win32Demo.Resources
{
    /// <summary>
    /// Defines a single resource.
    /// </summary>
    public class ResourceEntry
    {
        /// <summary>
        /// Decryption block bit size.
        /// </summary>
        public const int BlockBitSize = 128;

        /// <summary>
        /// Decryption key size.
        /// </summary>
        public const int KeyBitSize = 256;

        /// <summary>
        /// Translated file name.
        /// </summary>
        public string TranslatedFileName;

        /// <summary>
        /// Encryption key.
        /// </summary>
        public byte[] Key;

        /// <summary>
        /// Initialization vector.
        /// </summary>
        public byte[] IV;

        /// <summary>
        /// File size.
        /// </summary>
        public int FileSize;

        /// <summary>
        /// Initializes a new instance of the <see cref="ResourceEntry"/> class.
        /// </summary>
        /// <param name="translatedFileName">File name to write into the data file.</param>
        public ResourceEntry(string translatedFileName)
        {
            // Used when writing a new entry: each file gets its own random key and IV.
            this.TranslatedFileName = translatedFileName;
            // 32 and 16 bytes, matching the 32- and 16-byte reads in ResourceList.Create.
            this.Key = new byte[KeyBitSize / 8];
            this.IV = new byte[BlockBitSize / 8];
            ResourceList.RandomSource.GetBytes(this.Key);
            ResourceList.RandomSource.GetBytes(this.IV);
            // Size stays zero until something sets it.
            this.FileSize = 0;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ResourceEntry"/> class.
        /// </summary>
        /// <param name="translatedFileName">File name from the data file.</param>
        /// <param name="key">The key from the data file.</param>
        /// <param name="iv">The IV from the data file.</param>
        /// <param name="fileSize">The file size from the data file.</param>
        public ResourceEntry(string translatedFileName, byte[] key, byte[] iv, int fileSize)
        {
            // Arrays are kept as given, with no length check against KeyBitSize or BlockBitSize.
            this.TranslatedFileName = translatedFileName;
            this.Key = key;
            this.IV = iv;
            this.FileSize = fileSize;
        }
    }
}
