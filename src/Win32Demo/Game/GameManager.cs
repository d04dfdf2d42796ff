/*
 * Drives the Win32 demo frame by frame. It wires the window, Direct3D graphics, audio, input and
 * timing providers into the shared game state. Each frame it reads input, starts asynchronous
 * reads for resources the state asks for, releases those the state drops, moves finished reads
 * into CurrentResources, updates the game, applies audio commands and draws. A resource sits in
 * PendingNewResources while its read is in flight and moves to CurrentResources once the
 * completion callback has set Ready. When the graphics device is lost, textures are disposed and
 * their names kept, then read again after the device is reset.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Miko2.Core;
using Miko2.Core.Audio;
using Miko2.Core.Texture;
using Miko2.Game;
using Miko2.Interfaces;
using Miko2.Win32Demo.Audio;
using Miko2.Win32Demo.Graphics;
using Miko2.Win32Demo.Input;
using Miko2.Win32Demo.Resources;
using Miko2.Win32Demo.Timing;
using SharpDX.Windows;
using ResourceManager = Miko2.Game.ResourceManager;

namespace Miko2.Win32Demo.Game
{
	public class GameManager
	{
		private MainForm MainForm { get; set; }

		private Settings Settings { get; set; }

		private GraphicsProvider Graphics { get; set; }

		private AudioProvider Audio { get; set; }

		private global::Miko2.Game.GameState GameState { get; set; }

		private IResourceProvider ResourceProvider { get; set; }

		/// <summary>
		/// Holds streams whose asynchronous read has started but that have not yet been moved into
		/// CurrentResources, keyed by resource name. Adding a name that is already here throws.
		/// </summary>
		private Dictionary<string, ResourceStream> PendingNewResources { get; set; }

		/// <summary>
		/// Holds usable resources by name: textures after upload to the device, and audio after
		/// decoding. The whole dictionary is passed to the drawer every frame.
		/// </summary>
		public Dictionary<string, object> CurrentResources { get; set; }

		private DirectInputProvider InputProvider { get; set; }

		/// <summary>
		/// Names of textures disposed on device loss, to be read again when the device is regained.
		/// </summary>
		private List<string> toReload { get; set; }

		public GameManager()
		{
			this.Settings = new Settings();

			this.ResourceProvider = new ResourceProvider();

			this.MainForm = new MainForm();
			this.Graphics = new GraphicsProvider(this.Settings);
			this.Audio = new AudioProvider();

			this.GameState = new global::Miko2.Game.GameState(this.Settings);

			this.InputProvider = new DirectInputProvider(this.Settings);

			// Level timing is taken from the audio provider, while background and menu timing use
			// real time.
			this.GameState.LevelTimingProvider = new AudioTimingProvider(this.Audio);
			this.GameState.BackgroundTimingProvider = new RealtimeTimingProvider();
			this.GameState.MenuTimingProvider = new RealtimeTimingProvider();
			this.GameState.InputProvider = this.InputProvider;

			this.CurrentResources = new Dictionary<string, object>();

			this.PendingNewResources = new Dictionary<string, ResourceStream>();

			this.toReload = new List<string>();
		}

		public void Initialize()
		{
			// The static resource manager must have its provider before GameState.Initialize runs.
			// The form must be initialized before graphics and input, because both are set up on
			// it.
			Miko2.Game.ResourceManager.ResourceProvider = this.ResourceProvider;

			this.MainForm.Initialize(this.Settings);
			this.Graphics.Initialize(this.MainForm);

			this.InputProvider.Initialize(this.MainForm);

			this.GameState.Initialize();
		}

		public void Run()
		{
			// Calls GameLoop once per message-loop iteration until the form closes.
			RenderLoop.Run(this.MainForm, this.GameLoop);
		}

		public void Release()
		{
			this.Graphics.Release();
			this.MainForm.Release();
		}

		private void UnloadTextures()
		{
			// Keys are collected first and removed after the loop, because a Dictionary cannot be
			// changed while it is being enumerated.
			var toRemove = new List<string>();
			foreach (KeyValuePair<string, object> pair in this.CurrentResources)
			{
				if (pair.Value is TextureStream)
				{
					this.UnloadTexture(pair.Value as TextureStream);
					toRemove.Add(pair.Key);
				}
			}
			foreach (string name in toRemove)
			{
				this.CurrentResources.Remove(name);
				// Recorded so that ReloadTextures can request the same names once the device is
				// back.
				this.toReload.Add(name);
			}
		}

		private void ReloadTextures()
		{
			foreach (string name in this.toReload)
			{
				var textureStream = Miko2.Game.ResourceManager.GetTextureStream(name);

				var stream = textureStream.InnerStream as System.IO.Stream;
				var buffer = new byte[textureStream.FileSize];
				// The read completes in FinishedReading, which sets Ready. FinishReadingResources
				// later uploads the bytes as a texture.
				stream.BeginRead(buffer, 0, textureStream.FileSize, FinishedReading, textureStream);
				textureStream.IntermediateBuffer = buffer;
				this.PendingNewResources.Add(name, textureStream);
			}
			this.toReload.Clear();
		}

		private void MergeTextures()
		{
			// Texture IDs are turned into names through TextureInfo, so both dictionaries stay
			// keyed by name.
			foreach (byte textureID in this.GameState.NewTextures)
			{
				var textureName = global::Miko2.Core.Texture.TextureInfo.GetTextureName(textureID);
				var textureStream = Miko2.Game.ResourceManager.GetTextureStream(textureName);

				var stream = textureStream.InnerStream as System.IO.Stream;
				var buffer = new byte[textureStream.FileSize];
				stream.BeginRead(buffer, 0, textureStream.FileSize, FinishedReading, textureStream);
				textureStream.IntermediateBuffer = buffer;
				this.PendingNewResources.Add(textureName, textureStream);
			}
			this.GameState.NewTextures.Clear();

			foreach (byte textureID in this.GameState.OldTextures)
			{
				var textureName = global::Miko2.Core.Texture.TextureInfo.GetTextureName(textureID);
				
				// The indexer throws if the texture is not in CurrentResources, for example while
				// its read is still pending.
				UnloadTexture(this.CurrentResources[textureName] as TextureStream);
				this.CurrentResources.Remove(textureName);
			}
			this.GameState.OldTextures.Clear();
		}

		private void MergeSFX()
		{
			foreach (string sfxName in this.GameState.NewSFX)
			{
				var sfxStream = ResourceManager.GetSFXStream(sfxName);

				var stream = sfxStream.InnerStream as System.IO.Stream;
				var buffer = new byte[sfxStream.FileSize];
				// The buffer must be attached before BeginRead, because the completion callback
				// decodes audio from IntermediateBuffer and may run before BeginRead returns.
				sfxStream.IntermediateBuffer = buffer;
				this.PendingNewResources.Add(sfxName, sfxStream);
				stream.BeginRead(buffer, 0, sfxStream.FileSize, FinishedReading, sfxStream);
			}
			this.GameState.NewSFX.Clear();

			foreach (string sfxName in this.GameState.OldSFX)
			{
				// A name not in CurrentResources throws here.
				this.Audio.StopAudio(this.CurrentResources[sfxName] as AudioStream);
				this.CurrentResources.Remove(sfxName);
			}
			this.GameState.OldSFX.Clear();
		}

		private void MergeVoices()
		{
			foreach (string voiceName in this.GameState.NewVoices)
			{
				var voiceStream = ResourceManager.GetVoiceStream(voiceName);

				var stream = voiceStream.InnerStream as System.IO.Stream;
				var buffer = new byte[voiceStream.FileSize];
				voiceStream.IntermediateBuffer = buffer;
				this.PendingNewResources.Add(voiceName, voiceStream);
				stream.BeginRead(buffer, 0, voiceStream.FileSize, FinishedReading, voiceStream);
			}
			this.GameState.NewVoices.Clear();

			foreach (string voiceName in this.GameState.OldVoices)
			{
				this.Audio.StopAudio(this.CurrentResources[voiceName] as AudioStream);
				this.CurrentResources.Remove(voiceName);
			}
			this.GameState.OldVoices.Clear();
		}

		private void MergeBGFX()
		{
			foreach (string bgfxName in this.GameState.NewBGFX)
			{
				var bgfxStream = ResourceManager.GetBGFXStream(bgfxName);
				// Background effects are marked to loop before their read starts, so the flag is
				// already set when they reach CurrentResources.
				bgfxStream.Loop = true;

				var stream = bgfxStream.InnerStream as System.IO.Stream;
				var buffer = new byte[bgfxStream.FileSize];
				bgfxStream.IntermediateBuffer = buffer;
				this.PendingNewResources.Add(bgfxName, bgfxStream);
				stream.BeginRead(buffer, 0, bgfxStream.FileSize, FinishedReading, bgfxStream);
			}
			this.GameState.NewBGFX.Clear();

			foreach (string bgfxName in this.GameState.OldBGFX)
			{
				this.Audio.StopAudio(this.CurrentResources[bgfxName] as AudioStream);
				this.CurrentResources.Remove(bgfxName);
			}
			this.GameState.OldBGFX.Clear();
		}

		private void UpdateBGM()
		{
			// An empty string means no request. Both fields are reset to empty each frame, so each
			// request is handled once.
			if (this.GameState.NewBGM != "")
			{
				var bgmStream = ResourceManager.GetBGMStream(this.GameState.NewBGM);

				var stream = bgmStream.InnerStream as System.IO.Stream;
				var buffer = new byte[bgmStream.FileSize];
				bgmStream.IntermediateBuffer = buffer;
				this.PendingNewResources.Add(this.GameState.NewBGM, bgmStream);
				stream.BeginRead(buffer, 0, bgmStream.FileSize, FinishedReading, bgmStream);
			}
			this.GameState.NewBGM = "";
			if (this.GameState.OldBGM != "")
			{
				// Unlike the other drop lists, a BGM that is not in CurrentResources is ignored
				// here rather than throwing.
				if (this.CurrentResources.ContainsKey(this.GameState.OldBGM))
				{
					this.Audio.StopAudio(this.CurrentResources[this.GameState.OldBGM] as AudioStream);
					this.CurrentResources.Remove(this.GameState.OldBGM);
				}
			}
			this.GameState.OldBGM = "";
		}

		private void FinishReadingResources()
		{
			List<string> toRemove = null;

			foreach (KeyValuePair<string, ResourceStream> pair in this.PendingNewResources)
			{
				// Ready is set by FinishedReading after the data is complete. Streams that are not
				// ready stay pending for a later frame.
				if (pair.Value.Ready)
				{
					var add = true;
					// The removal list is created only when something is ready, so frames with
					// nothing finished allocate nothing.
					if (toRemove == null)
					{
						toRemove = new List<string>();
					}
					switch (pair.Value.Type)
					{
						case ResourceStreamType.Texture:
							this.LoadTexture(pair.Value as TextureStream);
							break;
						case ResourceStreamType.Audio:
							var audioStream = pair.Value as AudioStream;
							// Converts to seconds, since FrameCount counts sixtieths of a second;
							// for example, 90 frames gives 1.5.
							this.GameState.AudioLengths[pair.Key] = audioStream.FrameCount / 60f;
							if (pair.Key == this.GameState.CurrentBGM)
							{
								this.Audio.PrepareBGM(audioStream);
							}
							// A transient track is kept only if it is still the one named by the
							// latest play command. One superseded while loading is not added, but
							// it still leaves the pending list.
							if (audioStream.Transient != null)
							{
								if (audioStream.Name == this.Audio.CurrentTransientName)
								{
									this.Audio.PlayTransient(audioStream);
								}
								else
								{
									add = false;
								}
							}
							break;
					}
					if (add)
					{
						this.CurrentResources.Add(pair.Key, pair.Value);
					}
					toRemove.Add(pair.Key);
				}
			}
			if (toRemove != null)
			{
				// Removal happens after enumeration, since PendingNewResources cannot change while
				// it is being iterated.
				toRemove.ForEach(x => this.PendingNewResources.Remove(x));
			}
		}

		private void UpdateAudio()
		{
			// Audio is paused whenever the level is not displayed.
			this.Audio.SetPause(!this.GameState.DisplayLevel);

			if (this.GameState.CurrentVoice == "")
			{
				this.Audio.SetVoiceStream(null);
			}
			else
			{
				// The voice must already be in CurrentResources; a name that is still loading
				// throws.
				this.Audio.SetVoiceStream(this.CurrentResources[this.GameState.CurrentVoice] as AudioStream);
			}

			foreach (var sfx in this.GameState.QueuedForPlaySFX)
			{
				this.Audio.PlayAudio(this.CurrentResources[sfx] as AudioStream);
			}
			this.GameState.QueuedForPlaySFX.Clear();

			foreach (var bgfxCommand in this.GameState.BGFXCommands)
			{
				// Splits each command into the stream name and the rest, kept whole; for example,
				// "wind fade 0.5" targets "wind" with "fade 0.5".
				var split = bgfxCommand.Split(" ".ToCharArray(), 2);
				Audio.ApplyBGFXCommand(this.CurrentResources[split[0]] as AudioStream, split[1]);
			}
			this.GameState.BGFXCommands.Clear();

			if (this.GameState.TransientBGMCommand != "")
			{
				// Commands are space-separated: "stop", "volume" with one number, or "play" with a
				// track name, two numbers for TransientInformation, and a bool for Loop. Numbers
				// are parsed with the invariant culture.
				var split = this.GameState.TransientBGMCommand.Split(" ".ToCharArray());
				var stream = this.Audio.TransientStream;
				switch (split[0])
				{
					case "stop":
						{
							// Any transient stream already held is stopped and dropped from
							// CurrentResources before the name is cleared.
							if (stream != null)
							{
								this.Audio.StopAudio(stream);
								this.CurrentResources.Remove(stream.Name);
							}
							this.Audio.CurrentTransientName = "";
							break;
						}
					case "play":
						{
							if (stream != null)
							{
								this.Audio.StopAudio(stream);
								this.CurrentResources.Remove(stream.Name);
							}
							var audioName = split[1];
							// A track that is still loading is not requested again, since adding
							// it a second time would throw on the duplicate key; named as the
							// current transient, it plays once its read finishes.
							this.Audio.CurrentTransientName = audioName;
							if (this.PendingNewResources.ContainsKey(audioName))
							{
								break;
							}

							var audioStream = ResourceManager.GetBGMStream(audioName);
							audioStream.Transient = new AudioStream.TransientInformation(float.Parse(split[2], CultureInfo.InvariantCulture), float.Parse(split[3], CultureInfo.InvariantCulture));
							audioStream.Loop = bool.Parse(split[4]);
							var s = audioStream.InnerStream as System.IO.Stream;
							var buffer = new byte[audioStream.FileSize];
							audioStream.IntermediateBuffer = buffer;
							this.PendingNewResources.Add(audioName, audioStream);
							s.BeginRead(buffer, 0, audioStream.FileSize, FinishedReading, audioStream);
							break;
						}
					case "volume":
						{
							Audio.SetTransientVolume(float.Parse(split[1], CultureInfo.InvariantCulture));
							break;
						}
					default:
						// An unknown command word throws.
						throw new System.InvalidOperationException();
				}
				this.GameState.TransientBGMCommand = "";
			}
			this.Audio.Update();
		}

		private bool HasPendingResources()
		{
			foreach (var resourceStream in this.PendingNewResources.Values)
			{
				// Transient audio does not count as pending, so the game keeps updating normally
				// while such a track loads. Any other pending read counts.
				if (resourceStream.Type != ResourceStreamType.Audio || (resourceStream as AudioStream).Transient == null)
				{
					return true;
				}
			}
			return false;
		}

		private void GameLoop()
		{
			// Device loss is handled over successive frames. Draw marks JustLost; this case
			// unloads textures and moves to Lost; OnLost retries Reset until Regained; then
			// textures are read again and the state returns to Acquired.
			switch (this.Graphics.CurrentDeviceState)
			{
				case GraphicsProvider.DeviceLostState.Acquired:
					this.NormalGameLoop();
					break;
				case GraphicsProvider.DeviceLostState.JustLost:
					// Textures are disposed here, before the state moves to Lost, so none remain
					// when OnLost resets the device.
					this.UnloadTextures();
					this.Graphics.OnJustLost();
					break;
				case GraphicsProvider.DeviceLostState.Lost:
					this.Graphics.OnLost();
					break;
				case GraphicsProvider.DeviceLostState.Regained:
					this.ReloadTextures();
					this.Graphics.OnRegained();
					break;
			}
		}

		private void NormalGameLoop()
		{
			var shouldRun = true;

			Core.Performance.PerformanceMonitor.StartMeasurement("GameLoop");

			Core.Performance.PerformanceMonitor.StartMeasurement("GameLoop.Input");
			this.InputProvider.Update();
			Core.Performance.PerformanceMonitor.EndMeasurement("GameLoop.Input");

			Core.Performance.PerformanceMonitor.StartMeasurement("GameLoop.Resources");
			this.MergeTextures();
			this.MergeSFX();
			this.MergeVoices();
			this.MergeBGFX();
			this.UpdateBGM();
			// Finishing runs after the merges in the same frame, so any read that has completed is
			// usable by the update and draw below.
			this.FinishReadingResources();
			Core.Performance.PerformanceMonitor.EndMeasurement("GameLoop.Resources");

			Core.Performance.PerformanceMonitor.StartMeasurement("GameLoop.Update");
			// The state is told whether every non-transient resource has arrived. A false result
			// closes the form after this frame is drawn.
			shouldRun = this.GameState.Update(!this.HasPendingResources());
			Core.Performance.PerformanceMonitor.EndMeasurement("GameLoop.Update");

			Core.Performance.PerformanceMonitor.StartMeasurement("GameLoop.Audio");
			this.UpdateAudio();
			Core.Performance.PerformanceMonitor.EndMeasurement("GameLoop.Audio");

			Core.Performance.PerformanceMonitor.StartMeasurement("GameLoop.Draw");
			this.Graphics.Draw(this.GameState.DrawList, this.CurrentResources);
			Core.Performance.PerformanceMonitor.EndMeasurement("GameLoop.Draw");

			Core.Performance.PerformanceMonitor.EndMeasurement("GameLoop");

			if (!shouldRun)
			{
				this.MainForm.Close();
			}
		}

		private void FinishedReading(IAsyncResult result)
		{
			// Runs when BeginRead completes, possibly on another thread. It works only on the
			// stream passed as state and signals the game loop through Ready.
			var resourceStream = result.AsyncState as ResourceStream;
			var stream = resourceStream.InnerStream as System.IO.Stream;
			stream.EndRead(result);
			stream.Close();
			resourceStream.InnerStream = null;
			if (resourceStream.Type == ResourceStreamType.Audio)
			{
				DecodeAudio(resourceStream as AudioStream);
			}

			// Ready is set last, so the game loop never sees a stream before its bytes and decoded
			// audio fields are in place.
			resourceStream.Ready = true;
		}

		private void DecodeAudio(AudioStream audioStream)
		{
			var channels = 0;
			// Replaces the compressed file bytes with decoded samples, and the format is then
			// fixed at 44100 Hz and 16 bits.
			var buffer = OggDecoder.Decode(audioStream.IntermediateBuffer as byte[], out channels);
			audioStream.IntermediateBuffer = buffer;
			audioStream.Channels = channels;
			audioStream.SamplingRate = 44100;
			audioStream.BitDepth = 16;
			// For example, 352800 bytes of stereo give 352800 / (2 * 2) = 88200 samples. Then
			// 88200 * 60 / 44100 = 120 frames, which FinishReadingResources records as 2 seconds.
			audioStream.SampleCount = buffer.Length / (audioStream.Channels * (audioStream.BitDepth / 8));
			audioStream.FrameCount = audioStream.SampleCount * 60 / audioStream.SamplingRate;
		}

		private void LoadTexture(TextureStream textureStream)
		{
			textureStream.Data = this.Graphics.LoadTexture(textureStream.IntermediateBuffer as byte[]);
			// The file bytes are dropped once the device texture exists.
			textureStream.IntermediateBuffer = null;
		}

		private void UnloadTexture(TextureStream textureStream)
		{
			(textureStream.Data as SharpDX.Direct3D9.Texture).Dispose();
			textureStream.Data = null;
		}
	}
}
