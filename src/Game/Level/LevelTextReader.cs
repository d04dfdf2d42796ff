/*
 * Parses a line-oriented text level into a LevelData: each value sits on its own line in a fixed
 * order, and lists are a count line followed by that many items. FromStream reads a header, then
 * frame graphs until a -1 sentinel, then a footer of events. Each parsed object's type and
 * animation IDs are collected in the level's RequiredAnimations map through the static
 * CurrentLevel field, which FromStream sets before parsing and clears afterward. Names become IDs
 * through TextureInfo, so its name tables must already be loaded.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Miko2.Util;
using Miko2.Core.Texture;

namespace Miko2.Game.Level
{
  public static class LevelTextReader
  {
    private static int currentLine;
    /// <summary>
    /// Level being built; the per-object readers write into its RequiredAnimations, so they only
    /// work while FromStream has it set.
    /// </summary>
    private static LevelData CurrentLevel;
    private static string ReadString(StreamReader reader)
    {
      currentLine++;
      return reader.ReadLine();
    }
    private static int ReadInt(StreamReader reader)
    {
      return int.Parse(ReadString(reader));
    }
    private static float ReadFloat(StreamReader reader)
    {
      // The invariant culture reads the file's "0.5" the same in every locale.
      return float.Parse(ReadString(reader), CultureInfo.InvariantCulture);
    }
    private static bool ReadBool(StreamReader reader)
    {
      // Any positive integer is true, so "1" gives true while "0" and "-1" give false.
      return ReadInt(reader) > 0;
    }
    private static int ReadColor(StreamReader reader)
    {
      return ReadInt(reader);
    }
    private static PointF ReadPoint(StreamReader reader)
    {
      // C# evaluates arguments left to right, so the first line is X and the second Y; the same
      // holds for width and height in ReadSize.
      return new PointF(ReadFloat(reader), ReadFloat(reader));
    }
    private static SizeF ReadSize(StreamReader reader)
    {
      return new SizeF(ReadFloat(reader), ReadFloat(reader));
    }
    private static void ReadList<T>(StreamReader reader, Func<StreamReader, T> func, List<T> list)
    {
      // A count of zero or below adds nothing, and items are appended, so the list keeps anything
      // it already held.
      int amt = ReadInt(reader);
      for (int i = 0; i < amt; i++)
      {
        list.Add(func(reader));
      }
    }

    private static void ReadFrameSettings(StreamReader reader)
    {
      ReadColor(reader);
    }

    private static Enemy ReadEnemy(StreamReader reader)
    {
      // Nine lines in order: type name, enabled flag, X, Y, rotation, scale width, scale height,
      // blend color, animation name.
      Enemy toRet = Enemy.GetInstance(false);
      toRet.TypeID = TextureInfo.GetObjectID(ReadString(reader));
      toRet.Enabled = ReadBool(reader);
      toRet.Position = ReadPoint(reader);
      toRet.Rotation = ReadFloat(reader);
      toRet.Scaling = ReadSize(reader);
      toRet.Blend = ReadColor(reader);
      toRet.AnimationID = TextureInfo.GetAnimationID(ReadString(reader));

      // Mark the Enemy type plus animation as required for this file
      if (!CurrentLevel.RequiredAnimations.ContainsKey(toRet.TypeID))
      {
        CurrentLevel.RequiredAnimations[toRet.TypeID] = new HashSet<byte>();
      }
      // The set keeps one copy per animation, so many enemies sharing an animation record it once.
      CurrentLevel.RequiredAnimations[toRet.TypeID].Add(toRet.AnimationID);
      return toRet;
    }

    private static Bullet ReadBullet(StreamReader reader)
    {
      Bullet toRet = Bullet.GetInstance(false);
      // Ten lines: type name, X, Y, rotation, scale width, scale height, blend color, animation
      // name, frame, radius.
      toRet.TypeID = TextureInfo.GetObjectID(ReadString(reader));
      toRet.Position = ReadPoint(reader);
      toRet.Rotation = ReadFloat(reader);
      toRet.Scaling = ReadSize(reader);
      toRet.Blend = ReadColor(reader);
      toRet.AnimationID = TextureInfo.GetAnimationID(ReadString(reader));
      toRet.Frame = ReadFloat(reader);
      toRet.Radius = ReadFloat(reader);

      // Mark the Bullet type plus animation as required for this file
      if (!CurrentLevel.RequiredAnimations.ContainsKey(toRet.TypeID))
      {
        CurrentLevel.RequiredAnimations[toRet.TypeID] = new HashSet<byte>();
      }
      CurrentLevel.RequiredAnimations[toRet.TypeID].Add(toRet.AnimationID);
      return toRet;
    }

    private static Sprite ReadSprite(StreamReader reader)
    {
      Sprite toRet = Sprite.GetInstance(false);
      // Ten lines like a bullet, but with layer after the position and no radius.
      toRet.TypeID = TextureInfo.GetObjectID(ReadString(reader));
      toRet.Position = ReadPoint(reader);
      toRet.Layer = ReadFloat(reader);
      toRet.Rotation = ReadFloat(reader);
      toRet.Scaling = ReadSize(reader);
      toRet.Blend = ReadColor(reader);
      toRet.AnimationID = TextureInfo.GetAnimationID(ReadString(reader));
      toRet.Frame = ReadFloat(reader);

      // Mark the Sprite type plus animation as required for this file
      if (!CurrentLevel.RequiredAnimations.ContainsKey(toRet.TypeID))
      {
        CurrentLevel.RequiredAnimations[toRet.TypeID] = new HashSet<byte>();
      }
      CurrentLevel.RequiredAnimations[toRet.TypeID].Add(toRet.AnimationID);
      return toRet;
    }
    private static Overlay ReadOverlay(StreamReader reader)
    {
      Overlay toRet = Overlay.GetInstance(false);
      toRet.TypeID = TextureInfo.GetObjectID(ReadString(reader));
      toRet.Position = ReadPoint(reader);
      toRet.Layer = ReadFloat(reader);
      float lineLayer = ReadFloat(reader);
      toRet.Scaling = ReadSize(reader);
      // The extra layer line is kept only for its sign: a negative value negates the width, so
      // lineLayer -1 with scaling 2, 3 gives -2, 3.
      if (lineLayer < 0) toRet.Scaling = new SizeF(-toRet.Scaling.Width, toRet.Scaling.Height);
      toRet.Blend = ReadColor(reader);
      toRet.AnimationID = TextureInfo.GetAnimationID(ReadString(reader));

      // Mark the Overlay type plus animation as required for this file
      if (!CurrentLevel.RequiredAnimations.ContainsKey(toRet.TypeID))
      {
        CurrentLevel.RequiredAnimations[toRet.TypeID] = new HashSet<byte>();
      }
      CurrentLevel.RequiredAnimations[toRet.TypeID].Add(toRet.AnimationID);
      return toRet;
    }
    private static FrameGraph ReadGraph(StreamReader reader)
    {
      int frameType = ReadInt(reader);
      // -1 ends the frame section; any other value is otherwise ignored, and the four lists follow
      // in the order enemies, bullets, sprites, overlays.
      if (frameType == -1) { return null; }
      FrameGraph fg = FrameGraph.GetInstance(false);
      ReadList<Enemy>(reader, ReadEnemy, fg.Enemies);
      ReadList<Bullet>(reader, ReadBullet, fg.Bullets);
      ReadList<Sprite>(reader, ReadSprite, fg.Sprites);
      ReadList<Overlay>(reader, ReadOverlay, fg.Overlays);
      return fg;
    }

    private static Event ReadEvent(StreamReader reader)
    {
      Event toRet = new Event();
      // The cast to ushort keeps the low 16 bits, so frames are expected in 0 to 65535.
      toRet.Frame = (ushort)ReadInt(reader);
      ReadList<string>(reader, ReadString, toRet.Params);
      return toRet;
    }

    private static LevelHeader ReadHeader(StreamReader reader)
    {
      LevelHeader toRet = new LevelHeader();
      toRet.BGM = ReadString(reader);
      ReadList<float>(reader, ReadFloat, toRet.Rails);
      toRet.InitialRail = ReadInt(reader);

      string charName = ReadString(reader);
      // The literal "none" means the level has no character and stores -1 with no required
      // animations.
      if (charName == "none")
      {
        toRet.CharacterID = -1;
      }
      else
      {
        toRet.CharacterID = (short)TextureInfo.GetObjectID(charName);
        // Mark the character type plus animation as required for this file
        if (!CurrentLevel.RequiredAnimations.ContainsKey((ushort)toRet.CharacterID))
        {
          CurrentLevel.RequiredAnimations[(ushort)toRet.CharacterID] = new HashSet<byte>();
        }
        // A character always needs the straight, left and right animations, whatever the level
        // file lists elsewhere.
        CurrentLevel.RequiredAnimations[(ushort)toRet.CharacterID].Add(TextureInfo.GetAnimationID("straight"));
        CurrentLevel.RequiredAnimations[(ushort)toRet.CharacterID].Add(TextureInfo.GetAnimationID("left"));
        CurrentLevel.RequiredAnimations[(ushort)toRet.CharacterID].Add(TextureInfo.GetAnimationID("right"));
      }
      
      return toRet;
    }

    private static LevelFooter ReadFooter(StreamReader reader)
    {
      LevelFooter toRet = new LevelFooter();
      ReadList<Event>(reader, ReadEvent, toRet.Events);
      // Sorts by ascending frame; the subtraction cannot overflow because both frames are ushorts,
      // but List.Sort is unstable, so events on the same frame may not keep file order.
      toRet.Events.Sort((x, y) => { return x.Frame - y.Frame; });
      return toRet;
    }
    public static LevelData FromStream(Stream stream)
    {
      currentLine = 0;
      LevelData level = new LevelData();
      FrameGraph fgraph = null;
      CurrentLevel = level;
      // StreamReader detects the encoding, defaulting to UTF-8, and disposing it closes the passed
      // stream.
      using (StreamReader reader = new StreamReader(stream))
      {
        level.Header = ReadHeader(reader);
        while ((fgraph = ReadGraph(reader)) != null)
        {
          level.Frames.Add(fgraph);
        }
        level.Footer = ReadFooter(reader);
      }
      CurrentLevel = null;
      return level;
    }
  }
}
