using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Elvivex.PostProcess.PostProcess;
using Xunit;

namespace Elvivex.PostProcess.Tests
{
    public class EngineTests
    {
        /// <summary>
        /// Exposes the base class's disposed flag, so the test can see whether the engine's Dispose
        /// reached this unit.
        /// </summary>
        class DisposeRecordingUnit : TestPostProcessUnit
        {
            public DisposeRecordingUnit(PostProcessEngine engine) : base(engine) { }
            public bool IsDisposed { get { return disposed; } }
        }

        [Fact]
        public void BeginDrawEnd_MustAlternate()
        {
            PostProcessEngine engine = Host.Engine();
            GraphicsDevice device = engine.GraphicsDevice;

            // Drawing or ending before BeginPostProcess throws, and so does a second Begin; depth
            // testing stays off between Begin and End.
            Assert.Throws<ApplicationException>(() => engine.DrawOnePixelBorderTexture(4, 4));
            Assert.Throws<ApplicationException>(() => engine.EndPostProcess());
            engine.BeginPostProcess();
            Assert.Throws<ApplicationException>(() => engine.BeginPostProcess());
            Assert.False(device.RenderState.DepthBufferEnable);
            engine.DrawOnePixelBorderTexture(4, 4);
            engine.EndPostProcess();

            Assert.True(device.RenderState.DepthBufferEnable);
            // For a 4x4 texture, one texel in from each edge is 1/4 = 0.25 and 1 - 1/4 = 0.75,
            // which are the coordinates of the first and last corners.
            VertexPositionTexture[] quad = (VertexPositionTexture[])Assert.Single(device.Draws).Vertices;
            Assert.Equal(0.25f, quad[0].TextureCoordinate.X);
            Assert.Equal(0.75f, quad[3].TextureCoordinate.Y);
            Assert.Throws<ApplicationException>(() => engine.EndPostProcess());
        }

        [Fact]
        public void DeviceReset_ToAnotherSize_TellsTheListenersOnce()
        {
            PostProcessEngine engine = Host.Engine();
            List<string> sizes = new List<string>();
            engine.onScreenSizeChanged += (width, height) => sizes.Add(width + "x" + height);

            engine.GraphicsDevice.Reset(Host.Size(800, 600));
            // The second reset keeps the same size, so it must not notify the listeners again.
            engine.GraphicsDevice.Reset(Host.Size(800, 600));

            Assert.Equal(new[] { "800x600" }, sizes);
            Assert.Equal(800, engine.ScreenWidth);
            Assert.Equal(600, engine.ScreenHeight);
        }

        [Fact]
        public void Dispose_DisposesThePostProcessesAndTheScreenRenderer()
        {
            PostProcessEngine engine = Host.Engine();
            DisposeRecordingUnit unit = new DisposeRecordingUnit(engine);
            Host.Apply(engine, unit.ApplyPostProcessToBackBuffer);
            // This is the declaration left bound by the apply, kept so that its disposal can be
            // checked once the engine is gone.
            VertexDeclaration declaration = engine.GraphicsDevice.VertexDeclaration;

            engine.Dispose();

            Assert.True(unit.IsDisposed);
            Assert.True(declaration.IsDisposed);
        }

        [Fact]
        public void PostProcesses_DisposedBeforeTheEngine_ReleaseTheirSceneTargets_AndNoLongerFollowTheScreen()
        {
            PostProcessEngine engine = Host.Engine();
            HDR hdr = new HDR(engine);
            RenderTarget2D scene = hdr.GetSupportRenderTarget();
            DepthStencilBuffer depth = hdr.GetSupportDepthStencil();
            BasePostProcess[] processes = { new GaussianBlur(engine), new Bloom(engine), hdr };
            // GaussianBlur names its offsets SampleOffsets, while Bloom and HDR use
            // GaussianSampleOffsets.
            string[] offsetNames = { "SampleOffsets", "GaussianSampleOffsets", "GaussianSampleOffsets" };
            EffectParameter[] offsets = new EffectParameter[3];
            Vector2[][] before = new Vector2[3][];
            for (int i = 0; i < 3; i++)
            {
                offsets[i] = Host.EffectOf(processes[i]).Parameters[offsetNames[i]];
                before[i] = offsets[i].GetValueVector2Array(9);
                processes[i].Dispose();
            }

            Assert.True(scene.IsDisposed);
            Assert.True(depth.IsDisposed);
            // Had the disposed processes still listened, this reset would have recomputed their
            // offsets for 800x600.
            engine.GraphicsDevice.Reset(Host.Size(800, 600));
            for (int i = 0; i < 3; i++)
            {
                Host.Close(before[i], offsets[i].GetValueVector2Array(9));
            }
        }

        [Fact]
        public void RenderTargetHelper_BindsItsTargetAndDepthBuffer_AndRestoresTheDepthBuffer()
        {
            PostProcessEngine engine = Host.Engine();
            GraphicsDevice device = engine.GraphicsDevice;
            DepthStencilBuffer gameDepthBuffer = new DepthStencilBuffer(device, 1280, 720, DepthFormat.Depth24Stencil8, MultiSampleType.None, 0);
            device.DepthStencilBuffer = gameDepthBuffer;
            // A zero width is refused when the helper is built.
            Assert.Throws<ApplicationException>(() => new RenderTargetHelper(engine, 0, 16));
            RenderTargetHelper helper = new RenderTargetHelper(engine, 32, 16);

            Assert.Throws<ApplicationException>(() => helper.End());
            helper.Begin(0);
            Assert.Throws<ApplicationException>(() => helper.Begin(0));
            RenderTarget2D target = (RenderTarget2D)device.GetRenderTarget(0);
            Assert.Equal(32, target.Width);
            Assert.Equal(16, target.Height);
            Assert.NotNull(device.DepthStencilBuffer);
            // Begin binds a depth buffer of the helper's own in place of the game's one, and End
            // puts the game's one back.
            Assert.NotSame(gameDepthBuffer, device.DepthStencilBuffer);
            helper.End();

            Assert.Same(gameDepthBuffer, device.DepthStencilBuffer);
            Assert.Same(target.GetTexture(), helper.Texture);
            Assert.Throws<ApplicationException>(() => helper.End());
        }

        [Fact]
        public void ApplyOverloads_ReadAndWriteWhereTheyAreTold()
        {
            PostProcessEngine engine = Host.Engine();
            TestPostProcessUnit unit = new TestPostProcessUnit(engine);
            RenderTarget2D source = Host.Target(engine, 64, 32), target = Host.Target(engine, 16, 8);
            Texture2D texture = Host.Target(engine, 8, 4).GetTexture();

            // The overload with no argument reads a resolve texture of the back buffer's full
            // size, and the target-only overload below reuses that same instance.
            Texture backBuffer = Host.Apply(engine, unit.ApplyPostProcessToBackBuffer)[0].Textures[0];
            Assert.IsType<ResolveTexture2D>(backBuffer);
            Assert.Equal("1280x720", Host.SizeOf(backBuffer));

            DrawRecord draw = Host.Apply(engine, () => unit.ApplyPostProcessToRenderTarget(target))[0];
            Assert.Same(backBuffer, draw.Textures[0]);
            Assert.Same(target, draw.RenderTarget);

            draw = Host.Apply(engine, () => unit.ApplyPostProcessToRenderTarget(source, target))[0];
            Assert.Same(source.GetTexture(), draw.Textures[0]);
            Assert.Same(target, draw.RenderTarget);

            // Both back-buffer overloads write to the back buffer, whether the source is a render
            // target or a plain texture.
            draw = Host.Apply(engine, () => unit.ApplyPostProcessToBackBuffer(source))[0];
            Assert.Same(source.GetTexture(), draw.Textures[0]);
            Assert.Null(draw.RenderTarget);

            draw = Host.Apply(engine, () => unit.ApplyPostProcessToBackBuffer(texture))[0];
            Assert.Same(texture, draw.Textures[0]);
            Assert.Null(draw.RenderTarget);
        }

        [Fact]
        public void ServicesProvider_KeepsTheFirstService_AndThrowsForAnUnknownOne()
        {
            PostProcessServicesProvider provider = new PostProcessServicesProvider();
            // A second registration for the same type is ignored, and an unknown type throws
            // instead of giving null.
            provider.AddServices(typeof(string), "first");
            provider.AddServices(typeof(string), "second");

            Assert.Equal("first", provider.GetService(typeof(string)));
            Assert.Throws<ApplicationException>(() => provider.GetService(typeof(int)));
        }
    }
}
