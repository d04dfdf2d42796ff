/*
 * Parses the binary level format that LevelBinaryWriter produces, reading fields in exactly the
 * writer's order. A level is the required-animations table, then the header, then the footer of
 * events, then a count-prefixed list of frame graphs, each holding enemy, bullet, sprite and
 * overlay lists. ReadLevel loads every frame at once. ReadLevelStreamed stops after the footer and
 * hands the still-open reader to LevelData.StartStreaming, which reads the frame count and the
 * frames on a background thread. The usePool flag is passed down to each GetInstance call.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Miko2.Util;

namespace Miko2.Game.Level {
  public static class LevelBinaryReader {

    private static PointF ReadPoint(BinaryReader reader) {
      return new PointF(
        reader.ReadSingle(), reader.ReadSingle()
      );
    }
    private static SizeF ReadSize(BinaryReader reader) {
      return new SizeF(
        reader.ReadSingle(), reader.ReadSingle()
      );
    }
    /// <summary>
    /// Reads a UInt16 count and then calls the item reader that many times, appending to the
    /// caller's list; a count of zero appends nothing. This overload takes a parameterless reader,
    /// such as reader.ReadSingle, for primitive items.
    /// </summary>
    private static void ReadList<T>(BinaryReader reader, Func<T> function, List<T> list) {
      var length = reader.ReadUInt16();
      for (int i = 0; i < length; i++) {
        list.Add(function());
      }
    }
    /// <summary>
    /// Same count-prefixed loop, but passes the reader and the pool flag to each item reader.
    /// </summary>
    private static void ReadList<T>(BinaryReader reader, Func<BinaryReader, bool, T> function, List<T> list, bool usePool) {
      var length = reader.ReadUInt16();
      for (int i = 0; i < length; i++) {
        list.Add(function(reader, usePool));
      }
    }
    /// <summary>
    /// Each entry is a UInt16 object ID followed by a byte count and that many byte animation IDs.
    /// </summary>
    private static Dictionary<UInt16, HashSet<byte>> ReadAnimations(BinaryReader reader) {
      Dictionary<UInt16, HashSet<byte>> animations = new Dictionary<ushort, HashSet<byte>>();
      var length = reader.ReadUInt16();
      for (int i = 0; i < length; i++) {
        UInt16 objectID = reader.ReadUInt16();
        HashSet<byte> animationIDs = new HashSet<byte>();
        byte animationCount = reader.ReadByte();
        for (int j = 0; j < animationCount; j++) {
          animationIDs.Add(reader.ReadByte());
        }
        // A repeated object ID throws on Add. A repeated animation ID is merged by the HashSet.
        animations.Add(objectID, animationIDs);
      }
      return animations;
    }
    private static LevelHeader ReadHeader(BinaryReader reader) {
      LevelHeader header = new LevelHeader();
      // BinaryReader.ReadString reads a length-prefixed UTF-8 string, matching
      // BinaryWriter.Write(string) on the writing side.
      header.BGM = reader.ReadString();
      ReadList<float>(reader, reader.ReadSingle, header.Rails);
      header.InitialRail = reader.ReadByte();
      header.CharacterID = reader.ReadInt16();
      return header;
    }
    private static Enemy ReadEnemy(BinaryReader reader, bool usePool) {
      var enemy = Enemy.GetInstance(usePool);
      enemy.TypeID = reader.ReadUInt16();
      enemy.Enabled = reader.ReadBoolean();
      enemy.Position = ReadPoint(reader);
      enemy.Rotation = reader.ReadSingle();
      enemy.Scaling = ReadSize(reader);
      enemy.Blend = reader.ReadInt32();
      enemy.AnimationID = reader.ReadByte();
      return enemy;
    }
    private static Bullet ReadBullet(BinaryReader reader, bool usePool) {
      var bullet = Bullet.GetInstance(usePool);
      bullet.TypeID = reader.ReadUInt16();
      bullet.Position = ReadPoint(reader);
      bullet.Rotation = reader.ReadSingle();
      bullet.Scaling = ReadSize(reader);
      bullet.Blend = reader.ReadInt32();
      bullet.AnimationID = reader.ReadByte();
      bullet.Frame = reader.ReadSingle();
      bullet.Radius = reader.ReadSingle();
      return bullet;
    }
    private static Sprite ReadSprite(BinaryReader reader, bool usePool) {
      var sprite = Sprite.GetInstance(usePool);
      sprite.TypeID = reader.ReadUInt16();
      sprite.Position = ReadPoint(reader);
      sprite.Layer = reader.ReadSingle();
      sprite.Rotation = reader.ReadSingle();
      sprite.Scaling = ReadSize(reader);
      sprite.Blend = reader.ReadInt32();
      sprite.AnimationID = reader.ReadByte();
      sprite.Frame = reader.ReadSingle();
      return sprite;
    }
    private static Overlay ReadOverlay(BinaryReader reader, bool usePool) {
      var overlay = Overlay.GetInstance(usePool);
      overlay.TypeID = reader.ReadUInt16();
      overlay.Position = ReadPoint(reader);
      overlay.Layer = reader.ReadSingle();
      overlay.Scaling = ReadSize(reader);
      overlay.Blend = reader.ReadInt32();
      overlay.AnimationID = reader.ReadByte();
      return overlay;
    }
    /// <summary>
    /// Public because the streaming thread in LevelData calls it to read one frame at a time; the
    /// four lists must be read in this order to stay aligned with the stream.
    /// </summary>
    public static FrameGraph ReadFrame(BinaryReader reader, bool usePool) {
      var graph = FrameGraph.GetInstance(usePool);
      ReadList<Enemy>(reader, ReadEnemy, graph.Enemies, usePool);
      ReadList<Bullet>(reader, ReadBullet, graph.Bullets, usePool);
      ReadList<Sprite>(reader, ReadSprite, graph.Sprites, usePool);
      ReadList<Overlay>(reader, ReadOverlay, graph.Overlays, usePool);
      return graph;
    }
    private static Event ReadEvent(BinaryReader reader, bool usePool) {
      // Events are always created with new and never pooled, so the usePool argument has no effect
      // here.
      Event e = new Event();
      e.Frame = reader.ReadUInt16();
      ReadList<string>(reader, reader.ReadString, e.Params);
      return e;
    }
    private static LevelFooter ReadFooter(BinaryReader reader) {
      var footer = new LevelFooter();
      ReadList<Event>(reader, ReadEvent, footer.Events, false);
      return footer;
    }

    public static LevelData ReadLevel(BinaryReader reader) {
      LevelData level = new LevelData();
      // Pooling is off here, so every frame graph and object is a fresh instance; the order
      // animations, header, footer, frames must match WriteLevel.
      level.RequiredAnimations = ReadAnimations(reader);
      level.Header = ReadHeader(reader);
      level.Footer = ReadFooter(reader);
      // read all frames
      ReadList<FrameGraph>(reader, ReadFrame, level.Frames, false);
      return level;
    }

    public static LevelData ReadLevelStreamed(BinaryReader reader) {
      LevelData level = new LevelData();
      level.RequiredAnimations = ReadAnimations(reader);
      level.Header = ReadHeader(reader);
      level.Footer = ReadFooter(reader);
      // StartStreaming reads the frame count itself and keeps using this reader after
      // ReadLevelStreamed returns.
      level.StartStreaming(reader);
      return level;
    }

    public static LevelData FromStream(Stream stream) {
      // Disposing the BinaryReader also closes the stream passed in.
      using (BinaryReader reader = new BinaryReader(stream, System.Text.Encoding.UTF8)) {
        return ReadLevel(reader);
      }
    }
    public static LevelData FromStreamStreamed(Stream stream) {
      // The streaming thread disposes this reader and its base stream when it stops.
      BinaryReader reader = new BinaryReader(stream, System.Text.Encoding.UTF8); // leave reader open for streaming
      return ReadLevelStreamed(reader);
    }
  }
}
