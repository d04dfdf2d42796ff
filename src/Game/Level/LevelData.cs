/*
 * Holds a parsed level and, when streamed, keeps its frame list filled from a background thread.
 * StartStreaming launches a thread that reads frames from the open reader up to a target set by
 * Preload, hands them over through newFrames, and frees frames that Preload has retired through
 * oldFrames. These lists, the target and the stop flag are guarded by streamLock. Preload blocks
 * the caller until the requested frame is present, and StopStreaming ends the thread, which then
 * disposes the reader and its stream.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;

namespace Miko2.Game.Level {

    public class LevelData {

        public LevelHeader Header { get; set; }
        public LevelFooter Footer { get; set; }
        public List<FrameGraph> Frames { get; set; }
        public Dictionary<ushort, HashSet<byte>> RequiredAnimations { get; set; }
        /// <summary>
        /// Set only in StartStreaming; stays 0 for levels loaded in full.
        /// </summary>
        public int TotalFrameCount { get; private set; }

        private Object streamLock;
        private int newMaxFrame;
        /// <summary>
        /// Index of the first frame in Frames not yet handed to oldFrames; entries below it are
        /// null.
        /// </summary>
        private int currentTail;
        private bool stopStreaming;
        private List<FrameGraph> newFrames;
        private List<FrameGraph> oldFrames;
        private Thread streamingThread;

        public LevelData() {
            Header = new LevelHeader();
            Footer = new LevelFooter();
            Frames = new List<FrameGraph>();
            RequiredAnimations = new Dictionary<ushort, HashSet<byte>>();
            TotalFrameCount = 0;
            streamingThread = null;
        }

        /// <summary>
        /// Null entries are frames already retired during streaming, so only live ones are returned
        /// with FreeInstance.
        /// </summary>
        public void Free() {
            foreach (var frame in Frames) {
                if (frame != null) {
                    FrameGraph.FreeInstance(frame);
                }
            }
            Frames.Clear();
            Enemy.RefreshInstances();
            Bullet.RefreshInstances();
            Sprite.RefreshInstances();
            Overlay.RefreshInstances();
            FrameGraph.RefreshInstances();
            GC.Collect();
        }

        public void StartStreaming(BinaryReader reader) {
            streamLock = new Object();
            TotalFrameCount = reader.ReadUInt16();
            newFrames = new List<FrameGraph>();
            oldFrames = new List<FrameGraph>();
            streamingThread = new Thread(() => {
                bool keepStreaming = true;
                List<FrameGraph> swapFrames = new List<FrameGraph>();
                List<FrameGraph> garbage = new List<FrameGraph>();
                int newDataBufferTail = 0;
                int newDataBufferSize = 0;
                while (keepStreaming) {
                    lock (streamLock) {
                        if (stopStreaming) {
                            keepStreaming = false;
                        }
                        // Frames read in the previous pass are published here, one pass late, so
                        // the reading itself happens outside the lock.
                        newDataBufferSize = newMaxFrame;
                        foreach (var newFrame in swapFrames) {
                            newFrames.Add(newFrame);
                        }
                        // Swapping lists takes the retired frames without copying and gives
                        // Preload an empty list to fill next.
                        var tmp = garbage;
                        garbage = oldFrames;
                        oldFrames = tmp;
                    }
                    swapFrames.Clear();
                    // Example: Preload(100) sets the target to 150, so frames up to index 149 are
                    // read, unless the level has fewer frames.
                    if (newDataBufferSize > TotalFrameCount) {
                        newDataBufferSize = TotalFrameCount;
                    }
                    foreach (var oldFrame in garbage) {
                        FrameGraph.FreeInstance(oldFrame);
                    }
                    garbage.Clear();
                    for (; newDataBufferTail < newDataBufferSize; newDataBufferTail++) {
                        swapFrames.Add(LevelBinaryReader.ReadFrame(reader, true));
                    }
                    Thread.Sleep(10);
                }
                // Any error while disposing is ignored so the thread still exits.
                try {
                    var stream = reader.BaseStream;
                    reader.Dispose();
                    stream.Dispose();
                } catch (Exception) { }

            });
            streamingThread.IsBackground = true;
            streamingThread.Start();
        }

        public void Preload(int baseFrameNumber) {
            if (streamLock == null) {
                return;
            }
            while (true) {
                lock (streamLock) {
                    // Asks the thread to read 50 frames past the requested one.
                    newMaxFrame = baseFrameNumber + 50;
                    foreach (var newFrame in newFrames) {
                        Frames.Add(newFrame);
                    }
                    newFrames.Clear();
                    while (currentTail < baseFrameNumber && currentTail < Frames.Count) {
                        oldFrames.Add(Frames[currentTail]);
                        // Set to null instead of removed so each frame keeps its index in Frames.
                        Frames[currentTail] = null;
                        currentTail++;
                    }
                }
                // Returns only once Frames holds an entry at baseFrameNumber, polling every
                // millisecond otherwise.
                if (Frames.Count > baseFrameNumber) {
                    break;
                }
                Thread.Sleep(1);
            }
        }

        public void StopStreaming() {
            if (streamLock == null) {
                return;
            }
            lock (streamLock) {
                stopStreaming = true;
            }
            // Join waits for the final pass, in which the thread disposes the reader and stream.
            streamingThread.Join();
        }

        public static LevelData FromStream(Stream stream) {
            return LevelBinaryReader.FromStream(stream);
        }

        public static LevelData FromStreamStreamed(Stream stream) {
            return LevelBinaryReader.FromStreamStreamed(stream);
        }
    }
}
