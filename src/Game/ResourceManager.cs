/*
 * Turns resource names into paths and loads them through the static ResourceProvider, which must
 * be set before any call. Each name gets a folder prefix and extension, so level "level1" becomes
 * Data/level1.sbw. Loaders that parse the whole file dispose the stream before returning, while
 * the texture, audio and streamed-level methods pass the open stream to the returned object and
 * leave it open.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Miko2.Util;
using Miko2.Core.Texture;
using Miko2.Core.Font;
using Miko2.Core.Audio;
using Miko2.Game.Level;

namespace Miko2.Game {
  public static class ResourceManager {
    public static Miko2.Interfaces.IResourceProvider ResourceProvider { get; set; }
    public static LevelData GetLevelData(string level) {
      int dummy;
      // The size from OpenBinaryFile is not needed when the whole stream is parsed.
      using (Stream stream = ResourceProvider.OpenBinaryFile("Data/" + level + ".sbw", out dummy)) {
        return LevelData.FromStream(stream);
      }
    }
    public static LevelData GetLevelDataStreamed(string level) {
      int dummy;
      // No using block: the streaming thread in LevelData disposes this stream when it stops.
      var stream = ResourceProvider.OpenBinaryFile("Data/" + level + ".sbw", out dummy);
      return LevelData.FromStreamStreamed(stream);
    }
    public static void GetLevelDataAsync(string level, Action<LevelData> callback) {
      // The level loads on a new foreground thread and the callback runs on that thread, not the
      // caller's.
      Thread thread = new Thread(() => {
        var levelData = GetLevelData(level);
        callback.Invoke(levelData);
      });
      thread.Start();
    }
    public static TextureData GetTextureData(string library) {
      int dummy;
      using (Stream stream = ResourceProvider.OpenBinaryFile("Data/" + library + ".tbw", out dummy)) {
        return TextureData.FromStream(stream);
      }
    }
    public static TextureStream GetTextureStream(string texture) {
      int fileSize;
      var stream = ResourceProvider.OpenBinaryFile("TexturesPre/" + texture, out fileSize);
      return new TextureStream(texture, stream, fileSize);
    }
    public static FontMapping GetFontMapping(string fontName) {
      int dummy;
      using (var stream = ResourceProvider.OpenBinaryFile("Data/" + fontName + ".txt", out dummy)) {
        using (StreamReader reader = new StreamReader(stream, Encoding.UTF8)) {
          return new FontMapping(reader.ReadToEnd());
        }
      }
    }
    public static AudioStream GetBGMStream(string bgm) {
      int fileSize;
      var stream = ResourceProvider.OpenBinaryFile("BGM/" + bgm + ".ogg", out fileSize);
      return new AudioStream(bgm, stream, fileSize);
    }
    public static AudioStream GetVoiceStream(string voice) {
      int fileSize;
      var stream = ResourceProvider.OpenBinaryFile("Voice/" + voice + ".ogg", out fileSize);
      return new AudioStream(voice, stream, fileSize);
    }
    public static AudioStream GetSFXStream(string sfx) {
      int fileSize;
      var stream = ResourceProvider.OpenBinaryFile("SFX/" + sfx + ".ogg", out fileSize);
      return new AudioStream(sfx, stream, fileSize);
    }
    public static AudioStream GetBGFXStream(string bgfx) {
      int fileSize;
      // Unlike the other audio loaders, no folder is prepended, so the caller passes the path.
      var stream = ResourceProvider.OpenBinaryFile(bgfx + ".ogg", out fileSize);
      return new AudioStream(bgfx, stream, fileSize);
    }
    public static string GetShaderProgram(string program) {
      int dummy;
      using (var stream = ResourceProvider.OpenBinaryFile("Shaders/" + program, out dummy)) {
        using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
          return reader.ReadToEnd();
      }
    }
    public static byte[] GetBytes(string path) {
      int fileSize;
      using (var stream = ResourceProvider.OpenBinaryFile(path, out fileSize)) {
        using (var reader = new BinaryReader(stream)) {
          // Reads the size reported by the provider; ReadBytes returns fewer bytes if the stream
          // ends first.
          return reader.ReadBytes(fileSize);
        }
      }
    }
  }
}
