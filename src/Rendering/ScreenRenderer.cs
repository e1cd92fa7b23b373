using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Elvivex.PostProcess.Rendering
{
    /// <summary>
    /// This Screen renderer class handles creating a full-screen quad. This class will also choose the appropriate vertex declaration for the move.
    /// </summary>
    internal class ScreenRenderer : IDisposable
    {
        /// <summary>
        /// Vertex Declaration to setup user-defined vertices
        /// </summary>
        VertexDeclaration vertexDeclaration;
        /// <summary>
        /// Local refenrece to the graphicsDevice we bind to this class
        /// </summary>
        GraphicsDevice graphicsDevice;
        /// <summary>
        /// Tell wheter a subclass is disposed already or not
        /// </summary>
        private bool disposed;
        /// <summary>
        /// Reference to the postProcess engine
        /// </summary>
        PostProcessEngine postProcessEngine;
        /// <summary>
        /// Vertices of the quad being drawn.
        /// </summary>
        VertexPositionTexture[] vertices;

        /// <summary>
        /// Initialize this ScreenRenderer class with and setup user-defined vertex declaration
        /// </summary>
        /// <param name="postProcessEngine">Reference to the engine that relate to this class.</param>
        public ScreenRenderer(PostProcessEngine postProcessEngine)
        {
            this.postProcessEngine = postProcessEngine;
            this.graphicsDevice = this.postProcessEngine.GraphicsDevice;
            vertices = new VertexPositionTexture[4];

            vertexDeclaration = new VertexDeclaration(graphicsDevice, VertexPositionTexture.VertexElements);
        }

        /// <summary>
        /// Setup the sampler state collection for the quad
        /// </summary>
        public void Begin()
        {
            RenderState renderState = graphicsDevice.RenderState;
            SamplerStateCollection samplerStatesCollection = graphicsDevice.SamplerStates;
            samplerStatesCollection[0].MinFilter = TextureFilter.Linear;
            samplerStatesCollection[0].MagFilter = TextureFilter.Linear;
            samplerStatesCollection[0].MipFilter = TextureFilter.Linear;
            samplerStatesCollection[0].AddressU = TextureAddressMode.Clamp;
            samplerStatesCollection[0].AddressV = TextureAddressMode.Clamp;
            samplerStatesCollection[1].MinFilter = TextureFilter.Linear;
            samplerStatesCollection[1].MagFilter = TextureFilter.Linear;
            samplerStatesCollection[1].MipFilter = TextureFilter.Linear;
            samplerStatesCollection[1].AddressU = TextureAddressMode.Clamp;
            samplerStatesCollection[1].AddressV = TextureAddressMode.Clamp;
            samplerStatesCollection[2].MinFilter = TextureFilter.Linear;
            samplerStatesCollection[2].MagFilter = TextureFilter.Linear;
            samplerStatesCollection[2].MipFilter = TextureFilter.Linear;
            samplerStatesCollection[2].AddressU = TextureAddressMode.Clamp;
            samplerStatesCollection[2].AddressV = TextureAddressMode.Clamp;
            renderState.CullMode = CullMode.None;
            renderState.AlphaBlendEnable = false;
            renderState.SourceBlend = Blend.One;
            renderState.DestinationBlend = Blend.Zero;
            renderState.DepthBufferEnable = false;
            renderState.DepthBufferWriteEnable = false;

            graphicsDevice.VertexDeclaration = vertexDeclaration;
        }
        /// <summary>
        /// Clean up after drawing a full-screen "Quad"
        /// </summary>
        public void End()
        {
            // Unbinding the vertex stream releases the buffer reference held by the device between
            // draws.
            graphicsDevice.Vertices[0].SetSource(null, 0, 0);
            RenderState renderState = graphicsDevice.RenderState;
            // Depth test and writes are turned back on unconditionally, not restored to what they
            // were before Begin.
            renderState.DepthBufferEnable = true;
            renderState.DepthBufferWriteEnable = true;
        }
        /// <summary>
        /// Draws a quad that is compatible to the halfpixel coordinate adjusment with NDC. This method automatically account for the render target, 
        /// draws the backbuffer if there's no current rendertarget set.
        /// </summary>
        public void DrawFullScreen()
        {
            // With no render target bound, the engine's screen size is used, so it must match the
            // back buffer for the half-pixel shift to be right.
            RenderTarget2D renderTarget = (RenderTarget2D)graphicsDevice.GetRenderTarget(0);
            int rtWidth;
            int rtHeight;
            //Render to the back buffer if there's no current Render target set
            if (renderTarget == null)
            {
                rtWidth = postProcessEngine.ScreenWidth;
                rtHeight = postProcessEngine.ScreenHeight;
            }
            else
            {
                rtWidth = renderTarget.Width;
                rtHeight = renderTarget.Height;
            }
            //Set render target to the current render target, if it's empty, then it sets render target to the back buffer.
            graphicsDevice.SetRenderTarget(0, renderTarget);
            InternalDrawFullscreen(rtWidth, rtHeight);
        }
        /// <summary>
        /// Draws a quad that has 1 normalized screen pixel thick of border to both the current render target and the backbuffer.
        /// </summary>
        /// <param name="renderTargetWidth">Width of the render target.</param>
        /// <param name="renderTargetHeight">Height of the render target.</param>
        /// <param name="sourceTextureWidth">Width of the input texture.</param>
        /// <param name="sourceTextureHeight">Height of the input texture.</param>
        public void DrawOnePixelBorderBothRenderTargetAndTexture(int renderTargetWidth, int renderTargetHeight, int sourceTextureWidth, int sourceTextureHeight)
        {
            float normTexelScreenCoordWidth = (1 / (float)renderTargetWidth);
            float normTexelScreenCoordHeight = (1 / (float)renderTargetHeight);
            float normTexelCoordWidth = (1 / (float)sourceTextureWidth);
            float normTexelCoordHeight = (1 / (float)sourceTextureHeight);

            float leftX = -1 + normTexelScreenCoordWidth;
            float rightX = 1 - normTexelScreenCoordWidth;
            float topY = 1 - normTexelScreenCoordHeight;
            float bottomY = -1 + normTexelScreenCoordHeight;

            float leftTexCoordX = normTexelCoordWidth;
            float rightTexCoordX = 1 - normTexelCoordWidth;
            float topTexCoordy = normTexelCoordHeight;
            float bottomTexCoordy = 1 - normTexelCoordHeight;
            unsafe 
            {
                fixed (VertexPositionTexture* pVertexPositionTexture = vertices)
                {
                    VertexPositionTexture* ptrVertexPositionTexture = pVertexPositionTexture;
                    ptrVertexPositionTexture->Position.X = leftX;
                    ptrVertexPositionTexture->Position.Y = topY;
                    ptrVertexPositionTexture->TextureCoordinate.X = leftTexCoordX;
                    ptrVertexPositionTexture->TextureCoordinate.Y = topTexCoordy;
                    ptrVertexPositionTexture++;
                    ptrVertexPositionTexture->Position.X = rightX;
                    ptrVertexPositionTexture->Position.Y = topY;
                    ptrVertexPositionTexture->TextureCoordinate.X = rightTexCoordX;
                    ptrVertexPositionTexture->TextureCoordinate.Y = topTexCoordy;
                    ptrVertexPositionTexture++;
                    ptrVertexPositionTexture->Position.X = leftX;
                    ptrVertexPositionTexture->Position.Y = bottomY;
                    ptrVertexPositionTexture->TextureCoordinate.X = leftTexCoordX;
                    ptrVertexPositionTexture->TextureCoordinate.Y = bottomTexCoordy;
                    ptrVertexPositionTexture++;
                    ptrVertexPositionTexture->Position.X = rightX;
                    ptrVertexPositionTexture->Position.Y = bottomY;
                    ptrVertexPositionTexture->TextureCoordinate.X = rightTexCoordX;
                    ptrVertexPositionTexture->TextureCoordinate.Y = bottomTexCoordy;
                }
            }
            graphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, vertices, 0, 2);
        }

        /// <summary>
        /// A setup for all draw fullscreen call, and draws the quad to the screen.
        /// </summary>
        /// <param name="renderTargetWidth">Width of the render target.</param>
        /// <param name="renderTargetHeight">Height of the render target.</param>
        private void InternalDrawFullscreen(int renderTargetWidth, int renderTargetHeight)
        {
            float normTexelScreenWidth = 1 / (float)renderTargetWidth;
            float normTexelScreenHeight = 1 / (float)renderTargetHeight;
            // Shifting left and up by one render-target texel in NDC (two NDC units span the
            // width) equals half a pixel, aligning texel centres with pixel centres; at 320 wide
            // that is 1/320.
            float leftX = -1 - normTexelScreenWidth;
            float rightX = 1 - normTexelScreenWidth;
            float topY =  1 + normTexelScreenHeight;
            float bottomY = -1 + normTexelScreenHeight;

            unsafe 
            {
                fixed (VertexPositionTexture* pVertexPositionTexture = vertices)
                {
                    VertexPositionTexture* ptrVertexPositionTexture = pVertexPositionTexture;
                    ptrVertexPositionTexture->Position.X = leftX;
                    ptrVertexPositionTexture->Position.Y = topY;
                    // Vertex order top-left, top-right, bottom-left, bottom-right forms two
                    // triangles as a strip.
                    ptrVertexPositionTexture->TextureCoordinate.X = 0.0f;
                    ptrVertexPositionTexture->TextureCoordinate.Y = 0.0f;
                    ptrVertexPositionTexture++;
                    ptrVertexPositionTexture->Position.X = rightX;
                    ptrVertexPositionTexture->Position.Y = topY;
                    ptrVertexPositionTexture->TextureCoordinate.X = 1.0f;
                    ptrVertexPositionTexture->TextureCoordinate.Y = 0.0f;
                    ptrVertexPositionTexture++;
                    ptrVertexPositionTexture->Position.X = leftX;
                    ptrVertexPositionTexture->Position.Y = bottomY;
                    ptrVertexPositionTexture->TextureCoordinate.X = 0.0f;
                    ptrVertexPositionTexture->TextureCoordinate.Y = 1.0f;
                    ptrVertexPositionTexture++;
                    ptrVertexPositionTexture->Position.X = rightX;
                    ptrVertexPositionTexture->Position.Y = bottomY;
                    ptrVertexPositionTexture->TextureCoordinate.X = 1.0f;
                    ptrVertexPositionTexture->TextureCoordinate.Y = 1.0f;
                }
            }
            graphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, vertices, 0, 2);
        }
        /// <summary>
        /// Draws a quad that uses half-pixel-texel coordinate adjustments with one normalized pixel thick of texture coordinate. The normalized coordinate is specified to the
        /// texture coordinate's width and height.
        /// </summary>
        /// <param name="sourceTextureWidth">Width of the input texture.</param>
        /// <param name="sourceTextureHeight">Height of the input texture.</param>
        public void DrawOnePixelBorderTexture(int sourceTextureWidth, int sourceTextureHeight)
        {
            float normTexelCoordWidth = (1 / (float)sourceTextureWidth);
            float normTexelCoordHeight = (1 / (float)sourceTextureHeight);

            // At a 320-wide source, coordinates run from 1/320 to 319/320, keeping wide sample
            // grids from clamping at the edges.
            float leftTexCoordX = normTexelCoordWidth;
            float rightTexCoordX = 1 - normTexelCoordWidth;
            float topTexCoordy = normTexelCoordHeight;
            float bottomTexCoordy = 1 - normTexelCoordHeight;
            unsafe 
            {
                fixed (VertexPositionTexture* pVertexPositionTexture = vertices)
                {
                    VertexPositionTexture* ptrVertexPositionTexture = pVertexPositionTexture;
                    ptrVertexPositionTexture->Position.X = -1;
                    ptrVertexPositionTexture->Position.Y = 1;
                    ptrVertexPositionTexture->TextureCoordinate.X = leftTexCoordX;
                    ptrVertexPositionTexture->TextureCoordinate.Y = topTexCoordy;
                    ptrVertexPositionTexture++;
                    ptrVertexPositionTexture->Position.X = 1;
                    ptrVertexPositionTexture->Position.Y = 1;
                    ptrVertexPositionTexture->TextureCoordinate.X = rightTexCoordX;
                    ptrVertexPositionTexture->TextureCoordinate.Y = topTexCoordy;
                    ptrVertexPositionTexture++;
                    ptrVertexPositionTexture->Position.X = -1;
                    ptrVertexPositionTexture->Position.Y = -1;
                    ptrVertexPositionTexture->TextureCoordinate.X = leftTexCoordX;
                    ptrVertexPositionTexture->TextureCoordinate.Y = bottomTexCoordy;
                    ptrVertexPositionTexture++;
                    ptrVertexPositionTexture->Position.X = 1;
                    ptrVertexPositionTexture->Position.Y = -1;
                    ptrVertexPositionTexture->TextureCoordinate.X = rightTexCoordX;
                    ptrVertexPositionTexture->TextureCoordinate.Y = bottomTexCoordy;
                }
            }

            graphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, vertices, 0, 2);
        }

        #region IDisposable Members
        /// <summary>
        /// Interface method from IDispoable
        /// </summary>
        public void Dispose()
        {
            if (!disposed)
            {
                // Only the vertex declaration is owned here; the graphics device belongs to the
                // engine.
                if (vertexDeclaration != null && !vertexDeclaration.IsDisposed)
                {
                    vertexDeclaration.Dispose();
                    vertexDeclaration = null;
                }
                disposed = true;
            }
        }
        #endregion
    }
}
