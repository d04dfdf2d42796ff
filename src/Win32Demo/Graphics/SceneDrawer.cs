/*
 * Each Draw copies the vertices of a whole draw list into one dynamic vertex buffer, grouping runs
 * of entries that share a texture ID into DrawCall ranges, then draws each range as a triangle
 * list with the first pass of the Basic.fx effect and presents the frame. Initialize must run
 * before Draw, since it creates the buffer, declaration, effect and projection that Draw uses;
 * Release disposes them. Each stage is timed through PerformanceMonitor under names starting with
 * "Draw".
 */
namespace Miko2.Win32Demo.Graphics
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Miko2.Core.Performance;
    using Miko2.Core.Texture;
    using Miko2.Game;
    using Miko2.Util;
    using Miko2.Win32Demo.Game;
    using SharpDX;
    using SharpDX.Direct3D9;

    /// <summary>
    /// Handles drawing to the renderer.
    /// </summary>
    public class SceneDrawer
    {
        /// <summary>
        /// Number of elements to allocate to the vertex buffer.
        /// </summary>
        private const int VertexBufferCount = 1048576;

        /// <summary>
        /// Gets or sets the render device.
        /// </summary>
        public SharpDX.Direct3D9.Device RenderDevice
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the vertex buffer.
        /// </summary>
        private VertexBuffer VertexBuffer
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the list of draw calls.
        /// </summary>
        private List<DrawCall> CallList
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the vertex declaration of the entries.
        /// </summary>
        private SharpDX.Direct3D9.VertexDeclaration VertexDeclaration
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the draw effect.
        /// </summary>
        private Effect FirstPassEffect
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the draw technique.
        /// </summary>
        private EffectHandle FirstPassTechnique
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the projection matrix for the draw effect.
        /// </summary>
        private Matrix FirstPassProjectionMatrix
        {
            get;
            set;
        }

        /// <summary>
        /// Performance measurement data.
        /// </summary>
        private Queue<double> totalTimes = new Queue<double>(), 
            prepareTimes = new Queue<double>(), 
            renderTimes = new Queue<double>();

        /// <summary>
        /// Initializes a new instance of the <see cref="SceneDrawer"/> class.
        /// </summary>
        /// <param name="renderDevice">The render device.</param>
        public SceneDrawer(SharpDX.Direct3D9.Device renderDevice)
        {
            this.RenderDevice = renderDevice;
        }

        /// <summary>
        /// Initialize this instance.
        /// </summary>
        public void Initialize()
        {
            // The size is in bytes: room for 1048576 vertices of DrawEntry.VertexSize bytes each.
            this.VertexBuffer = new VertexBuffer(this.RenderDevice, VertexBufferCount * DrawEntry.VertexSize, Usage.WriteOnly | Usage.Dynamic, VertexFormat.None, Pool.Default);

            // Each element starts where the previous one ends (2, 2, 2, 1, 2 and 4 floats), so one
            // vertex spans 52 bytes, and the stride passed in Draw has to describe the same
            // layout.
            this.VertexDeclaration = new SharpDX.Direct3D9.VertexDeclaration(
                this.RenderDevice, 
                new VertexElement[]
                {
                    new VertexElement(0, 0, DeclarationType.Float2, DeclarationMethod.Default, DeclarationUsage.Position, 0),
                    new VertexElement(0, 8, DeclarationType.Float2, DeclarationMethod.Default, DeclarationUsage.TextureCoordinate, 0),
                    new VertexElement(0, 16, DeclarationType.Float2, DeclarationMethod.Default, DeclarationUsage.TextureCoordinate, 1),
                    new VertexElement(0, 24, DeclarationType.Float1, DeclarationMethod.Default, DeclarationUsage.TextureCoordinate, 2),
                    new VertexElement(0, 28, DeclarationType.Float2, DeclarationMethod.Default, DeclarationUsage.TextureCoordinate, 3),
                    new VertexElement(0, 36, DeclarationType.Float4, DeclarationMethod.Default, DeclarationUsage.Color, 0),
                    VertexElement.VertexDeclarationEnd
                });

            // Stride 0 here is only a placeholder binding; Draw binds the buffer again with the
            // real stride before drawing.
            this.RenderDevice.SetStreamSource(0, this.VertexBuffer, 0, 0);
            this.RenderDevice.VertexDeclaration = this.VertexDeclaration;

            this.CallList = new List<DrawCall>();

            string fxSource = ResourceManager.GetShaderProgram("Basic.fx");
            this.FirstPassEffect = Effect.FromString(this.RenderDevice, fxSource, ShaderFlags.None);
            this.FirstPassTechnique = this.FirstPassEffect.GetTechnique(0);

            float screenHeight = this.RenderDevice.Viewport.Height;
            float screenWidth = this.RenderDevice.Viewport.Width;
            float gameHeight = 720f;

            // The height is fixed at 720 units and the width follows the viewport's aspect ratio,
            // e.g. a 1280x1024 viewport gives 1280 * (720 / 1024) = 900 units wide.
            float gameWidth = screenWidth * (gameHeight / screenHeight);

            // OrthoLH centres the 900x720 (or similar) area on the origin and keeps depths from
            // -100 to 100.
            this.FirstPassProjectionMatrix = Matrix.OrthoLH(gameWidth, gameHeight, -100, 100);
        }

        /// <summary>
        /// Release the drawer.
        /// </summary>
        public void Release()
        {
            // Initialize must have run first, because each of these stays null until it does.
            this.FirstPassTechnique.Dispose();
            this.FirstPassEffect.Dispose();
            this.VertexBuffer.Dispose();
            this.VertexDeclaration.Dispose();
        }

        /// <summary>
        /// Draws to the scene.
        /// </summary>
        /// <param name="drawList">The list of entries to be draw.</param>
        /// <param name="resources">List of resources.</param>
        public void Draw(DrawList drawList, Dictionary<string, object> resources)
        {
            PerformanceMonitor.StartMeasurement("Draw");

            PerformanceMonitor.StartMeasurement("Draw.Prepare");

            // The list is reused across frames, so the previous frame's calls are cleared first.
            this.CallList.Clear();

            int start = 0;
            int count = 0;
            // -1 marks that no group is open yet, so the first entry opens one.
            int currentID = -1;

            if (drawList != null)
            {
                // Only adjacent entries with equal texture IDs are merged, so the order Sort
                // leaves decides how many draw calls result.
                drawList.Sort();

                // Locking offset 0 with size 0 covers the whole buffer, so each frame writes from
                // the start.
                DataStream stream = this.VertexBuffer.Lock(0, 0, LockFlags.None);

                foreach (DrawEntry entry in drawList.DrawEntries)
                {
                    if (currentID != entry.TextureID)
                    {
                        // Closes the previous group; start moves past it so ranges stay
                        // contiguous. For example, IDs 3, 3, 5 with 6 vertices each give
                        // DrawCall(3, 0, 12) here and DrawCall(5, 12, 6) after the loop.
                        if (count > 0)
                        {
                            this.CallList.Add(new DrawCall(currentID, start, count));
                            start += count;
                            count = 0;
                        }

                        currentID = entry.TextureID;
                    }

                    stream.WriteRange(entry.Vertices);
                    count += entry.VertexCount;
                }

                this.VertexBuffer.Unlock();
            }

            // Flushes the last open group; with a null or empty list count is 0 and no call is
            // added.
            if (count > 0)
            {
                this.CallList.Add(new DrawCall(currentID, start, count));
            }

            PerformanceMonitor.EndMeasurement("Draw.Prepare");

            PerformanceMonitor.StartMeasurement("Draw.Send");

            this.RenderDevice.BeginScene();
            this.RenderDevice.SetRenderState(RenderState.ZEnable, false);
            // Source factor One with InverseSourceAlpha gives result = source + destination * (1 -
            // source alpha), with depth testing off and no culling, so winding order does not
            // matter.
            this.RenderDevice.SetRenderState(RenderState.AlphaBlendEnable, true);
            this.RenderDevice.SetRenderState(RenderState.BlendOperation, BlendOperation.Add);
            this.RenderDevice.SetRenderState(RenderState.SourceBlend, Blend.One);
            this.RenderDevice.SetRenderState(RenderState.DestinationBlend, Blend.InverseSourceAlpha);
            this.RenderDevice.SetRenderState(RenderState.CullMode, Cull.None);

            this.RenderDevice.VertexDeclaration = this.VertexDeclaration;
            // Restores the declaration and binds the buffer with the real per-vertex stride, since
            // the binding from Initialize used stride 0.
            this.RenderDevice.SetStreamSource(0, this.VertexBuffer, 0, DrawEntry.VertexSize);

            this.FirstPassEffect.Technique = this.FirstPassTechnique;
            this.FirstPassEffect.SetValue("projectionMatrix", this.FirstPassProjectionMatrix);
            this.FirstPassEffect.Begin();

            // The sampler parameter handle is looked up once per frame and reused for every call.
            EffectHandle samplingHandle = this.FirstPassEffect.GetParameter(null, "samplingTexture");

            foreach (DrawCall call in this.CallList)
            {
                PerformanceMonitor.StartMeasurement("Draw.DrawCall");

                string textureName = TextureInfo.GetTextureName((byte)call.TextureID);
                // A call whose texture is not among the resources is skipped; its vertices stay in
                // the buffer but are not drawn.
                if (resources.ContainsKey(textureName))
                {
                    // The resource must be a TextureStream whose Data holds a Direct3D9 Texture.
                    SharpDX.Direct3D9.Texture sharpTexture = (resources[textureName] as Miko2.Core.Texture.TextureStream).Data as SharpDX.Direct3D9.Texture;
                    // The texture is set before BeginPass so that the pass starts with it bound.
                    this.FirstPassEffect.SetTexture(samplingHandle, sharpTexture);

                    this.FirstPassEffect.BeginPass(0);
                    // Index is the first vertex of the range and every three vertices form one
                    // triangle, so 12 vertices draw 4 triangles.
                    this.RenderDevice.DrawPrimitives(PrimitiveType.TriangleList, call.Index, call.Count / 3);
                    this.FirstPassEffect.EndPass();
                }

                PerformanceMonitor.EndMeasurement("Draw.DrawCall");
            }

            this.FirstPassEffect.End();

            this.RenderDevice.EndScene();

            PerformanceMonitor.EndMeasurement("Draw.Send");

            PerformanceMonitor.StartMeasurement("Draw.Present");
            // Present runs after EndScene and is timed on its own, apart from sending the draw
            // calls.
            this.RenderDevice.Present();
            PerformanceMonitor.EndMeasurement("Draw.Present");

            PerformanceMonitor.EndMeasurement("Draw");

            // Called at the very end, after the frame has been presented.
            DrawList.FreeDrawEntries();
        }
    }
}
