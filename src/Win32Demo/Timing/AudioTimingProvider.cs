/*
 * Reports playback time in frames by converting BGM positions at 60 frames per 44100 position
 * units, using integer division.
 */
using Miko2.Win32Demo.Audio;

namespace Miko2.Win32Demo.Timing {
  public class AudioTimingProvider : Miko2.Interfaces.ITimingProvider {
    public AudioProvider Audio { get; private set; }
    public AudioTimingProvider(AudioProvider audio) {
      this.Audio = audio;
      this.IsPlaying = false;
    }
    public void Play() {
      Audio.PlayBGM();
      this.IsPlaying = true;
    }

    public void Pause() {
      Audio.PauseBGM();
      this.IsPlaying = false;
    }

    public void Seek(int frame) {
      // Example: frame 60 seeks to position 44100; seeking also marks playback as stopped.
      Audio.SeekBGM(frame * 44100 / 60);
      this.IsPlaying = false;
    }

    public int CurrentFrame {
      get {
        // Position 22050 gives frame 30; remainders are truncated.
        return Audio.GetBGMPosition() * 60 / 44100;
      }
    }
    public bool IsPlaying {
      get;
      private set;
    }
  }
}
