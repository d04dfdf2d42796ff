/*
 * Serializes the static TextureInfo name tables and a TextureData to a binary stream in the layout
 * TextureDataBinaryReader expects. Each collection is written as its count, cast to a byte or
 * ushort, followed by its entries, with dictionary entries written as key then value. Strings go
 * through BinaryWriter's length-prefixed UTF-8 form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
namespace Miko2.Core.Texture
{
  public static class TextureDataBinaryWriter
  {
    /// <summary>
    /// Writes the global TextureInfo lists, not anything from the TextureData argument, so those
    /// lists must be filled before ToStream is called.
    /// </summary>
    private static void WriteTextureInfo(BinaryWriter writer)
    {
      //write texture mapping
      writer.Write((byte)TextureInfo.textureFileMapping.Count);
      foreach (string textureFile in TextureInfo.textureFileMapping)
      {
        writer.Write(textureFile);
      }

      //write object mapping
      writer.Write((ushort)TextureInfo.objectMapping.Count);
      foreach (string objectName in TextureInfo.objectMapping)
      {
        writer.Write(objectName);
      }

      //write animation mapping
      writer.Write((byte)TextureInfo.animationMapping.Count);
      foreach (string animationName in TextureInfo.animationMapping)
      {
        writer.Write(animationName);
      }
    }

    private static void WriteFrameEntry(BinaryWriter writer,FrameEntry frameEntry) 
    {
      // The reader reads these ten values back as singles in this same order, so they must stay
      // four-byte floats in this sequence.
      writer.Write(frameEntry.Vertex0.X);
      writer.Write(frameEntry.Vertex0.Y);
      writer.Write(frameEntry.Vertex1.X);
      writer.Write(frameEntry.Vertex1.Y);
      writer.Write(frameEntry.Vertex2.X);
      writer.Write(frameEntry.Vertex2.Y);
      writer.Write(frameEntry.Vertex3.X);
      writer.Write(frameEntry.Vertex3.Y);
      writer.Write(frameEntry.Width);
      writer.Write(frameEntry.Height);
    }

    private static void WriteAnimation(BinaryWriter writer, TextureAnimation animation) 
    {
      writer.Write(animation.SourceFileID);
      writer.Write((byte)animation.Frames.Count);
      foreach (FrameEntry entry in animation.Frames) 
      {
        WriteFrameEntry(writer, entry);
      }
    }
    private static void WriteTextureType(BinaryWriter writer, TextureType textureType) 
    {
      writer.Write((byte)textureType.Animations.Count);
      foreach(KeyValuePair<byte,TextureAnimation> animationEntry in textureType.Animations)
      {
        writer.Write(animationEntry.Key);
        WriteAnimation(writer, animationEntry.Value);
      }
    }

    private static void WriteFileEntry(BinaryWriter writer, FileEntry fileEntry) 
    {
      // Read back as two UInt16 values, width before height.
      writer.Write(fileEntry.Width);
      writer.Write(fileEntry.Height);
    }
    private static void WriteTextureData(BinaryWriter writer, TextureData textureData) 
    {
      //write objects
      writer.Write((ushort)textureData.Objects.Count);
      foreach (KeyValuePair<ushort, TextureType> objectEntry in textureData.Objects) 
      {
        writer.Write(objectEntry.Key);
        WriteTextureType(writer, objectEntry.Value);
      }
      //write files
      writer.Write((byte)textureData.Files.Count);
      foreach (KeyValuePair<byte, FileEntry> fileEntry in textureData.Files) 
      {
        writer.Write(fileEntry.Key);
        WriteFileEntry(writer, fileEntry.Value);
      }

    }
    public static void ToStream(Stream stream, TextureData textureData)
    {
      // Disposing the writer flushes it and closes the passed stream; the name tables are written
      // before the object data because the reader expects them first.
      using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8))
      {
        WriteTextureInfo(writer);
        WriteTextureData(writer, textureData);
      }
    }
  }
}
