/*
 * Converts texture and level text sources to binary in memory and gathers them with the raw files
 * from files/ into one map keyed by pack path in ordinal order. That order numbers each entry in
 * the index saved as miko2demo.dat, and the same order is used to write each entry's bytes through
 * ResourceProvider. Texture and level binaries are gzip-compressed, while other files are copied
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Miko2.Core.Texture;
using Miko2.Game.Level;
using Miko2.Win32Demo.Resources;

namespace Miko2.DataBuilder
{
    /// <summary>
    /// Builds the resource pack (Win32-Demo.Data) from data/: texdata/*.txt become Data/*.tbw,
    /// levels/*.txt become Data/*.sbw, and every file under files/ keeps its path.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The first argument is the data folder and the second is the program folder.
            Build(args[0], args[1]);
            return 0;
        }

        public static void Build(string dataFolder, string programFolder)
        {
            // For example, texdata/grass.txt becomes the key Data/grass.tbw.
            var textures = Directory.GetFiles(Path.Combine(dataFolder, "texdata"), "*.txt").OrderBy(f => f, StringComparer.Ordinal)
                .ToDictionary(f => "Data/" + Path.GetFileNameWithoutExtension(f) + ".tbw", f => TextureDataTextReader.FromStream(File.OpenRead(f)));
            var levels = Directory.GetFiles(Path.Combine(dataFolder, "levels"), "*.txt").OrderBy(f => f, StringComparer.Ordinal)
                .ToDictionary(f => "Data/" + Path.GetFileNameWithoutExtension(f) + ".sbw", f => LevelTextReader.FromStream(File.OpenRead(f)));

            // Binaries are written only once every text source is read, so all share one name table.
            var contents = new SortedDictionary<string, byte[]>(StringComparer.Ordinal);
            foreach (var pair in textures)
                contents[pair.Key] = ToBytes(stream => TextureDataBinaryWriter.ToStream(stream, pair.Value));
            foreach (var pair in levels)
                contents[pair.Key] = ToBytes(stream => LevelBinaryWriter.ToStream(stream, pair.Value));
            var files = Path.Combine(dataFolder, "files");
            // Keys are paths relative to files/ with forward slashes, so files/snd/a.wav becomes
            // snd/a.wav. A file at files/Data/x.tbw would replace the built binary because it is
            // stored later.
            foreach (var file in Directory.GetFiles(files, "*", SearchOption.AllDirectories))
                contents[file.Substring(files.Length + 1).Replace('\\', '/')] = File.ReadAllBytes(file);

            Directory.CreateDirectory(Path.Combine(programFolder, "Win32-Demo.Data"));
            var list = ResourceList.Create();
            var index = 0;
            foreach (var pair in contents)
                list.AddEntry(pair.Key, (index++).ToString("D4") + ".dat", pair.Value.Length);
            list.Save(new FileStream(Path.Combine(programFolder, "Win32-Demo.Data", "miko2demo.dat"), FileMode.Create));

            var workingFolder = Environment.CurrentDirectory;
            Environment.CurrentDirectory = programFolder;
            try
            {
                var provider = new ResourceProvider();
                foreach (var pair in contents)
                {
                    var extension = Path.GetExtension(pair.Key);
                    using (var entry = provider.OpenWriteFile(pair.Key))
                    using (var stream = extension == ".tbw" || extension == ".sbw" ? new GZipStream(entry, CompressionMode.Compress) : (Stream)entry)
                        stream.Write(pair.Value, 0, pair.Value.Length);
                }
            }
            finally
            {
                // This runs even if a write throws, so the caller's directory is not left changed.
                Environment.CurrentDirectory = workingFolder;
            }
        }

        private static byte[] ToBytes(Action<Stream> write)
        {
            var stream = new MemoryStream();
            write(stream);
            return stream.ToArray();
        }
    }
}
