using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Elvivex.PostProcess;
using Elvivex.PostProcess.Utilities;

namespace Elvivex.PostProcess.PostProcess
{
    /// <summary>
    /// Post process that holds a distortion texture; each apply call only begins and ends its
    /// effect and draws nothing.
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
            effectShader.Begin();
            EffectPassCollection effectPassCollection = effectShader.CurrentTechnique.Passes;
         
            effectShader.End();
        }

        public override void Dispose()
        {
            // Guarded so repeated Dispose calls are harmless; the texture is only dropped, not
            // disposed here.
            if(!disposed)
            {
                distortedFilterTexture = null;
                disposed = true;
            }
        }
    }
}
