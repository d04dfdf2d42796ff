// Stand-in for SharpDX.XAudio2: no sound device exists here, so voices play silently in real time.
// A started voice's SamplesPlayed grows with the clock at its format's sample rate and stops at the
// end of its submitted buffer unless that buffer loops forever.
using System;
using System.Diagnostics;
using SharpDX.Multimedia;

namespace SharpDX.XAudio2
{
    public class XAudio2
    {
    }

    public class MasteringVoice
    {
        public MasteringVoice(XAudio2 device)
        {
        }
    }

    [Flags]
    public enum BufferFlags
    {
        None = 0,
        EndOfStream = 64,
    }

    public class AudioBuffer
    {
        public const int LoopInfinite = 255;

        public BufferFlags Flags;
        public int AudioBytes;
        public DataStream Stream;
        public int PlayBegin;
        public int PlayLength;
        public int LoopBegin;
        public int LoopLength;
        public int LoopCount;
    }

    public struct VoiceState
    {
        public int BuffersQueued;
        public long SamplesPlayed;
    }

    public class SourceVoice
    {
        private readonly WaveFormat format;
        private readonly Stopwatch clock = new Stopwatch();
        private long length = -1;
        private bool destroyed;

        public float Volume { get; private set; } = 1f;

        public SourceVoice(XAudio2 device, WaveFormat sourceFormat)
        {
            format = sourceFormat;
        }

        public void SubmitSourceBuffer(AudioBuffer buffer, uint[] decodedXMWAPacketInfo)
        {
            long samples = buffer.PlayLength > 0 ? buffer.PlayLength : buffer.AudioBytes / format.BlockAlign - buffer.PlayBegin;
            length = buffer.LoopCount == AudioBuffer.LoopInfinite ? long.MaxValue : Math.Max(samples, 0);
        }

        public void Start()
        {
            if (!destroyed)
                clock.Start();
        }

        public void Stop()
        {
            clock.Stop();
        }

        public void SetVolume(float volume)
        {
            Volume = volume;
        }

        public void DestroyVoice()
        {
            clock.Stop();
            destroyed = true;
        }

        public VoiceState State
        {
            get
            {
                long played = (long)(clock.Elapsed.TotalSeconds * format.SampleRate);
                bool ended = destroyed || length < 0 || played >= length;
                return new VoiceState { BuffersQueued = ended ? 0 : 1, SamplesPlayed = Math.Min(played, Math.Max(length, 0)) };
            }
        }
    }
}

namespace SharpDX.XAudio2.Fx
{
    // The program names this namespace; it calls nothing in it.
    internal static class NamespaceMarker
    {
    }
}
