/*
 * Runs a one-pass full-screen shader with the processed image bound to texture slot 0 and
 * DistortedFilterTexture bound to slot 1, and writes the result into the given render target. It
 * draws through DrawFullScreenQuad, so it must run between BeginPostProcess and EndPostProcess on
 * the engine, which throws otherwise.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Elvivex.PostProcess;
using Elvivex.PostProcess.Utilities;

namespace Elvivex.PostProcess.PostProcess
{
    /// <summary>
    /// Post process that moves each pixel of its input by the signed offset that the red and green
    /// of DistortedFilterTexture hold.
    /// </summary>
    public class Distortion : BasePostProcess
    {
        Texture2D distortedFilterTexture;
        public Texture2D DistortedFilterTexture
        {
            get { return distortedFilterTexture; }
            set { distortedFilterTexture = value; }
        }

        public Distortion(PostProcessEngine postProcessEngine) : base(postProcessEngine, "PostProcess.Effect.Distortion")
        {

        }

        public override void ApplyPostProcessToRenderTarget(Texture2D processedTexture, RenderTarget2D targetRenderTarget)
        {
            postProcessEngine.SetTargetTexture(processedTexture, 0);
            postProcessEngine.SetTargetTexture(distortedFilterTexture, 1);
            // The target is set before the effect begins, so the single pass draws into it rather
            // than into whatever target was bound before.
            postProcessEngine.SetRenderTarget(0, targetRenderTarget);
            effectShader.Begin();
            EffectPassCollection effectPassCollection = effectShader.CurrentTechnique.Passes;

            effectPassCollection[0].Begin();
            postProcessEngine.DrawFullScreenQuad();
            effectPassCollection[0].End();

            effectShader.End();
        }

        public override void Dispose()
        {
            if(!disposed)
            {
                // Only the reference is dropped; the filter texture is not disposed here, so
                // whoever created it still has to release it.
                distortedFilterTexture = null;
                disposed = true;
            }
        }
    }
}
