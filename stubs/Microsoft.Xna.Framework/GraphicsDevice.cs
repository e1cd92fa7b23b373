// Stand-in for Microsoft XNA Framework 3.1's GraphicsDevice: a device and renderer stand-in. It
// keeps the state that the library sets on it and records each draw in Draws; it rasterises
// nothing and runs no shader. It is not the real framework.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
    public class GraphicsDevice
    {
        private PresentationParameters presentationParameters;
        private readonly RenderTarget2D[] renderTargets = new RenderTarget2D[4];
        private readonly TextureCollection textures = new TextureCollection();
        private readonly SamplerStateCollection samplerStates = new SamplerStateCollection();
        private readonly RenderState renderState = new RenderState();
        private readonly VertexStreamCollection vertices = new VertexStreamCollection();
        private readonly List<DrawRecord> draws = new List<DrawRecord>();

        public event EventHandler DeviceReset;

        /// <summary>
        /// The host's part: creates the device for the given back buffer.
        /// </summary>
        public GraphicsDevice(GraphicsAdapter adapter, DeviceType deviceType, IntPtr renderWindowHandle,
            PresentationParameters presentationParameters)
        {
            this.presentationParameters = presentationParameters;
        }

        public PresentationParameters PresentationParameters
        {
            get { return presentationParameters; }
        }

        /// <summary>
        /// Takes the new presentation parameters and raises DeviceReset with the device as sender.
        /// </summary>
        public void Reset(PresentationParameters presentationParameters)
        {
            this.presentationParameters = presentationParameters;
            if (DeviceReset != null)
            {
                DeviceReset(this, EventArgs.Empty);
            }
        }

        public TextureCollection Textures
        {
            get { return textures; }
        }

        public SamplerStateCollection SamplerStates
        {
            get { return samplerStates; }
        }

        public RenderState RenderState
        {
            get { return renderState; }
        }

        public VertexStreamCollection Vertices
        {
            get { return vertices; }
        }

        public Rectangle ScissorRectangle { get; set; }
        public DepthStencilBuffer DepthStencilBuffer { get; set; }
        public VertexDeclaration VertexDeclaration { get; set; }

        /// <summary>
        /// The pass begun now, if any.
        /// </summary>
        internal EffectPass CurrentPass { get; set; }

        /// <summary>
        /// Every draw since the device was created, oldest first.
        /// </summary>
        public List<DrawRecord> Draws
        {
            get { return draws; }
        }

        public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget)
        {
            renderTargets[renderTargetIndex] = renderTarget;
        }

        public RenderTarget GetRenderTarget(int renderTargetIndex)
        {
            return renderTargets[renderTargetIndex];
        }

        public void Clear(ClearOptions options, Color color, float depth, int stencil)
        {
        }

        public void ResolveBackBuffer(ResolveTexture2D resolveTarget, int backBufferIndex)
        {
        }

        public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int primitiveCount) where T : struct
        {
            draws.Add(new DrawRecord(CurrentPass, renderTargets[0],
                new Texture[] { textures[0], textures[1], textures[2] }, (T[])vertexData.Clone()));
        }
    }

    /// <summary>
    /// One draw: the pass begun, the target at index 0 (null for the back buffer), the textures in
    /// slots 0 to 2 and a copy of the vertices.
    /// </summary>
    public class DrawRecord
    {
        public readonly EffectPass Pass;
        public readonly RenderTarget2D RenderTarget;
        public readonly Texture[] Textures;
        public readonly Array Vertices;

        internal DrawRecord(EffectPass pass, RenderTarget2D renderTarget, Texture[] textures, Array vertices)
        {
            Pass = pass;
            RenderTarget = renderTarget;
            Textures = textures;
            Vertices = vertices;
        }
    }

    public class TextureCollection
    {
        private readonly Texture[] textures = new Texture[16];

        public Texture this[int index]
        {
            get { return textures[index]; }
            set { textures[index] = value; }
        }
    }

    public class SamplerState
    {
        public TextureFilter MinFilter { get; set; }
        public TextureFilter MagFilter { get; set; }
        public TextureFilter MipFilter { get; set; }
        public TextureAddressMode AddressU { get; set; }
        public TextureAddressMode AddressV { get; set; }
    }

    public class SamplerStateCollection
    {
        private readonly SamplerState[] samplerStates = new SamplerState[16];

        internal SamplerStateCollection()
        {
            for (int i = 0; i < samplerStates.Length; i++)
            {
                samplerStates[i] = new SamplerState();
            }
        }

        public SamplerState this[int index]
        {
            get { return samplerStates[index]; }
        }
    }

    public class RenderState
    {
        public CullMode CullMode { get; set; }
        public bool AlphaBlendEnable { get; set; }
        public Blend SourceBlend { get; set; }
        public Blend DestinationBlend { get; set; }
        public bool DepthBufferEnable { get; set; }
        public bool DepthBufferWriteEnable { get; set; }
        public bool ScissorTestEnable { get; set; }
    }

    public class VertexStream
    {
        public void SetSource(VertexBuffer vertexBuffer, int offsetInBytes, int vertexStride)
        {
        }
    }

    public class VertexStreamCollection
    {
        private readonly VertexStream[] streams = { new VertexStream() };

        public VertexStream this[int index]
        {
            get { return streams[index]; }
        }
    }
}
