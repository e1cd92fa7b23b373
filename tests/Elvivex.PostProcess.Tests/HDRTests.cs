/*
 * Checks HDR's full pass chain from the scene target to the back buffer, and the texture
 * coordinates and offsets of two of its reductions. Also checks how a device reset replaces its
 * scene target and depth buffer, and how WhiteCutoff reaches the effect. The scene target comes
 * from GetSupportRenderTarget, and each test reads the draws that Host.Apply records.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Elvivex.PostProcess.PostProcess;
using Xunit;

namespace Elvivex.PostProcess.Tests
{
    public class HDRTests
    {
        [Fact]
        public void HDR_MeasuresLuminanceBloomsAndToneMapsTheScene()
        {
            PostProcessEngine engine = Host.Engine();
            HDR hdr = new HDR(engine);
            RenderTarget2D scene = hdr.GetSupportRenderTarget();

            List<DrawRecord> draws = Host.Apply(engine, () => hdr.ApplyPostProcessToBackBuffer(scene));

            // Traced at 1280x720, the scene is first reduced to a quarter per side, 320x180.
            // Luminance then goes 64x64, 16x16, 4x4, 1x1. The bright pass target is 322x182, and
            // the bloom is blurred at 162x92 before the final combine.
            Assert.Equal(new[] { "DownScale4x4 -> 320x180", "LogLuminance -> 64x64", "LuminanceDownScale -> 16x16",
                "LuminanceDownScale -> 4x4", "FinalLuminance -> 1x1", "BrightPass -> 322x182", "DownScale2x2 -> 162x92",
                "BlurHorizontal -> 162x92", "BlurVertical -> 162x92", "FinalCombine -> back buffer" }, draws.Select(Host.Describe));
            Assert.Same(scene.GetTexture(), draws[0].Textures[0]);
            // The 2x2 downscale and the vertical blur share one target while the horizontal blur
            // writes to another, so the blurred bloom ends in the target the downscale first
            // filled.
            Assert.Same(draws[6].RenderTarget, draws[8].RenderTarget);
            Assert.NotSame(draws[6].RenderTarget, draws[7].RenderTarget);
            // The final combine reads the scene in slot 0, the blurred bloom in slot 1 and the 1x1
            // luminance in slot 2.
            Assert.Same(scene.GetTexture(), draws[9].Textures[0]);
            Assert.Same(draws[8].RenderTarget.GetTexture(), draws[9].Textures[1]);
            Assert.Same(draws[4].RenderTarget.GetTexture(), draws[9].Textures[2]);
            // Alpha blending is expected to be on once EndPostProcess has run.
            Assert.True(engine.GraphicsDevice.RenderState.AlphaBlendEnable);
        }

        [Fact]
        public void HDR_ReadsTheBrightPassBorderAndTheLuminanceBlocksCentred()
        {
            PostProcessEngine engine = Host.Engine();
            HDR hdr = new HDR(engine);

            List<DrawRecord> draws = Host.Apply(engine, hdr.ApplyPostProcessToBackBuffer);

            VertexPositionTexture[] quad = (VertexPositionTexture[])draws[6].Vertices;
            // The downscale of the 322x182 bright pass reads from one texel in on each side,
            // skipping its outer border: its corners sit at 1/322 and 1 - 1/322 across.
            Host.Close(new Vector2(1f / 322, 1f / 182), quad[0].TextureCoordinate);
            Host.Close(new Vector2(1 - 1f / 322, 1 - 1f / 182), quad[3].TextureCoordinate);
            // The last reduction, of the 4x4 target into 1x1, reads a 4x4 block around its centre.
            Vector2[] offsets = Host.EffectOf(hdr).Parameters["SixteenDownScaleSamplerOffset"].GetValueVector2Array(16);
            Host.Close(new Vector2(-1.5f / 4, -1.5f / 4), offsets[0]);
            Host.Close(new Vector2(1.5f / 4, 1.5f / 4), offsets[15]);
        }

        [Fact]
        public void HDR_AfterAResize_MakesItsSceneTargetsAtTheNewSize()
        {
            PostProcessEngine engine = Host.Engine();
            HDR hdr = new HDR(engine);
            RenderTarget2D oldScene = hdr.GetSupportRenderTarget();
            DepthStencilBuffer oldDepth = hdr.GetSupportDepthStencil();

            engine.GraphicsDevice.Reset(Host.Size(800, 600));

            // The reset disposes the old scene target and depth buffer, so a caller holding them
            // must fetch new ones from the getters.
            Assert.True(oldScene.IsDisposed);
            Assert.True(oldDepth.IsDisposed);
            Assert.Equal(800, hdr.GetSupportRenderTarget().Width);
            Assert.Equal(600, hdr.GetSupportRenderTarget().Height);
            Assert.NotSame(oldDepth, hdr.GetSupportDepthStencil());
            Assert.Equal("FinalCombine -> back buffer", Host.Describe(Host.Apply(engine, hdr.ApplyPostProcessToBackBuffer).Last()));
        }

        [Fact]
        public void HDR_WhiteCutoff_ReachesTheEffectSquared()
        {
            HDR hdr = new HDR(Host.Engine());
            Effect effect = Host.EffectOf(hdr);
            Assert.Equal(0.01f, effect.Parameters["WhiteCutoff"].GetValueSingle());

            hdr.WhiteCutoff = 0.3f;

            // 0.3 squared is 0.09; comparing to six decimal places allows for float rounding in
            // the square.
            Assert.Equal(0.09f, effect.Parameters["WhiteCutoff"].GetValueSingle(), 6);
        }
    }
}
