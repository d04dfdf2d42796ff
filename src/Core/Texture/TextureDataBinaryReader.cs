/*
 * Deserializes texture metadata from a binary stream: first three name tables into the static
 * lists on TextureInfo, then a TextureData of objects, their animations and frames, and a table of
 * file sizes. Every collection is prefixed by its count as a byte or ushort, and strings use
 * BinaryReader's length-prefixed UTF-8 form. The read order must match TextureDataBinaryWriter
 * field for field, because nothing in the stream marks where one section ends.
 */
using System.Collections.Generic;
using System.Text;
using System.IO;
namespace Miko2.Core.Texture
{
  public static class TextureDataBinaryReader
  {
    /// <summary>
    /// Replaces the shared TextureInfo lists with fresh ones, so names from any earlier load are
    /// dropped; the texture and animation tables hold at most 255 names, the object table at most
    /// 65535.
    /// </summary>
    private static void ReadTextureInfo(BinaryReader reader)
    {
      TextureInfo.textureFileMapping = new List<string>();
      //read texture mapping
      byte textureFiles = reader.ReadByte();
      for (int i = 0; i < textureFiles; i++)
      {
        TextureInfo.textureFileMapping.Add(reader.ReadString());
      }

      TextureInfo.objectMapping = new List<string>();
      //read object mapping
      ushort objects = reader.ReadUInt16();
      for (int i = 0; i < objects; i++)
      {
        TextureInfo.objectMapping.Add(reader.ReadString());
      }

      TextureInfo.animationMapping = new List<string>();
      //read animation mapping
      byte animations = reader.ReadByte();
      for (int i = 0; i < animations; i++)
      {
        TextureInfo.animationMapping.Add(reader.ReadString());
      }
    }

    private static FrameEntry ReadFrameEntry(BinaryReader reader)
    {
      // Ten singles, in the order the writer emits them: four vertices as X then Y, then width and
      // height.
      return FrameEntry.FromPoints(
        reader.ReadSingle(),
        reader.ReadSingle(),
        reader.ReadSingle(),
        reader.ReadSingle(),
        reader.ReadSingle(),
        reader.ReadSingle(),
        reader.ReadSingle(),
        reader.ReadSingle(),
        reader.ReadSingle(),
        reader.ReadSingle());
    }

    private static TextureAnimation ReadAnimation(BinaryReader reader)
    {
      TextureAnimation animation = new TextureAnimation();

      animation.SourceFileID = reader.ReadByte();

      // The frame count is one byte, so an animation holds at most 255 frames; a count of zero
      // adds none.
      byte frames = reader.ReadByte();
      for (int i = 0; i < frames; i++)
      {
        animation.Frames.Add(ReadFrameEntry(reader));
      }

      return animation;
    }
    private static TextureType ReadTextureType(BinaryReader reader)
    {
      //read animations
      TextureType toRet = new TextureType();
      byte animations = reader.ReadByte();

      for (int i = 0; i < animations; i++)
      {
        // Each entry is an animation ID byte followed directly by the animation body.
        byte animationID = reader.ReadByte();
        var animation = ReadAnimation(reader);
        toRet.Animations.Add(animationID, animation);
      }

      return toRet;
    }

    private static FileEntry ReadFileEntry(BinaryReader reader)
    {
      ushort width = reader.ReadUInt16();
      ushort height = reader.ReadUInt16();
      return new FileEntry(width, height);
    }
    private static TextureData ReadTextureData(BinaryReader reader)
    {
      TextureData toRet = new TextureData();
      //read objects
      ushort objects = reader.ReadUInt16();
      for (int i = 0; i < objects; i++)
      {
        ushort objectID = reader.ReadUInt16();
        var txType = ReadTextureType(reader);
        toRet.Objects.Add(objectID, txType);
      }
      //read files

      byte files = reader.ReadByte();
      for (int i = 0; i < files; i++)
      {
        byte fileID = reader.ReadByte();
        var fileEntry = ReadFileEntry(reader);
        toRet.Files.Add(fileID, fileEntry);
      }

      return toRet;
    }

    public static TextureData FromStream(Stream stream)
    {
      // Disposing the reader also closes the passed stream; the name tables are read first because
      // they precede the object data in the stream.
      using (BinaryReader reader = new BinaryReader(stream, Encoding.UTF8))
      {
        ReadTextureInfo(reader);
        return ReadTextureData(reader);
      }
    }
  }
}
