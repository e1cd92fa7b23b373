using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Elvivex.PostProcess.PostProcess;
using Elvivex.PostProcess.Utilities;
using Xunit;

namespace Elvivex.PostProcess.Tests
{
    public class BloomTests
    {
        [Fact]
        public void Bloom_BrightPassesDownScalesBlursAndCombines()
        {
            PostProcessEngine engine = Host.Engine();
            Bloom bloom = new Bloom(engine);

            List<DrawRecord> draws = Host.Apply(engine, bloom.ApplyPostProcessToBackBuffer);

            // With the 1280x720 screen, the bright pass writes at half size (640x360), and the
            // down scale and both blur passes work at a quarter (320x180) before the combine draws
            // to the back buffer.
            Assert.Equal(new[] { "BrightPass -> 640x360", "DownScale -> 320x180", "BlurHorizontal -> 320x180",
                "BlurVertical -> 320x180", "Combine -> back buffer" }, draws.Select(Host.Describe));
            Texture scene = draws[0].Textures[0];
            Assert.Equal("1280x720", Host.SizeOf(scene));
            // Targets alternate: the horizontal blur reads the down scale's texture into a second
            // quarter-size target, and the vertical blur writes back into the down scale's target,
            // so the combine gets the untouched scene in slot 0 and the blurred result in slot 1.
            Assert.Same(draws[0].RenderTarget.GetTexture(), draws[1].Textures[1]);
            Assert.NotSame(draws[1].RenderTarget, draws[2].RenderTarget);
            Assert.Same(draws[1].RenderTarget.GetTexture(), draws[2].Textures[1]);
            Assert.Same(draws[1].RenderTarget, draws[3].RenderTarget);
            Assert.Same(draws[2].RenderTarget.GetTexture(), draws[3].Textures[1]);
            Assert.Same(scene, draws[4].Textures[0]);
            Assert.Same(draws[3].RenderTarget.GetTexture(), draws[4].Textures[1]);
        }

        [Fact]
        public void Bloom_SampleCountSwitchesTechniqueOffsetsAndWeights_AndThresholdIsClamped()
        {
            PostProcessEngine engine = Host.Engine();
            Bloom bloom = new Bloom(engine);
            Effect effect = Host.EffectOf(bloom);
            Assert.Equal("BloomGaussianBlurNine", effect.CurrentTechnique.Name);

            bloom.GaussianScale = 1.5f;
            bloom.GaussianSample = GaussianSampleCount.Fifteen;

            Assert.Equal("BloomGaussianBlurFifteen", effect.CurrentTechnique.Name);
            Vector2[] expected = new Vector2[15];
            // The expected offsets come from the library's own Gaussian helper with the texel size
            // of the 320x180 blur targets, so this checks the wiring rather than the formula.
            Gaussian.CreateGaussianSampleOffset(1f / 320, 1f / 180, 15, expected);
            Host.Close(expected, effect.Parameters["GaussianSampleOffsets"].GetValueVector2Array(15));
            // The weights must sum to the GaussianScale of 1.5 to five decimals, and a positive
            // fifteenth weight shows that the array was filled past the nine-tap length.
            Assert.Equal(1.5f, effect.Parameters["GaussianSampleWeights"].GetValueSingleArray(15).Sum(), 5);
            Assert.True(effect.Parameters["GaussianSampleWeights"].GetValueSingleArray(15)[14] > 0);

            // 2 is clamped down to 1, and -1 up to 0.
            bloom.BrightPassThreshold = 2;
            Assert.Equal(1, effect.Parameters["BrightPassThreshold"].GetValueSingle());
            bloom.BrightPassThreshold = -1;
            Assert.Equal(0, effect.Parameters["BrightPassThreshold"].GetValueSingle());
        }

        [Fact]
        public void Bloom_AfterAResize_UsesTargetsAndOffsetsOfTheNewSize()
        {
            PostProcessEngine engine = Host.Engine();
            Bloom bloom = new Bloom(engine);
            Effect effect = Host.EffectOf(bloom);

            engine.GraphicsDevice.Reset(Host.Size(800, 600));
            List<DrawRecord> draws = Host.Apply(engine, bloom.ApplyPostProcessToBackBuffer);

            Assert.Equal(new[] { "BrightPass -> 400x300", "DownScale -> 200x150", "BlurHorizontal -> 200x150",
                "BlurVertical -> 200x150", "Combine -> back buffer" }, draws.Select(Host.Describe));
            // After the reset to 800x600, the bright pass offset is half a texel of the screen,
            // the down scale offset is half a texel of the 400x300 bright pass target, and blur
            // offset 1 is 1.5 texels of the 200x150 blur target.
            Host.Close(new Vector2(-0.5f / 800, -0.5f / 600), effect.Parameters["BrightPassOffsets"].GetValueVector2Array(4)[0]);
            Host.Close(new Vector2(-0.5f / 400, -0.5f / 300), effect.Parameters["DownScaleSampleOffsets"].GetValueVector2Array(4)[0]);
            Host.Close(new Vector2(1.5f / 200, 1.5f / 150), effect.Parameters["GaussianSampleOffsets"].GetValueVector2Array(9)[1]);
        }
    }
}
