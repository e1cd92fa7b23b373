// Stand-in for Microsoft XNA Framework 3.1 (Microsoft.Xna.Framework.Graphics): resources, formats
// and the adapter that the library calls. It holds no video memory and rasterises nothing; a
// resource keeps its size and whether it is disposed. It is not the real framework.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public struct Color
    {
        private uint packedValue;

        private Color(uint packedValue)
        {
            this.packedValue = packedValue;
        }

        public static Color Black
        {
            get { return new Color(0xFF000000); }
        }

        public static Color TransparentBlack
        {
            get { return new Color(0); }
        }
    }

    public enum SurfaceFormat { Color, Rgba64 }
    public enum ClearOptions { Target = 1 }
    public enum TextureFilter { Point = 1, Linear = 2 }
    public enum TextureAddressMode { Clamp = 3 }
    public enum CullMode { None = 1 }
    public enum Blend { Zero = 1, One = 2 }
    public enum PrimitiveType { TriangleStrip = 5 }
    public enum MultiSampleType { None = 0 }
    public enum DepthFormat { Depth24Stencil8 }
    public enum RenderTargetUsage { DiscardContents }
    public enum DeviceType { Hardware = 1 }
    public enum TextureUsage { None = 0 }
    public enum QueryUsages { Filter = 2 }
    public enum ResourceType { Texture2D = 3 }

    public abstract class GraphicsResource : IDisposable
    {
        private bool isDisposed;

        public bool IsDisposed
        {
            get { return isDisposed; }
        }

        public void Dispose()
        {
            isDisposed = true;
        }
    }

    public abstract class Texture : GraphicsResource
    {
    }

    public class Texture2D : Texture
    {
        private int width;
        private int height;

        internal Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int Width
        {
            get { return width; }
        }

        public int Height
        {
            get { return height; }
        }
    }

    public class ResolveTexture2D : Texture2D
    {
        public ResolveTexture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
            : base(width, height)
        {
        }
    }

    public abstract class RenderTarget : GraphicsResource
    {
        private int width;
        private int height;

        internal RenderTarget(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int Width
        {
            get { return width; }
        }

        public int Height
        {
            get { return height; }
        }
    }

    public class RenderTarget2D : RenderTarget
    {
        private Texture2D texture;

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format,
            MultiSampleType multiSampleType, int multiSampleQuality)
            : base(width, height)
        {
        }

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format,
            MultiSampleType multiSampleType, int multiSampleQuality, RenderTargetUsage usage)
            : base(width, height)
        {
        }

        /// <summary>
        /// The texture that holds what was drawn into this target: one instance of the target's size.
        /// </summary>
        public Texture2D GetTexture()
        {
            if (texture == null)
            {
                texture = new Texture2D(Width, Height);
            }
            return texture;
        }
    }

    public class DepthStencilBuffer : GraphicsResource
    {
        public DepthStencilBuffer(GraphicsDevice graphicsDevice, int width, int height, DepthFormat format,
            MultiSampleType multiSampleType, int multiSampleQuality)
        {
        }
    }

    public struct VertexElement
    {
    }

    public class VertexDeclaration : GraphicsResource
    {
        public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements)
        {
        }
    }

    public struct VertexPositionTexture
    {
        public Vector3 Position;
        public Vector2 TextureCoordinate;

        /// <summary>
        /// Two empty elements here, whereas XNA's describes the position at offset 0 and the
        /// texture coordinate after it.
        /// </summary>
        public static readonly VertexElement[] VertexElements = new VertexElement[2];
    }

    public class VertexBuffer : GraphicsResource
    {
    }

    public class PresentationParameters
    {
        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public MultiSampleType MultiSampleType { get; set; }
        public int MultiSampleQuality { get; set; }
        public DepthFormat AutoDepthStencilFormat { get; set; }
    }

    public class DisplayMode
    {
        public SurfaceFormat Format
        {
            // Fixed to Color in this stub, whereas XNA gives the format of the adapter's current
            // display mode.
            get { return SurfaceFormat.Color; }
        }
    }

    /// <summary>
    /// The one adapter of the stand-in: it can filter Color and Rgba64 textures, like a Shader Model 3 card.
    /// </summary>
    public class GraphicsAdapter
    {
        private static readonly GraphicsAdapter defaultAdapter = new GraphicsAdapter();
        private readonly DisplayMode currentDisplayMode = new DisplayMode();

        public static GraphicsAdapter DefaultAdapter
        {
            get { return defaultAdapter; }
        }

        public DisplayMode CurrentDisplayMode
        {
            get { return currentDisplayMode; }
        }

        public bool CheckDeviceFormat(DeviceType deviceType, SurfaceFormat adapterFormat, TextureUsage usage,
            QueryUsages queryUsages, ResourceType resourceType, SurfaceFormat checkFormat)
        {
            // Every argument but checkFormat is ignored and any format other than Color or Rgba64
            // gives false, whereas XNA asks the driver about that exact combination of device
            // type, adapter format, usage and resource type.
            return checkFormat == SurfaceFormat.Color || checkFormat == SurfaceFormat.Rgba64;
        }
    }

    public interface IGraphicsDeviceService
    {
        GraphicsDevice GraphicsDevice { get; }
        event EventHandler DeviceCreated;
        event EventHandler DeviceDisposing;
        event EventHandler DeviceReset;
        event EventHandler DeviceResetting;
    }
}
