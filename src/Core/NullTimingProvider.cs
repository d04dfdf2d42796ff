/*
 * Timing source that never advances: Play, Pause and Seek do nothing, CurrentFrame is always 0 and
 * IsPlaying stays false.
 */
using Miko2.Interfaces;

namespace Miko2.Core
{
    public class NullTimingProvider : ITimingProvider
    {
        public NullTimingProvider()
        {
            IsPlaying = false;
        }

        public void Play()
        {
        }

        public void Pause()
        {
        }

        public void Seek(int frame)
        {
        }

        public int CurrentFrame { get { return 0; } }

        public bool IsPlaying { get; private set; }
    }
}
