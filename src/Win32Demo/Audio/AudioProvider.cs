/*
 * Plays game audio through XAudio2. While a stream plays, its Data holds a list of AudioEntry
 * buffer and voice pairs, and AudioStreams lists the streams being tracked. PlayAudio adds one
 * voice per call, while StopAudio and Update destroy voices and dispose their buffers; Update must
 * run each cycle to release sounds that have finished. Background music is handled on its own:
 * PrepareBGM registers it silently, PlayBGM starts it from PlayOffset, SeekBGM moves that offset
 * by dropping its voices, and GetBGMPosition adds the voice's played samples to the offset.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SharpDX.XAudio2;
using SharpDX.Multimedia;
using SharpDX.IO;
using SharpDX;
using Miko2.Core.Audio;
using Miko2.Util;

namespace Miko2.Win32Demo.Audio
{
	public class AudioProvider
	{
		/// <summary>
		/// Created for the sole purpose of multiple single source playing amongst multiple buffers
		/// </summary>
		private class AudioEntry
		{
			/// <summary>
			/// A stream gets one entry per PlayAudio call, so repeated calls play overlapping
			/// copies of the same sound.
			/// </summary>
			public AudioBuffer audioBuffer;
			public SourceVoice sourceVoice;

			public AudioEntry()
			{
				audioBuffer = null;
				sourceVoice = null;
			}
		}

		private XAudio2 XAudio2Device { get; set; }
		private MasteringVoice MasteringVoice { get; set; }
		private List<AudioStream> AudioStreams { get; set; }
		private AudioStream BGMStream { get; set; }
		/// <summary>
		/// The voice of the first BGM entry, or null when no BGM is prepared or it has no live
		/// voice, as after PrepareBGM or SeekBGM.
		/// </summary>
		private SourceVoice BGMSourceVoice
		{
			get
			{
				if (BGMStream != null)
				{
					List<AudioEntry> entries = BGMStream.Data as List<AudioEntry>;
					if (entries != null)
					{
						foreach (AudioEntry entry in entries)
						{
							// This 'foreach' is only written this way to get the first result
							return entry.sourceVoice;
						}
					}
				}
				return null;
			}
		}
		public AudioStream TransientStream { get; private set; }
		public string CurrentTransientName { get; set; }
		private AudioStream VoiceStream { get; set; }
		public string BGMFilename { get; private set; }
		private int PlayOffset { get; set; }
		private bool Paused { get; set; }
		/// <summary>
		/// False between PrepareBGM and PlayBGM and after PauseBGM; SetPause and Update check it so
		/// that unpausing does not start music that was never started.
		/// </summary>
		private bool BGMPlaying { get; set; }

		/// <summary>
		/// Wraps the whole byte array in a read-only DataStream marked as end of stream; the stream
		/// is disposed together with the voice that plays it.
		/// </summary>
		private static AudioBuffer CreateAudioBuffer(byte[] rawData)
		{
			AudioBuffer output = new AudioBuffer();
            output.AudioBytes = rawData.Length;
			output.Flags = BufferFlags.EndOfStream;
			output.Stream = DataStream.Create<byte>(rawData, true, false);
			return output;
		}

		public AudioProvider()
		{
			XAudio2Device = new XAudio2();
			MasteringVoice = new MasteringVoice(XAudio2Device);
			BGMFilename = "";
			PlayOffset = 0;
			AudioStreams = new List<AudioStream>();
			BGMStream = null;
			TransientStream = null;
			CurrentTransientName = "";
			VoiceStream = null;
			Paused = false;
			BGMPlaying = false;
		}

		public void SetPause(bool paused)
		{
			if (paused == Paused)
			{
				return;
			}

			if (paused)
			{
				foreach (AudioStream stream in AudioStreams)
				{
					List<AudioEntry> entries = stream.Data as List<AudioEntry>;
					if (entries != null)
					{
						foreach (AudioEntry entry in entries)
						{
							entry.sourceVoice.Stop();
						}
					}
				}
			}
			else
			{
				foreach (AudioStream stream in AudioStreams)
				{
					// Checks whether BGM is currently allowed to play
					// Required for stage intro when BGM shouldn't play until much later
					if (stream != BGMStream || BGMPlaying)
					{
						List<AudioEntry> entries = stream.Data as List<AudioEntry>;
						if (entries != null)
						{
							foreach (AudioEntry entry in entries)
							{
								entry.sourceVoice.Start();
							}
						}
					}
				}
			}
			Paused = paused;
		}

		public void SetVoiceStream(AudioStream voiceStream)
		{
			// Up to one voice stream at a time
			if(voiceStream == VoiceStream)
			{
				return;
			}
			// The previous voice stream is stopped before the new one starts; passing null just
			// stops it.
			if (VoiceStream != null)
			{
				StopAudio(VoiceStream);
			}
			if (voiceStream != null)
			{
				PlayAudio(voiceStream);
			}
			VoiceStream = voiceStream;
		}

		public void PrepareBGM(AudioStream audioStream)
		{
			BGMStream = audioStream;
			// An empty list means no voice exists yet, so BGMSourceVoice stays null until PlayBGM
			// creates one.
			BGMStream.Data = new List<AudioEntry>();
			BGMPlaying = false;
			AudioStreams.Add(BGMStream);
		}

		public void PlayAudio(AudioStream audioStream)
		{
			// A null Data means the stream is not playing; creating the list also makes
			// ApplyBGFXCommand treat the stream as started.
			List<AudioEntry> entries = audioStream.Data as List<AudioEntry>;
			if (entries == null)
			{
				entries = new List<AudioEntry>();
				audioStream.Data = entries;
			}
			
			if (!AudioStreams.Contains(audioStream))
			{
				AudioStreams.Add(audioStream);
			}

			byte[] buffer = audioStream.IntermediateBuffer as byte[];

			AudioEntry entry = new AudioEntry();

			// Resume from opening position
			int startingSample = 0;
			// Play until ending position
			int sampleCount = 0;
			// For BGM, a PlayOffset of 88200 at 44100 Hz starts two seconds in. For a transient
			// with startTime 1.5, endTime 2.0, 44100 Hz and SampleCount 441000, playback begins at
			// 66150 with length 441000 - 154350 = 286650. Other streams keep a length of 0, which
			// plays to the end of the buffer.
			if (audioStream == BGMStream)
			{
				startingSample = PlayOffset;
			}
			else if (audioStream == TransientStream && audioStream.Transient != null)
			{
				startingSample = (int)(audioStream.Transient.startTime * audioStream.SamplingRate);
				sampleCount = audioStream.SampleCount - (int)((audioStream.Transient.endTime + audioStream.Transient.startTime) * audioStream.SamplingRate);
			}

			entry.audioBuffer = CreateAudioBuffer(buffer);
			entry.audioBuffer.LoopBegin = 0;
			// Looping streams repeat without end; a LoopLength of 0 makes XAudio2 loop the whole
			// buffer.
			entry.audioBuffer.LoopCount = audioStream.Loop ? AudioBuffer.LoopInfinite : 0;
			entry.audioBuffer.LoopLength = 0;
			entry.audioBuffer.PlayBegin = startingSample;
			entry.audioBuffer.PlayLength = sampleCount;

			// A separate multiple channel source voice is needed for DSP, 1 channel voice is always the center of the 'sound stage'
			WaveFormat waveFormat = new WaveFormat(audioStream.SamplingRate, audioStream.BitDepth, audioStream.Channels);
			entry.sourceVoice = new SourceVoice(XAudio2Device, waveFormat);
			entry.sourceVoice.SubmitSourceBuffer(entry.audioBuffer, null);
			// Streams whose names contain any of these substrings play at 2.8 times volume.
			if (audioStream.Name.Contains("voice") || audioStream.Name.Contains("kaede") || audioStream.Name.Contains("sanae") || audioStream.Name.Contains("yuu"))
			{
				// Artificial amplification for voices
				entry.sourceVoice.SetVolume(2.8f);
			}
			entry.sourceVoice.Start();

			entries.Add(entry);
		}

		public void StopAudio(AudioStream audioStream)
		{
			List<AudioEntry> entries = audioStream.Data as List<AudioEntry>;
			if (entries != null)
			{
				foreach (AudioEntry entry in entries)
				{
					// The voice is destroyed before its buffer's stream is disposed, so nothing is
					// still reading that stream.
					entry.sourceVoice.DestroyVoice();
					entry.audioBuffer.Stream.Dispose();
				}
			}
			// Stopping the BGM forgets it and resets the offset, so PlayBGM does nothing until
			// PrepareBGM runs again.
			if (audioStream == BGMStream)
			{
				BGMStream = null;
				PlayOffset = 0;
			}
			if (audioStream == TransientStream)
			{
				TransientStream = null;
				CurrentTransientName = "";
			}
			audioStream.Data = null;
			AudioStreams.Remove(audioStream);
		}

		/// <summary>
		/// Useful for debugging
		/// </summary>
		public void PlayBGM()
		{
			if(BGMStream == null)
			{
				return;
			}
			// With no live voice, a new one is built starting at PlayOffset; otherwise the stopped
			// voice resumes where it left off.
			SourceVoice sourceVoice = BGMSourceVoice;
			if (sourceVoice == null)
			{
				PlayAudio(BGMStream);
			}
			else
			{
				sourceVoice.Start();
			}
			BGMPlaying = true;
		}

		/// <summary>
		/// Useful for debugging
		/// </summary>
		public void PauseBGM()
		{
			SourceVoice sourceVoice = BGMSourceVoice;
			if (sourceVoice == null)
			{
				return;
			}
			sourceVoice.Stop();
			BGMPlaying = false;
		}

		/// <summary>
		/// Useful for jumping to next player death
		/// </summary>
		public void SeekBGM(int sample)
		{
			if (BGMStream == null)
			{
				return;
			}
			List<AudioEntry> entries = BGMStream.Data as List<AudioEntry>;
			if (entries != null)
			{
				foreach (AudioEntry entry in entries)
				{
					entry.sourceVoice.DestroyVoice();
					entry.audioBuffer.Stream.Dispose();
				}
				// The list is kept but emptied, so the next PlayBGM builds a voice at the new
				// offset; BGMPlaying is left unchanged.
				entries.Clear();
			}
			PlayOffset = sample;
		}

		public int GetBGMPosition()
		{
			SourceVoice sourceVoice = BGMSourceVoice;
			if (sourceVoice == null)
			{
				return PlayOffset;
			}
			// SamplesPlayed counts from the voice's own start, so after seeking to 44100 and
			// playing 22050 samples this returns 66150.
			return (int)(sourceVoice.State.SamplesPlayed) + PlayOffset;
		}

		public void ApplyBGFXCommand(AudioStream audioStream, string command)
		{
			List<AudioEntry> entries = audioStream.Data as List<AudioEntry>;

			// The first word selects the action: "start" has no effect if the stream is already
			// playing, "stop" stops it, and "volume" takes a number parsed with the invariant
			// culture so that "0.5" reads the same everywhere; any other word throws.
			string[] split = command.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			switch (split[0])
			{
				case "start":
					if(entries == null)
					{
						PlayAudio(audioStream);
					}
					break;

				case "stop":
					StopAudio(audioStream);
					break;

				case "volume":
					if(entries != null)
					{
						float volume = float.Parse(split[1], CultureInfo.InvariantCulture);
						foreach (AudioEntry entry in entries)
						{
							entry.sourceVoice.SetVolume(volume);
						}
					}
					break;

				default:
					throw new InvalidOperationException();
			}
		}

		public void SetTransientVolume(float volume)
		{
			if(TransientStream == null)
			{
				return;
			}
			List<AudioEntry> entries = TransientStream.Data as List<AudioEntry>;
			if (entries == null)
			{
				return;
			}
			foreach(AudioEntry entry in entries)
			{
				entry.sourceVoice.SetVolume(volume);
			}
		}

		public void PlayTransient(AudioStream audioStream)
		{
			// Both values are set before PlayAudio, which compares the stream with TransientStream
			// to apply the transient start and length.
			CurrentTransientName = audioStream.Name;
			TransientStream = audioStream;
			PlayAudio(audioStream);
		}

		/// <summary>
		/// Only run once per cycle
		/// </summary>
		public void Update()
		{
			// Removals are collected and applied after each loop, because changing a List during
			// its foreach throws.
			List<AudioStream> removeList = null;
			foreach (AudioStream stream in AudioStreams)
			{
				if(stream == BGMStream)
				{
					if (BGMPlaying)
					{
						SourceVoice sourceVoice = BGMSourceVoice;
						if(sourceVoice != null)
						{
							if (sourceVoice.State.BuffersQueued == 0)
							{
								// When the BGM buffer has played out, its voice is released and
								// the offset is moved to the end of the stream.
								SeekBGM(BGMStream.SampleCount);
							}
						}
					}
					continue;
				}

				List<AudioEntry> entryList = stream.Data as List<AudioEntry> ;
				if(entryList != null)
				{
					List<AudioEntry> removeEntryList = null;
					foreach (AudioEntry entry in entryList)
					{
						// A voice with no queued buffers has finished, so its voice and stream are
						// released here.
						if (entry.sourceVoice.State.BuffersQueued == 0)
						{
							if(removeEntryList == null)
							{
								removeEntryList = new List<AudioEntry>();
							}
							removeEntryList.Add(entry);
							entry.sourceVoice.DestroyVoice();
							entry.audioBuffer.Stream.Dispose();
						}
					}
					if (removeEntryList != null)
					{
						removeEntryList.ForEach(x => entryList.Remove(x));
					}

					// A stream whose last entry finished, or that had no list, is dropped from
					// AudioStreams and its Data is set to null.
					if(entryList.Count == 0)
					{
						if (removeList == null)
						{
							removeList = new List<AudioStream>();
						}
						removeList.Add(stream);
						stream.Data = null;
					}
				}
				else
				{
					if (removeList == null)
					{
						removeList = new List<AudioStream>();
					}
					removeList.Add(stream);
					stream.Data = null;
				}
			}

			if (removeList != null)
			{
				removeList.ForEach(x => AudioStreams.Remove(x));
			}
		}
	}
}
