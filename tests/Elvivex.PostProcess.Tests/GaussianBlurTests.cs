/*
 * Checks GaussianBlur's two-pass draw order, how its target size and sample offsets behave across
 * a device reset and a quality change, and its weight tables. Each test builds its own engine
 * through Host and runs one apply between BeginPostProcess and EndPostProcess. It then reads the
 * recorded draws and the effect's SampleWeights and SampleOffsets parameters back.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Elvivex.PostProcess.PostProcess;
using Elvivex.PostProcess.Utilities;
using Xunit;

namespace Elvivex.PostProcess.Tests
{
    public class GaussianBlurTests
    {
        [Fact]
        public void GaussianBlur_BlursHorizontallyIntoItsTarget_ThenVerticallyIntoTheOutput()
        {
            PostProcessEngine engine = Host.Engine();
            GaussianBlur blur = new GaussianBlur(engine);
            RenderTarget2D source = Host.Target(engine, 1280, 720), target = Host.Target(engine, 1280, 720);

            List<DrawRecord> draws = Host.Apply(engine, () => blur.ApplyPostProcessToRenderTarget(source, target));

            // The horizontal pass writes into the blur's own 1280x720 target, not the caller's.
            // The next three lines chain the source to the first pass, the first pass's target to
            // the second pass, and the second pass to the given target.
            Assert.Equal(new[] { "BlurHorizontal -> 1280x720", "BlurVertical -> 1280x720" }, draws.Select(Host.Describe));
            Assert.Same(source.GetTexture(), draws[0].Textures[0]);
            Assert.Same(draws[0].RenderTarget.GetTexture(), draws[1].Textures[0]);
            Assert.Same(target, draws[1].RenderTarget);
            // The nine default weights are expected to sum to 2, to five decimal places.
            Assert.Equal(2f, Host.EffectOf(blur).Parameters["SampleWeights"].GetValueSingleArray(9).Sum(), 5);
        }

        [Fact]
        public void GaussianBlur_OfAGivenSize_KeepsItsTargetAndOffsetsOnAResize_AndRecomputesThemOnAQualityChange()
        {
            PostProcessEngine engine = Host.Engine();
            GaussianBlur blur = new GaussianBlur(engine, 320, 240);
            Effect effect = Host.EffectOf(blur);

            engine.GraphicsDevice.Reset(Host.Size(800, 600));
            blur.Quality = GaussianSampleCount.Fifteen;

            Assert.Equal("GaussianBlurFifteen", effect.CurrentTechnique.Name);
            Vector2[] expected = new Vector2[15];
            // The expected offsets come from the 320x240 size given at construction, not from the
            // 800x600 of the reset, so a fixed-size blur keeps its texel size through a resize.
            Gaussian.CreateGaussianSampleOffset(1f / 320, 1f / 240, 15, expected);
            Host.Close(expected, effect.Parameters["SampleOffsets"].GetValueVector2Array(15));
            // A positive last weight shows the weight table was rebuilt for all fifteen samples,
            // not only the technique.
            Assert.True(effect.Parameters["SampleWeights"].GetValueSingleArray(15)[14] > 0);
            List<DrawRecord> draws = Host.Apply(engine, blur.ApplyPostProcessToBackBuffer);
            Assert.Equal("BlurHorizontal -> 320x240", Host.Describe(draws[0]));
        }

        [Fact]
        public void GaussianBlur_OfTheScreenSize_TakesItsTargetAndOffsetsAtTheNewSizeOnAResize()
        {
            PostProcessEngine engine = Host.Engine();
            GaussianBlur blur = new GaussianBlur(engine);

            engine.GraphicsDevice.Reset(Host.Size(800, 600));

            Assert.Equal("BlurHorizontal -> 800x600", Host.Describe(Host.Apply(engine, blur.ApplyPostProcessToBackBuffer)[0]));
            // Sample 1 sits 1.5 texels out at the new size: 1.5/800 = 0.001875 and 1.5/600 =
            // 0.0025.
            Host.Close(new Vector2(1.5f / 800, 1.5f / 600), Host.EffectOf(blur).Parameters["SampleOffsets"].GetValueVector2Array(9)[1]);
        }

        [Fact]
        public void GaussianBlur_AtNoDeviation_PutsAllTheWeightAtTheCentre()
        {
            GaussianBlur blur = new GaussianBlur(Host.Engine());

            // A deviation of -1 is expected to leave a weight of 2 on sample 0 and zero on the
            // rest, the same total as the default table.
            blur.GaussianStandardDeviation = -1;

            Assert.Equal(new float[] { 2, 0, 0, 0, 0, 0, 0, 0, 0 },
                Host.EffectOf(blur).Parameters["SampleWeights"].GetValueSingleArray(9));
        }
    }
}
