/*
 * A minimal post process that loads the effect named "Test", selects "Technique1" once the effect
 * has loaded, and draws the processed texture through that technique's first pass onto the target
 * render target as a single full-screen quad.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Elvivex.PostProcess;
namespace Elvivex.PostProcess.PostProcess
{
    public class TestPostProcessUnit : BasePostProcess
    {


        public TestPostProcessUnit(PostProcessEngine ppEngine)
            : base(ppEngine, "Test")
        {


        }
        protected override void OnFinishedLoadingEffect()
        {

            effectShader.CurrentTechnique = effectShader.Techniques["Technique1"];
        }
        public override void ApplyPostProcessToRenderTarget(Texture2D processedTexture, RenderTarget2D targetRenderTarget)
        {
            postProcessEngine.SetTargetTexture(processedTexture, 0);
            // The target is bound before Begin so the pass draws into it; the call must run
            // between the engine's BeginPostProcess and EndPostProcess.
            postProcessEngine.SetRenderTarget(0, targetRenderTarget);
            effectShader.Begin();
            EffectPassCollection effectPassCollection = effectShader.CurrentTechnique.Passes;
            
            effectPassCollection[0].Begin();
            postProcessEngine.DrawFullScreenQuad();
            effectPassCollection[0].End();
            
            effectShader.End();
        }

        /// <summary>
        /// The class declares no fields of its own, so Dispose only marks itself done.
        /// </summary>
        public override void Dispose()
        {
            if(!disposed)
            {
                disposed = true;
            }
        }
    }
}
