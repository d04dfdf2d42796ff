/*
 * Describes one audio resource as a ResourceStream. The constructor stores the name, the inner
 * stream object and the file size, and marks the stream not ready. It sets the format fields to
 * empty values (one channel, zero depth, rate and counts) with no buffers, no looping and no
 * transient range, leaving them for other code to fill in.
 */
using System;
using System.Windows.Forms;
using SharpDX;
using SharpDX.Multimedia;
using SharpDX.XAudio2;
using SharpDX.XAudio2.Fx;

namespace Miko2.Core.Audio {
    public class AudioStream : ResourceStream {

        public int BitDepth { get; set; }
        public int SamplingRate { get; set; }
        public int Channels { get; set; }
        public int SampleCount { get; set; }
        public int FrameCount { get; set; }
        public Object IntermediateBuffer { get; set; }
        public Object Data { get; set; }
        public bool Loop { get; set; }
        public int FileSize { get; set; }
        public TransientInformation Transient { get; set; }

        /// <summary>
        /// Holds a start and end time pair; the constructor copies both arguments as given, without
        /// checking their order.
        /// </summary>
        public class TransientInformation {
            public float startTime;
            public float endTime;
            public TransientInformation(float startTime, float endTime) {
                this.startTime = startTime;
                this.endTime = endTime;
            }
        }

        public AudioStream(string name, Object innerStream, int fileSize) {
            Name = name;
            Type = ResourceStreamType.Audio;
            FileSize = fileSize;
            Ready = false;
            InnerStream = innerStream;
            IntermediateBuffer = null;
            Data = null;
            Channels = 1;
            SampleCount = 0;
            FrameCount = 0;
            BitDepth = 0;
            SamplingRate = 0;
            Loop = false;
            Transient = null;
        }
    }

}
