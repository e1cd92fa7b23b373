/*
 * Gives the tests a graphics device with a chosen back buffer size and a PostProcessEngine over
 * it. It runs applies while collecting the device's draw records, then reads results back: pass
 * names and target sizes as text, and the private effect of a post process. Vectors are compared
 * to six decimal places.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Elvivex.PostProcess.Tests
{
    /// <summary>
    /// The game's part in the tests: a device, an engine over it, and reading back what was drawn.
    /// </summary>
    static class Host
    {
        public static PostProcessEngine Engine(int width = 1280, int height = 720)
        {
            // The device uses the default adapter, hardware type and no window handle, with only
            // the back buffer size set; tests resize it later through GraphicsDevice.Reset with
            // Size.
            return new PostProcessEngine(new GraphicsDevice(GraphicsAdapter.DefaultAdapter, DeviceType.Hardware,
                IntPtr.Zero, Size(width, height)));
        }

        public static PresentationParameters Size(int width, int height)
        {
            PresentationParameters pp = new PresentationParameters();
            pp.BackBufferWidth = width;
            pp.BackBufferHeight = height;
            return pp;
        }

        public static RenderTarget2D Target(PostProcessEngine engine, int width, int height)
        {
            // One mip level, Color format, no multisampling.
            return new RenderTarget2D(engine.GraphicsDevice, width, height, 1, SurfaceFormat.Color, MultiSampleType.None, 0);
        }

        /// <summary>
        /// Runs one apply between BeginPostProcess and EndPostProcess and returns its draws.
        /// </summary>
        public static List<DrawRecord> Apply(PostProcessEngine engine, Action apply)
        {
            // The returned list is the device's own Draws, cleared here, so a list kept from one
            // Apply is emptied and refilled by the next.
            engine.GraphicsDevice.Draws.Clear();
            engine.BeginPostProcess();
            apply();
            engine.EndPostProcess();
            return engine.GraphicsDevice.Draws;
        }

        /// <summary>
        /// "pass -> target size", with "back buffer" for no render target.
        /// </summary>
        public static string Describe(DrawRecord draw)
        {
            // For example "BlurHorizontal -> 1280x720".
            return draw.Pass.Name + " -> " + (draw.RenderTarget == null ? "back buffer"
                : draw.RenderTarget.Width + "x" + draw.RenderTarget.Height);
        }

        public static string SizeOf(Texture texture)
        {
            // A texture that is not a Texture2D throws InvalidCastException here.
            return ((Texture2D)texture).Width + "x" + ((Texture2D)texture).Height;
        }

        public static Effect EffectOf(BasePostProcess postProcess)
        {
            // Reads the non-public instance field effectShader declared on BasePostProcess.
            // Without a field of that name, GetField returns null and the GetValue call throws.
            return (Effect)typeof(BasePostProcess).GetField("effectShader", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(postProcess);
        }

        public static void Close(Vector2 expected, Vector2 actual)
        {
            // Each component is rounded to six decimal places before comparing.
            Assert.Equal(expected.X, actual.X, 6);
            Assert.Equal(expected.Y, actual.Y, 6);
        }

        public static void Close(Vector2[] expected, Vector2[] actual)
        {
            // Lengths are checked first, so a short actual array fails here rather than with an
            // index error.
            Assert.Equal(expected.Length, actual.Length);
            for (int i = 0; i < expected.Length; i++)
            {
                Close(expected[i], actual[i]);
            }
        }
    }
}
