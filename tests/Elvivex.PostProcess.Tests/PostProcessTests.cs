/*
 * Checks three single-pass post processes: TestPostProcessUnit, SmartBlur and Distortion. Each
 * test asserts that exactly one draw is recorded, names its pass and target, and checks which
 * textures it read. The SmartBlur test also reads back its sample offsets.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Elvivex.PostProcess.PostProcess;
using Xunit;

namespace Elvivex.PostProcess.Tests
{
    public class PostProcessTests
    {
        [Fact]
        public void TestPostProcessUnit_CopiesIntoTheTargetItIsGiven()
        {
            PostProcessEngine engine = Host.Engine();
            TestPostProcessUnit unit = new TestPostProcessUnit(engine);
            RenderTarget2D target = Host.Target(engine, 320, 180);
            RenderTargetHelper other = new RenderTargetHelper(engine, 64, 64);
            // Begin and End on a 64x64 helper give a texture distinct from the target, so the
            // copy's input can be told apart from its output.
            other.Begin(0);
            other.End();
            Texture2D input = other.Texture;

            DrawRecord draw = Assert.Single(Host.Apply(engine, () => unit.ApplyPostProcessToRenderTarget(input, target)));

            Assert.Equal("Copy -> 320x180", Host.Describe(draw));
            Assert.Same(input, draw.Textures[0]);
        }

        [Fact]
        public void SmartBlur_AveragesA4x4GridAroundEachPixel()
        {
            PostProcessEngine engine = Host.Engine();
            SmartBlur smartBlur = new SmartBlur(engine, 320, 160);

            DrawRecord draw = Assert.Single(Host.Apply(engine, smartBlur.ApplyPostProcessToBackBuffer));

            Assert.Equal("Average16 -> back buffer", Host.Describe(draw));
            // The input is the 1280x720 back buffer image, while the offsets use the 320x160 size
            // given to SmartBlur.
            Assert.Equal("1280x720", Host.SizeOf(draw.Textures[0]));
            Vector2[] offsets = Host.EffectOf(smartBlur).Parameters["SampleOffsets"].GetValueVector2Array(16);
            // The 16 offsets span -1.5 to 1.5 texels on each axis. Entries 0 and 3 share X, so Y
            // changes first within each group of four.
            Host.Close(new Vector2(-1.5f / 320, -1.5f / 160), offsets[0]);
            Host.Close(new Vector2(-1.5f / 320, 1.5f / 160), offsets[3]);
            Host.Close(new Vector2(1.5f / 320, 1.5f / 160), offsets[15]);
        }

        [Fact]
        public void Distortion_ReadsItsInputAndTheDistortionMap()
        {
            PostProcessEngine engine = Host.Engine();
            Distortion distortion = new Distortion(engine);
            distortion.DistortedFilterTexture = Host.Target(engine, 256, 256).GetTexture();
            RenderTarget2D source = Host.Target(engine, 640, 360), target = Host.Target(engine, 640, 360);

            DrawRecord draw = Assert.Single(Host.Apply(engine, () => distortion.ApplyPostProcessToRenderTarget(source, target)));

            Assert.Equal("Distort -> 640x360", Host.Describe(draw));
            Assert.Same(target, draw.RenderTarget);
            Assert.Same(source.GetTexture(), draw.Textures[0]);
            // Slot 0 holds the input and slot 1 the distortion map set through
            // DistortedFilterTexture.
            Assert.Same(distortion.DistortedFilterTexture, draw.Textures[1]);
        }
    }
}
