namespace Miko2.Win32Demo.Resources
{
    using System.Collections.Generic;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// Stores a list of all the resources in the game.
    /// </summary>
    public class ResourceList
    {
        /// <summary>
        /// Master AES256 key (placeholder, replace with the real key).
        /// </summary>
        private static readonly byte[] masterKey = new byte[] 
        {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        };

        /// <summary>
        /// Master initialization vector (placeholder, replace with the real IV).
        /// </summary>
        private static readonly byte[] masterIV = new byte[] 
        {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        };

        /// <summary>
        /// Random number generator.
        /// </summary>
        public static readonly RandomNumberGenerator RandomSource = RandomNumberGenerator.Create();

        /// <summary>
        /// Cryptographic algorithm instance.
        /// </summary>
        private static readonly SymmetricAlgorithm Algorithm = Aes.Create();

        /// <summary>
        /// Dictionary of resource entries.
        /// </summary>
        private Dictionary<string, ResourceEntry> resources;

        /// <summary>
        /// Initializes a new instance of the <see cref="ResourceList"/> class.
        /// </summary>
        private ResourceList()
        {
            // Keyed by entry name with the default comparer, so lookups are case-sensitive.
            this.resources = new Dictionary<string, ResourceEntry>();
        }

        /// <summary>
        /// Creates a new resource list from a list file.
        /// </summary>
        /// <param name="stream">The list file's stream.</param>
        /// <returns>The resource list.</returns>
        public static ResourceList Create(Stream stream)
        {
            // Padding is set on the shared static Algorithm, so it applies to every encryptor and
            // decryptor created afterwards.
            Algorithm.Padding = PaddingMode.PKCS7;
            ResourceList list = new ResourceList();
            // Disposing the reader and CryptoStream also closes the stream passed in.
            using (CryptoStream cryptoStream = new CryptoStream(stream, Algorithm.CreateDecryptor(masterKey, masterIV), CryptoStreamMode.Read))
            {
                using (BinaryReader reader = new BinaryReader(cryptoStream, Encoding.UTF8))
                {
                    // List format: a ushort count (at most 65535 entries), then per entry two
                    // length-prefixed UTF-8 strings, a 32-byte key, a 16-byte IV and an Int32
                    // size.
                    ushort resourceCount = reader.ReadUInt16();
                    for (int i = 0; i < resourceCount; i++)
                    {
                        string entryName = reader.ReadString();
                        string translatedFileName = reader.ReadString();
                        // ReadBytes returns a shorter array at end of stream instead of throwing.
                        // ReadString and ReadInt32 throw EndOfStreamException.
                        byte[] key = reader.ReadBytes(32);
                        byte[] iv = reader.ReadBytes(16);
                        int fileSize = reader.ReadInt32();
                        // A duplicate entry name throws ArgumentException and aborts loading.
                        list.resources.Add(entryName, new ResourceEntry(translatedFileName, key, iv, fileSize));
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Creates a new, empty resource list, to be filled with <see cref="AddEntry"/> and saved.
        /// </summary>
        /// <returns>The resource list.</returns>
        public static ResourceList Create()
        {
            return new ResourceList();
        }

        /// <summary>
        /// Adds a new entry, with its own random key and IV.
        /// </summary>
        /// <param name="entryName">The requested path of the entry.</param>
        /// <param name="translatedFileName">The file name the entry is written to.</param>
        /// <param name="fileSize">The plain size of the entry.</param>
        public void AddEntry(string entryName, string translatedFileName, int fileSize)
        {
            ResourceEntry entry = new ResourceEntry(translatedFileName);
            entry.FileSize = fileSize;
            this.resources.Add(entryName, entry);
        }

        /// <summary>
        /// Saves the list in the format that <see cref="Create(Stream)"/> reads, under the master key.
        /// </summary>
        /// <param name="stream">The list file's stream; it is closed afterwards.</param>
        public void Save(Stream stream)
        {
            Algorithm.Padding = PaddingMode.PKCS7;
            using (CryptoStream cryptoStream = new CryptoStream(stream, Algorithm.CreateEncryptor(masterKey, masterIV), CryptoStreamMode.Write))
            {
                using (BinaryWriter writer = new BinaryWriter(cryptoStream, Encoding.UTF8))
                {
                    writer.Write((ushort)this.resources.Count);
                    foreach (KeyValuePair<string, ResourceEntry> pair in this.resources)
                    {
                        writer.Write(pair.Key);
                        writer.Write(pair.Value.TranslatedFileName);
                        writer.Write(pair.Value.Key);
                        writer.Write(pair.Value.IV);
                        writer.Write(pair.Value.FileSize);
                    }
                }
            }
        }

        /// <summary>
        /// Wraps a stream into a decryption stream for an entry.
        /// </summary>
        /// <param name="entryName">The entry name to generate a decryption stream for.</param>
        /// <param name="stream">The file to wrap into a decryption stream.</param>
        /// <returns>The decryption stream.</returns>
        public Stream GetDecryptionStream(Stream stream, string entryName)
        {
            // An unknown name throws KeyNotFoundException. Each call builds a new decryptor from
            // that entry's own key and IV.
            ResourceEntry entry = this.resources[entryName];
            return new CryptoStream(stream, Algorithm.CreateDecryptor(entry.Key, entry.IV), CryptoStreamMode.Read);
        }

        /// <summary>
        /// Wraps a stream into an encryption stream for an entry.
        /// </summary>
        /// <param name="entryName">The entry name to generate an encryption stream for.</param>
        /// <param name="stream">The file to wrap into an encryption stream.</param>
        /// <returns>The encryption stream.</returns>
        public Stream GetEncryptionStream(Stream stream, string entryName)
        {
            ResourceEntry entry = this.resources[entryName];
            // Only disposing or flushing the final block writes the last padded block.
            return new CryptoStream(stream, Algorithm.CreateEncryptor(entry.Key, entry.IV), CryptoStreamMode.Write);
        }

        /// <summary>
        /// Gets the file size of a resource.
        /// </summary>
        /// <param name="entryName">Entry name of the resource.</param>
        /// <returns>File size of the entry.</returns>
        public int GetFileSize(string entryName)
        {
            return this.resources[entryName].FileSize;
        }

        /// <summary>
        /// Gets the translated file name of a resource.
        /// </summary>
        /// <param name="entryName">Entry name of the resource.</param>
        /// <returns>Translated file name of the entry.</returns>
        public string GetTranslatedFileName(string entryName)
        {
            return this.resources[entryName].TranslatedFileName;
        }
    }
}
