using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Elvivex.PostProcess.PostProcess
{
  /// <summary>
  /// Blurs its input by averaging a 4x4 grid of samples around each pixel.
  /// </summary>
  public class SmartBlur : BasePostProcess
  {
    EffectParameter ep_sampleOffsets;

    /// <summary>
    /// The size sets the texel spacing of the sample offsets.
    /// </summary>
    public SmartBlur(PostProcessEngine postProcessEngine, int renderTargetWidth, int renderTargetHeight)
      : base(postProcessEngine, "PostProcess.Effect.SmartBlur")
    {
      ChangeRenderTargetSize(renderTargetWidth, renderTargetHeight);
    }
    public SmartBlur(PostProcessEngine postProcessEngine)
      : this(postProcessEngine, postProcessEngine.ScreenWidth, postProcessEngine.ScreenHeight)
    {
    }

    protected override void OnFinishedLoadingEffect()
    {
      ep_sampleOffsets = effectShader.Parameters["SampleOffsets"];
    }

    public override void ApplyPostProcessToRenderTarget(Texture2D processedTexture, RenderTarget2D targetRenderTarget)
    {
      postProcessEngine.SetTargetTexture(processedTexture, 0);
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
      if (!disposed)
      {
        effectShader = null;
        disposed = true;
      }
    }

    public void ChangeRenderTargetSize(int renderTargetWidth,int renderTargetHeight)
    {
      ResetSampleOffsetsAndSettingEffectValue(1f / renderTargetWidth, 1f / renderTargetHeight);
    }


    /// <summary>
    /// This fills a 4x4 grid of half-texel offsets, from -1.5 to 1.5 texels, and sends it to the effect.
    /// </summary>
    private void ResetSampleOffsetsAndSettingEffectValue(float normTexelRenderTargetWidth, float normTexelRenderTargetHeight)
    {
      int size = 16;
      Vector2[] vectorArray = new Vector2[size];
      int sampleIndex = 0;
      for (int x = -2; x < 2; x++)
      {
        for (int y = -2; y < 2; y++)
        {
          vectorArray[sampleIndex].X = (x + 0.5f) * normTexelRenderTargetWidth;
          vectorArray[sampleIndex].Y = (y + 0.5f) * normTexelRenderTargetHeight;
          sampleIndex++;
        }
      }
      ep_sampleOffsets.SetValue(vectorArray);
    }
  }
}
