/*
 * Frame clock driven by a Stopwatch at 60 frames per second. CurrentFrame is BaseFrame plus the
 * elapsed frames, so base 120 after 1.5 seconds reads 210. Pause folds the elapsed frames into
 * BaseFrame and resets the watch, so a later Play resumes from that frame.
 */
using System.Diagnostics;
using Miko2.Interfaces;

namespace Miko2.Win32Demo.Timing
{
    class RealtimeTimingProvider : ITimingProvider
    {
        private Stopwatch Stopwatch;
        private int BaseFrame;

        public RealtimeTimingProvider()
        {
            Stopwatch = new Stopwatch();
            BaseFrame = 0;
            IsPlaying = false;
        }

        public void Play()
        {
            Stopwatch.Reset();
            Stopwatch.Start();
            IsPlaying = true;
        }

        public void Pause()
        {
            Stopwatch.Stop();
            BaseFrame = CurrentFrame;
            Stopwatch.Reset();
            IsPlaying = false;
        }

        /// <summary>
        /// Replaces the base frame after pausing and restarts the watch only if it was already
        /// running.
        /// </summary>
        public void Seek(int frame)
        {
            var running = Stopwatch.IsRunning;
            Pause();
            BaseFrame = frame;
            IsPlaying = false;
            if (running)
                Stopwatch.Start();
        }

        public int CurrentFrame { get { return BaseFrame + (int)(Stopwatch.Elapsed.TotalSeconds * 60); } }
        public bool IsPlaying { get; private set; }
    }
}
