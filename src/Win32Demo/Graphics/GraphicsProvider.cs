/*
 * Owns the Direct3D 9 device for the demo. The constructor fixes the back buffer size and
 * windowing from the chosen window mode. Initialize builds presentation parameters from the
 * adapter's capabilities and creates the device and scene drawer, and Draw clears and renders each
 * frame. Device loss is tracked in CurrentDeviceState: Draw sets it to JustLost, and the caller
 * advances it through OnJustLost, OnLost and OnRegained back to Acquired. Textures are created in
 * the default pool, so they must be released before the device can be reset.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Miko2.Win32Demo.Game;
using SharpDX.Direct3D9;
using Color = SharpDX.Color;

namespace Miko2.Win32Demo.Graphics
{
	public class GraphicsProvider
	{
		private Settings settings { get; set; }

		private SharpDX.Direct3D9.Direct3D Direct3D { get; set; }
		private SharpDX.Direct3D9.Device RenderDevice { get; set; }
		private CreateFlags VertexProcessingMode { get; set; }
		private SharpDX.Direct3D9.Format DeviceFormat { get; set; }

		private DisplayMode DisplayMode { get; set; }

		private SceneDrawer SceneDrawer { get; set; }

		private int BackgroundColor { get; set; }
		private PresentParameters PresentationParameters { get; set; }

		public enum DeviceLostState
		{
			Acquired,
			JustLost,
			Lost,
			Regained
		}

		public DeviceLostState CurrentDeviceState { get; set; }

		public GraphicsProvider(Settings settings)
		{
			this.BackgroundColor = Util.UtilMath.GetColor256(255, 0, 0, 0);

			this.settings = settings;

			this.Direct3D = new Direct3D();
			if (this.Direct3D == null)
			{
				throw new Exception("Could not initialize Direct3D 9");
			}

			// The adapter's current mode supplies the full-screen size and refresh rate.
			this.DisplayMode = this.Direct3D.GetAdapterDisplayMode(0);

			// Overwrites size, windowing and VSync in the shared settings, which later feed the
			// presentation parameters. Windowed modes use 960x720 or 1280x720 without VSync; full
			// screen uses the desktop size with VSync and hides the cursor.
			switch (settings.WindowMode)
			{
				case Settings.WindowModeType.Square:
					settings.Windowed = true;
					settings.DeviceWidth = 960;
					settings.DeviceHeight = 720;
					settings.VSync = false;
					break;
				case Settings.WindowModeType.Wide:
					settings.Windowed = true;
					settings.DeviceWidth = 1280;
					settings.DeviceHeight = 720;
					settings.VSync = false;
					break;
				case Settings.WindowModeType.FullScreen:
					settings.Windowed = false;
					settings.DeviceWidth = DisplayMode.Width;
					settings.DeviceHeight = DisplayMode.Height;
					settings.VSync = true;
					Cursor.Hide();
					break;
			}
		}

		public void Initialize(Control mainWindow)
		{
			var deviceType = SharpDX.Direct3D9.DeviceType.Hardware;

			var deviceCaps = Direct3D.GetDeviceCaps(0, deviceType);

			// Built first because it also chooses VertexProcessingMode, which the device creation
			// below reads.
			this.PresentationParameters = this.BuildPresentationParameters(
				deviceType,
				deviceCaps,
				mainWindow.Handle,
				settings.DeviceWidth,
				settings.DeviceHeight,
				settings.Windowed,
				settings.VSync);

			this.RenderDevice = new SharpDX.Direct3D9.Device(
				this.Direct3D,
				0,
				deviceType,
				mainWindow.Handle,
				VertexProcessingMode | CreateFlags.Multithreaded,
				this.PresentationParameters);

			this.SceneDrawer = new SceneDrawer(this.RenderDevice);
			this.SceneDrawer.Initialize();

			this.CurrentDeviceState = DeviceLostState.Acquired;
		}

		private PresentParameters BuildPresentationParameters(
			SharpDX.Direct3D9.DeviceType deviceType,
			Capabilities deviceCaps,
			System.IntPtr windowHandle,
			int width,
			int height,
			bool windowed,
			bool vSync)
		{
			PresentParameters presentParams = new PresentParameters();

			// Hardware vertex processing is used only if the adapter reports hardware transform
			// and lighting.
			if ((deviceCaps.DeviceCaps & DeviceCaps.HWTransformAndLight) != 0)
			{
				this.VertexProcessingMode = CreateFlags.HardwareVertexProcessing;
			}
			else
			{
				this.VertexProcessingMode = CreateFlags.SoftwareVertexProcessing;
			}

			this.DeviceFormat = SharpDX.Direct3D9.Format.X8R8G8B8;

			// Depth formats are tried in the order D24S8, D24X8, D16, and the first one the
			// adapter accepts with the X8R8G8B8 back buffer is used. If none is accepted, this
			// throws.
			if (this.Direct3D.CheckDeviceFormat(
				0,
				deviceType,
				this.DeviceFormat,
				Usage.DepthStencil,
				SharpDX.Direct3D9.ResourceType.Surface,
				SharpDX.Direct3D9.Format.D24S8))
			{
				presentParams.AutoDepthStencilFormat = SharpDX.Direct3D9.Format.D24S8;
			}
			else if (this.Direct3D.CheckDeviceFormat(
				0,
				deviceType,
				this.DeviceFormat,
				SharpDX.Direct3D9.Usage.DepthStencil,
				SharpDX.Direct3D9.ResourceType.Surface,
				SharpDX.Direct3D9.Format.D24X8))
			{
				presentParams.AutoDepthStencilFormat = SharpDX.Direct3D9.Format.D24X8;
			}
			else if (this.Direct3D.CheckDeviceFormat(
				0,
				deviceType,
				this.DeviceFormat,
				SharpDX.Direct3D9.Usage.DepthStencil,
				SharpDX.Direct3D9.ResourceType.Surface,
				SharpDX.Direct3D9.Format.D16))
			{
				presentParams.AutoDepthStencilFormat = SharpDX.Direct3D9.Format.D16;
			}
			else
			{
				throw new Exception("Could not find an adequate depth stencil format");
			}

			presentParams.Windowed = windowed;
			presentParams.SwapEffect = SharpDX.Direct3D9.SwapEffect.Discard;
			presentParams.BackBufferFormat = this.DeviceFormat;
			presentParams.BackBufferWidth = width;
			presentParams.BackBufferHeight = height;
			presentParams.BackBufferCount = 1;
			if (this.Direct3D.CheckDeviceMultisampleType(
				0,
				deviceType,
				this.DeviceFormat,
				windowed,
				MultisampleType.None))
			{
				presentParams.MultiSampleType = MultisampleType.None;
			}
			else
			{
				throw new Exception("Could not find an adequate multisample type");
			}
			presentParams.MultiSampleQuality = 0;
			presentParams.DeviceWindowHandle = windowHandle;

			// This coding assumes the default refresh rate is supported 
			presentParams.FullScreenRefreshRateInHz = (windowed)
				? 0
				: DisplayMode.RefreshRate;

			presentParams.EnableAutoDepthStencil = true;

			presentParams.PresentationInterval = PresentInterval.Default;

			// Requests one vertical blank per present with VSync, or immediate presentation
			// without it, each only if the adapter reports support. Otherwise the default interval
			// stays.
			if (vSync)
			{
				if ((deviceCaps.PresentationIntervals & PresentInterval.One) != 0)
				{
					presentParams.PresentationInterval = PresentInterval.One;
				}
			}
			else
			{
				if ((deviceCaps.PresentationIntervals & PresentInterval.Immediate) != 0)
				{
					presentParams.PresentationInterval = PresentInterval.Immediate;
				}
			}


			return presentParams;
		}

		public void OnJustLost()
		{
			this.CurrentDeviceState = DeviceLostState.Lost;

			// The drawer's resources are released here, before any reset attempt.
			this.SceneDrawer.Release();
		}

		public void OnLost()
		{
			// Reset is attempted only once the device reports that it can be reset. While it is
			// still lost this returns, and GameLoop calls it again next frame.
			if (this.RenderDevice.TestCooperativeLevel() == SharpDX.Direct3D9.ResultCode.DeviceNotReset)
			{
				try
				{
					this.RenderDevice.Reset(this.PresentationParameters);
					
					this.SceneDrawer.Initialize();

					this.CurrentDeviceState = DeviceLostState.Regained;
				}
				catch (SharpDX.SharpDXException e)
				{
					// If the device is lost again during Reset, the state stays Lost so the next
					// frame retries. Any other failure is rethrown.
					if (e.ResultCode != SharpDX.Direct3D9.ResultCode.DeviceLost)
					{
						throw e;
					}
				}
			}
		}

		public void OnRegained()
		{
			this.CurrentDeviceState = DeviceLostState.Acquired;
		}

		public void Draw(global::Miko2.Game.DrawList drawList, System.Collections.Generic.Dictionary<string, object> resources)
		{
			try
			{
				this.RenderDevice.Clear(ClearFlags.Target | ClearFlags.ZBuffer, Color.FromBgra(this.BackgroundColor), 1, 0);

				this.SceneDrawer.Draw(drawList, resources);
			}
			catch (SharpDX.SharpDXException e)
			{
				if (e.ResultCode != SharpDX.Direct3D9.ResultCode.DeviceLost)
				{
					throw e;
				}

				// Only device loss is absorbed here. The frame is dropped and GameLoop starts
				// recovery on the next frame.
				this.CurrentDeviceState = DeviceLostState.JustLost;
			}
		}

		public void Release()
		{
			this.SceneDrawer.Release();
			this.RenderDevice.Dispose();
			this.Direct3D.Dispose();
		}

		public SharpDX.Direct3D9.Texture LoadTexture(byte[] buffer)
		{
			// Default-pool textures do not survive a device reset, so GameManager disposes them on
			// loss and reads them again after recovery.
			return SharpDX.Direct3D9.Texture.FromMemory(this.RenderDevice, buffer, Usage.None, Pool.Default);
		}
	}
}
