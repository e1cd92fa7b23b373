using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Elvivex.PostProcess.PostProcess
{
  /// <summary>
  /// The class only loads its effect. It renders nothing itself.
  /// </summary>
  public class SmartBlur : BasePostProcess
  {
    /// <summary>
    /// The size arguments are ignored; no offsets are computed at construction.
    /// </summary>
    public SmartBlur(PostProcessEngine postProcessEngine, int renderTargetWidth, int renderTargetHeight)
      : base(postProcessEngine, "PostProcess.Effect.SmartBlur")
    {
    }
    public SmartBlur(PostProcessEngine postProcessEngine)
      : this(postProcessEngine, postProcessEngine.ScreenWidth, postProcessEngine.ScreenHeight)
    {
    }

    protected override void OnFinishedLoadingEffect()
    {
    }

    public void ChangeRenderTargetSize(int renderTargetWidth,int renderTargetHeight)
    {
      ResetSampleOffsetsAndSettingEffectValue(1f / renderTargetWidth, 1f / renderTargetHeight);
    }


    /// <summary>
    /// This fills a local array with a 4x4 grid of half-texel offsets, from -1.5 to 1.5 texels.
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
    }
  }
}
