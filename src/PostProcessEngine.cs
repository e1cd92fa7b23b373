/*
 * Holds the shared state that post processes draw with: the graphics device, a content manager
 * that loads effects through a private service provider, one copy of the back buffer, and a pool
 * of render target helpers matched by size. Drawing is bracketed, so BeginPostProcess starts the
 * screen renderer, each full-screen or bordered draw checks that this happened, and EndPostProcess
 * closes it. A device reset reads the back buffer size and, when it has changed, notifies
 * subscribers and recreates the back-buffer copy. Dispose releases the added post processes, the
 * renderer, the copy and every pooled helper.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System;
using Elvivex.PostProcess.Rendering;
namespace Elvivex.PostProcess
{
    public class PostProcessEngine : IDisposable
    {
        List<BasePostProcess> basePostProcessList = new List<BasePostProcess>();

        GraphicsDevice graphicsDevice;
        PostProcessGraphicService graphicService;
        PostProcessServicesProvider servicesProvider;

   
        /// <summary>
        /// A single texture reused for every resolve; it is sized to the back buffer and replaced
        /// only when the screen size changes.
        /// </summary>
        ResolveTexture2D resolvedBackBufferTexture;

        bool disposed;

        /// <summary>
        /// Helpers are never taken out of the pool or marked in use, so every caller asking for the
        /// same size may receive the same helper.
        /// </summary>
        List<RenderTargetHelper> renderTargetHelperList = new List<RenderTargetHelper>();

        public delegate void ScreenSizeChanged(Int32 screenWidth, Int32 screenHeight);
        /// <summary>
        /// A public delegate field rather than an event, so any caller can invoke it or replace all
        /// of its subscribers by assignment.
        /// </summary>
        public ScreenSizeChanged onScreenSizeChanged;

        /// <summary>
        /// Both start at 0, so the first reset always counts as a size change and creates the
        /// back-buffer copy.
        /// </summary>
        Int32 oldScreenWidth, oldScreenHeight;

        private Color clearColor = Color.Black;

        public Color ClearColor
        {
            get { return clearColor; }
            set { clearColor = value; }
        }


        public GraphicsDevice GraphicsDevice
        {
            get { return graphicsDevice; }
        }

        public PostProcessEngine(GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.graphicsDevice.DeviceReset += new EventHandler(GraphicsDeviceReset);

            screenRender = new ScreenRenderer(this);
            graphicService = new PostProcessGraphicService(graphicsDevice);

            servicesProvider = new PostProcessServicesProvider();
            // The content manager looks up IGraphicsDeviceService from this provider to obtain the
            // device it loads effects onto.
            servicesProvider.AddServices(typeof(IGraphicsDeviceService), graphicService);

            this.postProcessContentManager = new PostProcessContentManager(servicesProvider);


            // Called directly with the device as sender, so the cast in the handler succeeds; no
            // post process has subscribed yet, so this only sets the size and creates the
            // back-buffer copy.
            GraphicsDeviceReset(graphicsDevice, null);
        }

        private void GraphicsDeviceReset(Object sender,EventArgs e)
        {
            GraphicsDevice gv = (GraphicsDevice)sender;
            PresentationParameters pp = gv.PresentationParameters;
            screenWidth = pp.BackBufferWidth;
            screenHeight = pp.BackBufferHeight;


            if (oldScreenWidth != ScreenWidth || oldScreenHeight != ScreenHeight)
            { 

                if (onScreenSizeChanged != null)
                {
                    // Subscribers run before the back-buffer copy is replaced, and they receive
                    // the new size.
                    onScreenSizeChanged(screenWidth, screenHeight);
                }

                if ((resolvedBackBufferTexture != null) && !resolvedBackBufferTexture.IsDisposed)
                {
                    resolvedBackBufferTexture.Dispose();
                    resolvedBackBufferTexture = null;
                }
                resolvedBackBufferTexture = new ResolveTexture2D(graphicsDevice, screenWidth, screenHeight, 1, SurfaceFormat.Color);

                oldScreenWidth = ScreenWidth;
                oldScreenHeight = ScreenHeight;
            }
        }

        internal void AddPostProcess(BasePostProcess basePostProcess)
        {
            basePostProcessList.Add(basePostProcess);
        }


        internal Microsoft.Xna.Framework.Graphics.Texture2D GetBackBufferTexture()
        {
            return GetBackBufferTexture(0);
        }
        /// <summary>
        /// Every call resolves into the same texture, so a texture returned earlier has its
        /// contents overwritten by the next call.
        /// </summary>
        internal Microsoft.Xna.Framework.Graphics.Texture2D GetBackBufferTexture(Int32 backBufferIndex)
        {
            graphicsDevice.ResolveBackBuffer(resolvedBackBufferTexture,backBufferIndex);

            return resolvedBackBufferTexture;
        }

        /// <summary>
        /// The index selects a device texture slot that shaders sample from, not a render target.
        /// </summary>
        internal void SetTargetTexture(Microsoft.Xna.Framework.Graphics.Texture2D targetTexture, int renderTargetIndex)
        {
            graphicsDevice.Textures[renderTargetIndex] = targetTexture;
        }



        /// <summary>
        /// Reuses matching helpers from the pool in list order and creates only the shortfall. For
        /// example, if the pool holds two 800 by 600 helpers and three are needed, it reuses both,
        /// then creates and adds one more. A count of 0 returns an empty array.
        /// </summary>
        internal RenderTargetHelper[] GetRenderTargetHelper(Int32 renderTargetWidth, Int32 renderTargetHeight, Int32 neededRenderTargetCount)
        {
            RenderTargetHelper[] neededRenderTargetHelper = new RenderTargetHelper[neededRenderTargetCount];
            Int32 i = 0;
            foreach (RenderTargetHelper rth in renderTargetHelperList)
            {
                if (i >= neededRenderTargetCount)
                {
                    break;
                }
                if (rth.IsSizeMatched(renderTargetWidth, renderTargetHeight))
                {
                    neededRenderTargetHelper[i] = rth;
                    i++;
                }
            }
            for (; i < neededRenderTargetCount; i++)
            {
                RenderTargetHelper rth = new RenderTargetHelper(this, renderTargetWidth, renderTargetHeight);
                renderTargetHelperList.Add(rth);
                neededRenderTargetHelper[i] = rth;
            }
            return neededRenderTargetHelper;

        }
        internal void ClearRenderTarget()
        {
            graphicsDevice.Clear(ClearOptions.Target, clearColor, 0f, 1);
        }
        internal void SetRenderTarget(Int32 renderTargetIndex, Microsoft.Xna.Framework.Graphics.RenderTarget2D renderTarget)
        {
            graphicsDevice.SetRenderTarget(renderTargetIndex, renderTarget);
        }

        /// <summary>
        /// Returns the first helper of this size, so all callers asking for one size share it; a
        /// new helper is created and pooled only when none matches.
        /// </summary>
        internal RenderTargetHelper GetRenderTargetHelper(int renderTargetWidth, int renderTargetHeight)
        {
            RenderTargetHelper renderTargetHelper;

            foreach (RenderTargetHelper rth in renderTargetHelperList)
            {
                if (rth.IsSizeMatched(renderTargetWidth, renderTargetHeight))
                {
                    return rth;
                }
            }
            renderTargetHelper = new RenderTargetHelper(this, renderTargetWidth, renderTargetHeight);
            renderTargetHelperList.Add(renderTargetHelper);
            return renderTargetHelper;

        }

        ScreenRenderer screenRender;
    
        bool onDrawing = false;
        /// <summary>
        /// Begin and End must alternate: calling either one twice in a row throws, and so does any
        /// draw made outside the pair.
        /// </summary>
        public void BeginPostProcess()
        {
            if (onDrawing)
            {
                throw new ApplicationException("you call BeginPostProcess twice");
            }
            onDrawing = true;
            screenRender.Begin();
        }
        internal void DrawFullScreenQuad()
        {
            if (!onDrawing)
            {
                throw new ApplicationException("you do not call BeginPostProcess before call drawing");
            }
            screenRender.DrawFullScreen();
        }
        
        public void DrawOnePixelBorderTexture(Int32 sourceTextureWidth, Int32 sourceTextureHeight)
        {
            if (!onDrawing)
            {
                throw new ApplicationException("you do not call BeginPostProcess before call drawing");
            }
            screenRender.DrawOnePixelBorderTexture(sourceTextureWidth, sourceTextureHeight);
        }

        public void EndPostProcess()
        {
            if (!onDrawing)
            {
                throw new ApplicationException("you call EndPostProcess twice");
            }
            onDrawing = false;
            screenRender.End();
        }


        /// <summary>
        /// Passing null binds the device back buffer again at this index.
        /// </summary>
        public void ResetToBackBuffer(int renderTargetIndex)
        {
            graphicsDevice.SetRenderTarget(renderTargetIndex, null);

        }


        /// <summary>
        /// Write-only; the rectangle limits drawing only while DrawBoundaryEnable turns the scissor
        /// test on.
        /// </summary>
        public Rectangle DrawBoundary
        {
            set
            {
                graphicsDevice.ScissorRectangle = value;
            }
        }

        public Boolean DrawBoundaryEnable
        {
            get
            {
                return graphicsDevice.RenderState.ScissorTestEnable;
            }
            set
            {
                graphicsDevice.RenderState.ScissorTestEnable = value;
            }
        }

        internal PostProcessContentManager PostProcessContentManager
        {
            get { return postProcessContentManager; }
        }
        PostProcessContentManager postProcessContentManager;



        internal SamplerStateCollection SamplerStateCollection
        {
            get
            {
                return graphicsDevice.SamplerStates;
            }
        }
        internal RenderState RenderState
        {
            get
            {
                return graphicsDevice.RenderState;
            }
        }


        int screenWidth;
        int screenHeight;
        public int ScreenWidth
        {
            get
            {
                return screenWidth;
            }
        }
        public int ScreenHeight
        {
            get
            {
                return screenHeight;
            }
        }

        /// <summary>
        /// Removes the reset handler first so no resize runs during teardown. The post processes
        /// are disposed before the pooled helpers, and the GraphicsDevice passed in is not disposed
        /// here.
        /// </summary>
        public void Dispose()
        {
            if (!disposed)
            {
                graphicsDevice.DeviceReset -= new EventHandler(GraphicsDeviceReset);
                graphicService.Dispose();
                servicesProvider.Dispose();
                foreach (BasePostProcess bpp in basePostProcessList)
                {
                    bpp.Dispose();
                }
                basePostProcessList.Clear();
                screenRender.Dispose();
                if ((resolvedBackBufferTexture != null) && !resolvedBackBufferTexture.IsDisposed)
                {
                    resolvedBackBufferTexture.Dispose();
                    resolvedBackBufferTexture = null;
                }
                
                foreach (RenderTargetHelper rth in renderTargetHelperList)
                {
                    rth.Dispose();
                }
                renderTargetHelperList.Clear();
                disposed = true;
            }
        }
    }
}
