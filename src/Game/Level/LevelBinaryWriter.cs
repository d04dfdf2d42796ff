/*
 * Serializes a LevelData to the binary level format that LevelBinaryReader parses: the
 * required-animations table, the header, the footer's events and then every frame graph. Each list
 * is written as a UInt16 count followed by its items. Each object's fields go out in the order the
 * matching reader method reads them, so a field added here must be added at the same position
 * there.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Miko2.Util;

namespace Miko2.Game.Level {

  public static class LevelBinaryWriter {

    private static void WritePoint(BinaryWriter writer, PointF point) {
      writer.Write(point.X);
      writer.Write(point.Y);
    }
    private static void WriteSize(BinaryWriter writer, SizeF size) {
      writer.Write(size.Width);
      writer.Write(size.Height);
    }
    /// <summary>
    /// Overload for item writers that take only the item, such as the writer.Write method group;
    /// overload resolution picks Write(float) or Write(string) from T.
    /// </summary>
    private static void WriteList<T>(BinaryWriter writer, List<T> list, Action<T> function) {
      writer.Write((UInt16)list.Count);
      foreach (var item in list) {
        function(item);
      }
    }
    /// <summary>
    /// Overload for item writers that also take the BinaryWriter, used for the composite object
    /// types.
    /// </summary>
    private static void WriteList<T>(BinaryWriter writer, List<T> list, Action<BinaryWriter, T> function) {
      writer.Write((UInt16)list.Count);
      foreach (var item in list) {
        function(writer, item);
      }
    }
    private static void WriteAnimations(BinaryWriter writer, Dictionary<UInt16, HashSet<byte>> animations) {
      writer.Write((UInt16)animations.Count);
      foreach (var objectAnimations in animations) {
        writer.Write(objectAnimations.Key);
        var animationIDs = objectAnimations.Value;
        // The set's count is one byte, so one object can list at most 255 animations.
        writer.Write((byte)animationIDs.Count);
        foreach (var animationID in animationIDs) {
          writer.Write(animationID);
        }
      }
    }
    private static void WriteHeader(BinaryWriter writer, LevelHeader header) {
      // Write(string) emits a length prefix before the UTF-8 bytes, which ReadString on the
      // reading side expects.
      writer.Write(header.BGM);
      WriteList<float>(writer, header.Rails, writer.Write);
      // InitialRail goes out as one byte to match ReadByte in the reader.
      writer.Write((byte)header.InitialRail);
      writer.Write(header.CharacterID);
    }
    private static void WriteEnemy(BinaryWriter writer, Enemy enemy) {
      writer.Write(enemy.TypeID);
      writer.Write(enemy.Enabled);
      WritePoint(writer, enemy.Position);
      writer.Write(enemy.Rotation);
      WriteSize(writer, enemy.Scaling);
      writer.Write(enemy.Blend);
      writer.Write(enemy.AnimationID);
    }
    private static void WriteBullet(BinaryWriter writer, Bullet bullet) {
      writer.Write(bullet.TypeID);
      WritePoint(writer, bullet.Position);
      writer.Write(bullet.Rotation);
      WriteSize(writer, bullet.Scaling);
      writer.Write(bullet.Blend);
      writer.Write(bullet.AnimationID);
      writer.Write(bullet.Frame);
      writer.Write(bullet.Radius);
    }
    private static void WriteSprite(BinaryWriter writer, Sprite sprite) {
      writer.Write(sprite.TypeID);
      WritePoint(writer, sprite.Position);
      writer.Write(sprite.Layer);
      writer.Write(sprite.Rotation);
      WriteSize(writer, sprite.Scaling);
      writer.Write(sprite.Blend);
      writer.Write(sprite.AnimationID);
      writer.Write(sprite.Frame);
    }
    private static void WriteOverlay(BinaryWriter writer, Overlay overlay) {
      writer.Write(overlay.TypeID);
      WritePoint(writer, overlay.Position);
      writer.Write(overlay.Layer);
      WriteSize(writer, overlay.Scaling);
      writer.Write(overlay.Blend);
      writer.Write(overlay.AnimationID);
    }
    private static void WriteGraph(BinaryWriter writer, FrameGraph graph) {
      // Enemies, bullets, sprites and overlays must stay in this order, the same order ReadFrame
      // reads them.
      WriteList<Enemy>(writer, graph.Enemies, (w, o) => WriteEnemy(w, o));
      WriteList<Bullet>(writer, graph.Bullets, (w, o) => WriteBullet(w, o));
      WriteList<Sprite>(writer, graph.Sprites, (w, o) => WriteSprite(w, o));
      WriteList<Overlay>(writer, graph.Overlays, (w, o) => WriteOverlay(w, o));
    }
    private static void WriteEvent(BinaryWriter writer, Event e) {
      writer.Write(e.Frame);
      WriteList<string>(writer, e.Params, writer.Write);
    }
    private static void WriteFooter(BinaryWriter writer, LevelFooter footer) {
      WriteList<Event>(writer, footer.Events, (w, o) => WriteEvent(w, o));
    }

    private static void WriteLevel(BinaryWriter writer, LevelData levelData) {
      WriteAnimations(writer, levelData.RequiredAnimations);
      WriteHeader(writer, levelData.Header);
      WriteFooter(writer, levelData.Footer);
      // The frame count is written directly before the frames; the reader reads it there in both
      // paths, in ReadList for a full load or in StartStreaming when streaming.
      WriteList<FrameGraph>(writer, levelData.Frames, (w, o) => WriteGraph(w, o));
    }

    public static void ToStream(Stream stream, LevelData levelData) {
      // Disposing the writer flushes it and closes the given stream as well.
      using (BinaryWriter writer = new BinaryWriter(stream, System.Text.Encoding.UTF8)) {
        WriteLevel(writer, levelData);
      }
    }
  }
}
