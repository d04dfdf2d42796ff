// Stand-in for SharpDX.Direct3D9: no Direct3D 9 runtime exists here. The device keeps its
// parameters and takes draw calls without showing anything. Device loss behaves as on a real
// device: while the device's window is minimized Present fails with D3DERR_DEVICELOST, and once
// it is restored TestCooperativeLevel answers DeviceNotReset until Reset is called.
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SharpDX.Direct3D9
{
    public enum DeviceType { Hardware = 1, Reference = 2, Software = 3 }

    public enum Format { Unknown = 0, X8R8G8B8 = 22, D24S8 = 75, D24X8 = 77, D16 = 80 }

    public enum ResourceType { Surface = 1 }

    public enum MultisampleType { None = 0 }

    public enum SwapEffect { Discard = 1 }

    public enum Pool { Default = 0, Managed = 1 }

    public enum PrimitiveType { TriangleList = 4 }

    public enum RenderState { ZEnable = 7, SourceBlend = 19, DestinationBlend = 20, CullMode = 22, AlphaBlendEnable = 27, BlendOperation = 171 }

    public enum Blend { One = 2, InverseSourceAlpha = 6 }

    public enum BlendOperation { Add = 1 }

    public enum Cull { None = 1 }

    public enum DeclarationType { Float1 = 0, Float2 = 1, Float4 = 3, Unused = 17 }

    public enum DeclarationMethod { Default = 0 }

    public enum DeclarationUsage { Position = 0, TextureCoordinate = 5, Color = 10 }

    [Flags] public enum CreateFlags { None = 0, Multithreaded = 4, SoftwareVertexProcessing = 32, HardwareVertexProcessing = 64 }

    [Flags] public enum Usage { None = 0, WriteOnly = 8, DepthStencil = 2, Dynamic = 512 }

    [Flags] public enum DeviceCaps { None = 0, HWTransformAndLight = 0x10000 }

    [Flags] public enum PresentInterval { Default = 0, One = 1, Immediate = int.MinValue }

    [Flags] public enum ClearFlags { Target = 1, ZBuffer = 2 }

    [Flags] public enum LockFlags { None = 0 }

    [Flags] public enum VertexFormat { None = 0 }

    [Flags] public enum ShaderFlags { None = 0 }

    public static class ResultCode
    {
        // Registered, so SharpDXException finds their descriptions instead of asking Windows.
        public static readonly ResultDescriptor DeviceLost = new ResultDescriptor(unchecked((int)0x88760868), "Direct3D9", "D3DERR_DEVICELOST", "DeviceLost", "The device has been lost.");
        public static readonly ResultDescriptor DeviceNotReset = new ResultDescriptor(unchecked((int)0x88760869), "Direct3D9", "D3DERR_DEVICENOTRESET", "DeviceNotReset", "The device can be reset.");

        static ResultCode()
        {
            ResultDescriptor.RegisterProvider(typeof(ResultCode));
        }
    }

    public class DisplayMode
    {
        public int Width, Height, RefreshRate;
    }

    public class Capabilities
    {
        public DeviceCaps DeviceCaps;
        public PresentInterval PresentationIntervals;
    }

    public class PresentParameters
    {
        public int BackBufferWidth, BackBufferHeight, BackBufferCount, MultiSampleQuality, FullScreenRefreshRateInHz;
        public Format BackBufferFormat, AutoDepthStencilFormat;
        public MultisampleType MultiSampleType;
        public SwapEffect SwapEffect;
        public IntPtr DeviceWindowHandle;
        public bool Windowed, EnableAutoDepthStencil;
        public PresentInterval PresentationInterval;
    }

    public class Direct3D : IDisposable
    {
        public DisplayMode GetAdapterDisplayMode(int adapter)
        {
            var bounds = Screen.PrimaryScreen.Bounds;
            // Reports the primary screen's size and a fixed 60 Hz for any adapter, where Direct3D
            // 9 returns that adapter's current display mode.
            return new DisplayMode { Width = bounds.Width, Height = bounds.Height, RefreshRate = 60 };
        }

        public Capabilities GetDeviceCaps(int adapter, DeviceType deviceType)
        {
            return new Capabilities { DeviceCaps = DeviceCaps.HWTransformAndLight, PresentationIntervals = PresentInterval.One | PresentInterval.Immediate };
        }

        public bool CheckDeviceFormat(int adapter, DeviceType deviceType, Format adapterFormat, Usage usage, ResourceType resourceType, Format checkFormat)
        {
            // Every format is accepted here; Direct3D 9 answers false for a format the adapter
            // can't use as asked.
            return true;
        }

        public bool CheckDeviceMultisampleType(int adapter, DeviceType deviceType, Format surfaceFormat, bool windowed, MultisampleType multisampleType)
        {
            return true;
        }

        public void Dispose()
        {
        }
    }

    public class Device : IDisposable
    {
        private readonly IntPtr window;
        private PresentParameters parameters;
        private bool lost;

        public Device(Direct3D direct3D, int adapter, DeviceType deviceType, IntPtr controlHandle, CreateFlags createFlags, PresentParameters presentParameters)
        {
            // Only the window and parameters are kept; adapter, device type and creation flags are
            // ignored and creation cannot fail, unlike Direct3D 9, where device creation throws
            // when the device can't be made.
            window = controlHandle;
            parameters = presentParameters;
        }

        public Viewport Viewport
        {
            get { return new Viewport(0, 0, parameters.BackBufferWidth, parameters.BackBufferHeight); }
        }

        public VertexDeclaration VertexDeclaration { get; set; }

        private bool Minimized
        {
            get { return Control.FromHandle(window) is Form form && form.WindowState == FormWindowState.Minimized; }
        }

        public Result TestCooperativeLevel()
        {
            if (Minimized)
                lost = true;
            return Minimized ? ResultCode.DeviceLost : lost ? ResultCode.DeviceNotReset : Result.Ok;
        }

        public void Reset(PresentParameters presentParameters)
        {
            if (Minimized)
                throw new SharpDXException(ResultCode.DeviceLost);
            parameters = presentParameters;
            lost = false;
        }

        public void Present()
        {
            if (Minimized || lost)
            {
                lost = true;
                throw new SharpDXException(ResultCode.DeviceLost);
            }
        }

        public void Clear(ClearFlags clearFlags, Color color, float zdepth, int stencil) { }

        public void BeginScene() { }

        public void EndScene() { }

        public void SetRenderState<T>(RenderState state, T value) { }

        public void SetStreamSource(int streamNumber, VertexBuffer streamData, int offsetInBytes, int stride) { }

        public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount) { }

        public void Dispose() { }
    }

    public class VertexBuffer : IDisposable
    {
        private IntPtr memory;
        private readonly int size;

        public VertexBuffer(Device device, int sizeInBytes, Usage usage, VertexFormat format, Pool pool)
        {
            size = sizeInBytes;
            memory = Marshal.AllocHGlobal(sizeInBytes);
        }

        public DataStream Lock(int offsetToLock, int sizeToLock, LockFlags lockFlags)
        {
            return new DataStream(memory + offsetToLock, (sizeToLock == 0 ? size : sizeToLock) - offsetToLock, true, true);
        }

        public void Unlock() { }

        public void Dispose()
        {
            if (memory != IntPtr.Zero)
                Marshal.FreeHGlobal(memory);
            memory = IntPtr.Zero;
        }
    }

    public struct VertexElement
    {
        public static readonly VertexElement VertexDeclarationEnd = new VertexElement(255, 0, DeclarationType.Unused, DeclarationMethod.Default, DeclarationUsage.Position, 0);

        public short Stream, Offset;
        public DeclarationType Type;
        public DeclarationMethod Method;
        public DeclarationUsage Usage;
        public byte UsageIndex;

        public VertexElement(short stream, short offset, DeclarationType type, DeclarationMethod method, DeclarationUsage usage, byte usageIndex)
        {
            Stream = stream;
            Offset = offset;
            Type = type;
            Method = method;
            Usage = usage;
            UsageIndex = usageIndex;
        }
    }

    public class VertexDeclaration : IDisposable
    {
        public VertexElement[] Elements { get; private set; }

        public VertexDeclaration(Device device, VertexElement[] elements)
        {
            Elements = elements;
        }

        public void Dispose() { }
    }

    public class BaseTexture : IDisposable
    {
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }

    public class Texture : BaseTexture
    {
        public byte[] Bytes { get; private set; }

        public static Texture FromMemory(Device device, byte[] buffer, Usage usage, Pool pool)
        {
            // The bytes are kept as given and not decoded, so data Direct3D 9 would reject as an
            // image still loads here.
            return new Texture { Bytes = buffer };
        }
    }

    public class EffectHandle : IDisposable
    {
        public string Name { get; private set; }

        public static implicit operator EffectHandle(string name)
        {
            return new EffectHandle { Name = name };
        }

        public void Dispose() { }
    }

    public class Effect : IDisposable
    {
        public string Source { get; private set; }

        public EffectHandle Technique { get; set; }

        public static Effect FromString(Device device, string sourceData, ShaderFlags flags)
        {
            // The source is stored uncompiled, so shader errors that make the real
            // Effect.FromString throw go unnoticed.
            return new Effect { Source = sourceData };
        }

        public EffectHandle GetTechnique(int index)
        {
            return new EffectHandle();
        }

        public EffectHandle GetParameter(EffectHandle parameter, string name)
        {
            return name;
        }

        public void SetValue<T>(EffectHandle parameter, T value) { }

        public void SetTexture(EffectHandle parameter, BaseTexture texture) { }

        public int Begin()
        {
            // Always one pass, where the real Begin returns the current technique's pass count.
            return 1;
        }

        public void BeginPass(int pass) { }

        public void EndPass() { }

        public void End() { }

        public void Dispose() { }
    }
}
