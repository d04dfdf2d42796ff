/*
 * Frame-based playback control: play, pause, seek to a frame, query state.
 */
namespace Miko2.Interfaces
{
    public interface ITimingProvider
    {
        void Play();

        void Pause();

        void Seek(int frame);

        int CurrentFrame { get; }

        bool IsPlaying { get; }
    }
}
