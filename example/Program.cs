using System;
using Microsoft.Xna.Framework.Graphics;
using Elvivex.PostProcess;
using Elvivex.PostProcess.PostProcess;

// Applies each post process to a 1280x720 back buffer and prints the draws that it made.
class Program
{
    static void Main()
    {
        // The host's part: the game's device (here the XNA stand-in's).
        PresentationParameters pp = new PresentationParameters();
        pp.BackBufferWidth = 1280;
        pp.BackBufferHeight = 720;
        GraphicsDevice device = new GraphicsDevice(GraphicsAdapter.DefaultAdapter, DeviceType.Hardware, IntPtr.Zero, pp);

        using (PostProcessEngine engine = new PostProcessEngine(device))
        {
            Distortion distortion = new Distortion(engine);
            // The helper's texture is only handed over and nothing is ever drawn into it here, so
            // Distortion reads a blank 256x256 texture.
            distortion.DistortedFilterTexture = new RenderTargetHelper(engine, 256, 256).Texture;
            HDR hdr = new HDR(engine);

            Run(engine, "TestPostProcessUnit", new TestPostProcessUnit(engine).ApplyPostProcessToBackBuffer);
            Run(engine, "SmartBlur", new SmartBlur(engine).ApplyPostProcessToBackBuffer);
            Run(engine, "Distortion", distortion.ApplyPostProcessToBackBuffer);
            Run(engine, "Bloom", new Bloom(engine).ApplyPostProcessToBackBuffer);
            Run(engine, "GaussianBlur", new GaussianBlur(engine).ApplyPostProcessToBackBuffer);
            // HDR reads the scene that the game drew into its support render target.
            Run(engine, "HDR", () => hdr.ApplyPostProcessToBackBuffer(hdr.GetSupportRenderTarget()));
        }
    }

    static void Run(PostProcessEngine engine, string name, Action apply)
    {
        GraphicsDevice device = engine.GraphicsDevice;
        // Draws holds the device's whole history, so the count taken before the run lets the loop
        // below skip the draws of earlier processes.
        int first = device.Draws.Count;
        engine.BeginPostProcess();
        apply();
        engine.EndPostProcess();

        Console.WriteLine(name + ":");
        for (int i = first; i < device.Draws.Count; i++)
        {
            DrawRecord draw = device.Draws[i];
            // A null target means the back buffer, which has no resource object, so its size comes
            // from the engine.
            string target = draw.RenderTarget == null
                ? "back buffer " + engine.ScreenWidth + "x" + engine.ScreenHeight
                : "render target " + draw.RenderTarget.Width + "x" + draw.RenderTarget.Height;
            Console.Write("  " + draw.Pass.Name + " -> " + target + "; slots:");
            for (int slot = 0; slot < 3; slot++)
            {
                Texture2D texture = (Texture2D)draw.Textures[slot];
                Console.Write(" " + slot + "=" + (texture == null ? "-" : texture.Width + "x" + texture.Height));
            }
            Console.WriteLine();
        }
    }
}
