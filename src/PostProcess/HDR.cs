/*
 * Runs an HDR tone-mapping and bloom chain over a scene texture in nine effect passes. The scene
 * is first drawn into a downscale target, and its luminance is reduced through 64, 16, 4 and 1
 * pixel square targets. The bright parts are then extracted into a bordered target and blurred by
 * a downscale followed by horizontal and vertical Gaussian passes. Finally the scene, the bloom
 * and the 1x1 luminance are combined into the caller's target. Texture slots 0, 1 and 2 carry data
 * between these steps. Every sized target and sample table is rebuilt on a screen size change,
 * which needs the surface format chosen and the effect parameters fetched beforehand.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Elvivex.PostProcess.Utilities;

namespace Elvivex.PostProcess.PostProcess
{
  /// <summary>
  /// Uses effectShader, postProcessEngine and disposed from BasePostProcess.
  /// </summary>
  public class HDR : BasePostProcess
  {
    /// <summary>
    /// Number of luminance reduction targets; entry i is (1 &lt;&lt; 2i) pixels square, so a count
    /// of 4 gives sizes 1, 4, 16 and 64.
    /// </summary>
    private const int LUMINANCE_TEXTURE_COUNT = 4;
    /// <summary>
    /// Format for every intermediate target and the support scene target, picked once by
    /// CheckSupportDevice: Rgba64 where the adapter can filter it, otherwise Color.
    /// </summary>
    private SurfaceFormat supportSurfaceFormat;
    /// <summary>
    /// Targets for the downscaled scene (pass 0 output) and the bright pass, which is the downscale
    /// size plus a one-pixel border on each side.
    /// </summary>
    private RenderTargetHelper downscale_RenderTargetHelper,
      brightpass_renderTargetHelper;
    /// <summary>
    /// Two equal blur targets used as a ping-pong pair; after GaussianBlur the finished bloom is in
    /// entry 0.
    /// </summary>
    private RenderTargetHelper[] blur_renderTargetHelper;
    /// <summary>
    /// Luminance chain ordered from the 1x1 entry at index 0 up to the 64x64 entry at index 3;
    /// MeasureLuminance fills it from the top index down.
    /// </summary>
    private LuminanceData[] luminance_renderTargetHelper;
    /// <summary>
    /// Offset tables for the scene downscale (16 entries) and the bright-pass-to-blur downscale (4
    /// entries). They are built on resize and uploaded during each frame.
    /// </summary>
    private Vector2[] downScaleSceneSampleOffsets, scaleSceneToBlurSampleOffsets;
    /// <summary>
    /// Size of each blur target with its border included; the inner drawing area is two pixels
    /// smaller on each axis.
    /// </summary>
    private int blurRenderTargetWidth, blurRenderTargetHeight;
    private int downScaleWidth, downScaleHeight;
    /// <summary>
    /// Handles fetched in OnFinishedLoadingEffect. The property setters and
    /// ScreenSizeChangedCallBack write through them, so they must be fetched before either runs.
    /// </summary>
    private EffectParameter ep_4x4downscaleSampleOffsets, ep_3x3downscaleSampleOffsets,
      ep_2x2downscaleSampleOffsets, ep_gaussianSampleWeights, ep_gaussianSampleOffsets,
      ep_brightpassThreshold, ep_bloomIntensityScale, ep_whiteCutoff, ep_greyMiddleTone;
    /// <summary>
    /// Bits per channel matching supportSurfaceFormat (16 for Rgba64, 8 for Color); LuminanceData
    /// uses it to choose its own format.
    /// </summary>
    private int channelBit = 8;
    /// <summary>
    /// Uploads to the effect only when the value changes; no range check is applied.
    /// </summary>
    public float GreyMiddleTone
    {
      get { return greyMiddleTone; }
      set
      {
        if (greyMiddleTone != value)
        {
          greyMiddleTone = value;
          ep_greyMiddleTone.SetValue(greyMiddleTone);
        }
      }
    }

    /// <summary>
    /// Default standard deviation for the Gaussian weights; GaussianStandardDeviation adjusts
    /// whatever is set.
    /// </summary>
    private float gaussianStandardDeviationAmount = 2;
    public float BloomIntensityScale
    {
      get { return bloomIntensityScale; }
      set
      {
        if (bloomIntensityScale != value)
        {
          bloomIntensityScale = value;
          ep_bloomIntensityScale.SetValue(bloomIntensityScale);
        }
      }
    }

    private float gaussianScale = 1;
    /// <summary>
    /// A change rebuilds all nine Gaussian weights and uploads the whole array, not a single value.
    /// </summary>
    public float GaussianScale
    {
      get { return gaussianScale; }
      set
      {
        if (gaussianScale != value)
        {
          gaussianScale = value;
          ResetGaussianSampleWeightsAndSettingEffectValue();
        }
      }
    }

    public float GaussianStandardDeviation
    {
      get { return gaussianStandardDeviationAmount; }
      set
      {
        // Negative deviations are stored as 0 before the epsilon step below.
        if (value < 0)
          value = 0;

        if (gaussianStandardDeviationAmount != value)
        {
          gaussianStandardDeviationAmount = value;
          // Adding float.Epsilon keeps a zero deviation from staying exactly zero: setting 0
          // stores the smallest positive float. Setting 2 stores 2, because epsilon is far below
          // float precision at that magnitude.
          gaussianStandardDeviationAmount += float.Epsilon;
          ResetGaussianSampleWeightsAndSettingEffectValue();
        }
      }
    }

    private float brightPassThreshold = 0.5f;
    public float BrightPassThreshold
    {
      get { return brightPassThreshold; }
      set
      {
        if (brightPassThreshold != value)
        {
          // The change check compares the unclamped value, but the clamped value is what gets
          // stored. Setting 1.5 stores 1, and setting 1.5 again passes the check and uploads 1
          // once more.
          brightPassThreshold = MathHelper.Clamp(value, 0, 1);
          ep_brightpassThreshold.SetValue(brightPassThreshold);
        }
      }
    }
    private float greyMiddleTone = 0.18f;
    private float bloomIntensityScale = 0.5f;
    private float whiteCutoff = 0.1f;
    public float WhiteCutoff
    {
      get { return whiteCutoff; }
      set
      {
        if (whiteCutoff != value)
        {
          whiteCutoff = value;
          // The effect receives the square: 0.1 is stored here and 0.01 is sent, while the getter
          // returns the unsquared value.
          ep_whiteCutoff.SetValue(whiteCutoff * whiteCutoff);
        }
      }
    }
    /// <summary>
    /// Back-buffer sized scene target and depth buffer that callers can render into; each stays
    /// null until first requested and is reset to null on resize.
    /// </summary>
    RenderTarget2D supportSceneRenderTarget;
    DepthStencilBuffer supportSceneDepthStencil;
    public HDR(PostProcessEngine postProcessEngine)
      : base(postProcessEngine, "PostProcess.Effect.HDR")
    {
      // Must run before the resize callback, since every target created there uses
      // supportSurfaceFormat and channelBit.
      CheckSupportDevice();

      // Builds all sized targets and offset tables for the current screen, which requires the
      // effect parameter handles to be fetched already.
      ScreenSizeChangedCallBack(this.postProcessEngine.ScreenWidth,
        this.postProcessEngine.ScreenHeight);
    }

    /// <summary>
    /// Looks up each parameter by name once, so per-frame and setter code writes through cached
    /// handles.
    /// </summary>
    protected override void OnFinishedLoadingEffect()
    {
      ep_4x4downscaleSampleOffsets = effectShader.Parameters["SixteenDownScaleSamplerOffset"];
      ep_3x3downscaleSampleOffsets = effectShader.Parameters["NineDownScaleSampleOffset"];
      ep_2x2downscaleSampleOffsets = effectShader.Parameters["FourDownScaleSampleOffset"];
      ep_gaussianSampleWeights = effectShader.Parameters["GaussianSampleWeights"];
      ep_gaussianSampleOffsets = effectShader.Parameters["GaussianSampleOffsets"];
      ep_brightpassThreshold = effectShader.Parameters["BrightPassThreshold"];
      ep_bloomIntensityScale = effectShader.Parameters["BloomIntensityScale"];
      ep_greyMiddleTone = effectShader.Parameters["GreyMiddleTone"];
      ep_whiteCutoff = effectShader.Parameters["WhiteCutoff"];
    }

    /// <summary>
    /// Disposes and recreates every screen-dependent target, then rebuilds the sample tables. Each
    /// old target is disposed before its replacement, so repeated resizes do not pile up GPU
    /// resources.
    /// </summary>
    protected override void ScreenSizeChangedCallBack(int screenWidth, int screenHeight)
    {
      downScaleWidth = Utils.ScaleCropScreen(screenWidth, 4);
      downScaleHeight = Utils.ScaleCropScreen(screenHeight, 4);

      if (downscale_RenderTargetHelper != null)
      {
        downscale_RenderTargetHelper.Dispose();
        downscale_RenderTargetHelper = null;
      }
      downscale_RenderTargetHelper = new RenderTargetHelper(postProcessEngine,
        downScaleWidth, downScaleHeight, supportSurfaceFormat);

      // The support target and depth buffer are only dropped here; the Get methods recreate them
      // at the new back-buffer size on their next call.
      if (supportSceneRenderTarget != null)
      {
        supportSceneRenderTarget.Dispose();
        supportSceneRenderTarget = null;
      }
      if (supportSceneDepthStencil != null)
      {
        supportSceneDepthStencil.Dispose();
        supportSceneDepthStencil = null;
      }


      // The two extra pixels hold the one-pixel border BrightPass leaves around its drawing area;
      // for example, an inner 320x180 gives a 322x182 target.
      int brightpassWidth = Utils.ScaleCropScreen(screenWidth, 4) + 2;
      int brightpassHeight = Utils.ScaleCropScreen(screenHeight, 4) + 2;

      if (brightpass_renderTargetHelper != null)
      {
        brightpass_renderTargetHelper.Dispose();
        brightpass_renderTargetHelper = null;
      }
      brightpass_renderTargetHelper = new RenderTargetHelper(
        postProcessEngine, brightpassWidth, brightpassHeight, supportSurfaceFormat);



      // Scale factor 8 for the blur targets, plus the same two-pixel border.
      blurRenderTargetWidth = Utils.ScaleCropScreen(screenWidth, 8) + 2;
      blurRenderTargetHeight = Utils.ScaleCropScreen(screenHeight, 8) + 2;

      if (blur_renderTargetHelper != null)
      {
        for (int i = 0; i < blur_renderTargetHelper.Length; i++)
        {
          if (blur_renderTargetHelper[i] != null)
          {
            blur_renderTargetHelper[i].Dispose();
            blur_renderTargetHelper[i] = null;
          }
        }
      }

      blur_renderTargetHelper = new RenderTargetHelper[] {
        new RenderTargetHelper(postProcessEngine, blurRenderTargetWidth, blurRenderTargetHeight
          , supportSurfaceFormat),
        new RenderTargetHelper(postProcessEngine, blurRenderTargetWidth, blurRenderTargetHeight
          , supportSurfaceFormat)};

      // The array is allocated once and kept across resizes; only its entries are replaced.
      if (luminance_renderTargetHelper == null)
        luminance_renderTargetHelper = new LuminanceData[LUMINANCE_TEXTURE_COUNT];


      //reset size
      for (int i = 0; i < LUMINANCE_TEXTURE_COUNT; i++)
      {
        if (luminance_renderTargetHelper[i] != null)
        {
          if (luminance_renderTargetHelper[i].renderTargetHelper != null)
          {
            luminance_renderTargetHelper[i].renderTargetHelper.Dispose();
            luminance_renderTargetHelper[i].renderTargetHelper = null;
          }
        }

        // Shifting by i*2 gives sizes 1, 4, 16 and 64 for i = 0..3, so these targets do not depend
        // on the screen size.
        luminance_renderTargetHelper[i] = new LuminanceData(
          postProcessEngine, 1 << (i * 2), channelBit);
      }

      ResetGaussianSampleWeightsAndSettingEffectValue();
      // Blur offsets are expressed in texels of the bordered blur target.
      ResetGaussianSampleOffsetsAndSettingEffectValue(1f / blurRenderTargetWidth,
        1f / blurRenderTargetHeight);
      ResetSixteenDownScaleSceneSampleOffsets(1f / postProcessEngine.ScreenWidth,
        1f / postProcessEngine.ScreenHeight);

      // The last luminance entry is 64 pixels wide, so both offsets step by 1/192, a third of that
      // target's texel.
      ResetNineDownScaleAndSettingEffectValue(
        1f / (3 * luminance_renderTargetHelper[luminance_renderTargetHelper.Length - 1].size),
        1f / (3 * luminance_renderTargetHelper[luminance_renderTargetHelper.Length - 1].size));

      // Half-texel offsets of the bright-pass target for the first blur pass; they are only stored
      // here and uploaded each frame.
      ResetFourDownScaleSceneSampleOffsets(1f / brightpassWidth, 1f / brightpassHeight);
    }
    /// <summary>
    /// Asks whether the default adapter can filter Rgba64 2D textures in the current display
    /// format. If so it picks Rgba64 with 16 bits per channel, otherwise Color with 8.
    /// </summary>
    private void CheckSupportDevice()
    {
      GraphicsAdapter adapter = GraphicsAdapter.DefaultAdapter;
      SurfaceFormat format = adapter.CurrentDisplayMode.Format;
      if (adapter.CheckDeviceFormat(DeviceType.Hardware, format, TextureUsage.None,
        QueryUsages.Filter, ResourceType.Texture2D, SurfaceFormat.Rgba64))
      {
        supportSurfaceFormat = SurfaceFormat.Rgba64;
        channelBit = 16;
        return;
      }

      supportSurfaceFormat = SurfaceFormat.Color;
      channelBit = 8;
    }

    public RenderTarget2D GetSupportRenderTarget()
    {
      if (supportSceneRenderTarget == null)
      {
        GraphicsDevice graphicsDevice = postProcessEngine.GraphicsDevice;
        PresentationParameters pp = graphicsDevice.PresentationParameters;
        // Created lazily at back-buffer size in the HDR format; a screen size change drops it, so
        // the next call makes it at the new size.
        supportSceneRenderTarget = new RenderTarget2D(graphicsDevice, pp.BackBufferWidth,
          pp.BackBufferHeight, 1, supportSurfaceFormat,
          MultiSampleType.None, 0, RenderTargetUsage.DiscardContents);
      }
      return supportSceneRenderTarget;
    }

    public DepthStencilBuffer GetSupportDepthStencil()
    {
      if (supportSceneDepthStencil == null)
      {
        GraphicsDevice graphicsDevice = postProcessEngine.GraphicsDevice;
        PresentationParameters pp = graphicsDevice.PresentationParameters;
        // Created lazily like the support render target, at the same back-buffer size, with 24-bit
        // depth and 8-bit stencil.
        supportSceneDepthStencil = new DepthStencilBuffer(graphicsDevice, pp.BackBufferWidth,
          pp.BackBufferHeight, DepthFormat.Depth24Stencil8, MultiSampleType.None, 0);
      }
      return supportSceneDepthStencil;
    }

    /// <summary>
    /// Expects a technique with at least nine passes, indexed 0..8 in the order used below. Slot 0
    /// holds the input throughout, while slots 1 and 2 are rebound by the steps as their outputs
    /// become inputs to later steps.
    /// </summary>
    public override void ApplyPostProcessToRenderTarget(Texture2D processedTexture, RenderTarget2D targetRenderTarget)
    {
      postProcessEngine.SetTargetTexture(processedTexture, 0);
      // Uploads both downscale offset tables at the start of the frame.
      ep_4x4downscaleSampleOffsets.SetValue(downScaleSceneSampleOffsets);
      ep_2x2downscaleSampleOffsets.SetValue(scaleSceneToBlurSampleOffsets);

      SamplerStateCollection samplerStateCollection = postProcessEngine.SamplerStateCollection;

      RenderState renderState = postProcessEngine.RenderState;
      // Blending is off so every pass overwrites its target; it is switched on again at the end.
      renderState.AlphaBlendEnable = false;

      //draw fullSceenquad
      effectShader.Begin();
      //first pass, 16x16 down size
      DownScaleScene(effectShader.CurrentTechnique.Passes[0], samplerStateCollection);

      //second pass, tone map
      MeasureLuminance(effectShader.CurrentTechnique.Passes[1],
        effectShader.CurrentTechnique.Passes[2],
        effectShader.CurrentTechnique.Passes[3], samplerStateCollection);

      //third pass, bright filter pass
      BrightPass(effectShader.CurrentTechnique.Passes[4], samplerStateCollection);

      //fouth pass, Gaussian blur
      GaussianBlur(effectShader.CurrentTechnique.Passes[5],
        effectShader.CurrentTechnique.Passes[6],
        effectShader.CurrentTechnique.Passes[7], samplerStateCollection);
      //end draw fullSceenquad
      // end of the effects drawing 
      //fifth pass, final combine
      CombineAll(effectShader.CurrentTechnique.Passes[8], targetRenderTarget,
        samplerStateCollection);

      effectShader.End();

      // Unbinds slots 0, 1 and 2 so no intermediate texture is left bound after the frame.
      for (int i = 0; i < 3; i++)
        postProcessEngine.SetTargetTexture(null, i);//set all texture to null (clear 3 texture)

      renderState.AlphaBlendEnable = true;
    }

    /// <summary>
    /// Pass 0 draws the input scene from slot 0 into the downscale target with point min filtering,
    /// then binds the result to slot 1.
    /// </summary>
    private void DownScaleScene(EffectPass pass, SamplerStateCollection samplerStateCollection)
    {
      samplerStateCollection[0].MinFilter = TextureFilter.Point;//point filter
      // MeasureLuminance points this same parameter at luminance offsets, so the scene table is
      // written again right before the pass that needs it.
      ep_4x4downscaleSampleOffsets.SetValue(downScaleSceneSampleOffsets);

      downscale_RenderTargetHelper.Begin(0);
      pass.Begin();
      postProcessEngine.DrawFullScreenQuad();
      pass.End();
      downscale_RenderTargetHelper.End();

      postProcessEngine.SetRenderTarget(0, null);//clear this downscale render target
      postProcessEngine.SetTargetTexture(downscale_RenderTargetHelper.Texture, 1);//and store in texture 1(index 1)
    }

    /// <summary>
    /// Reduces the downscaled scene to a single luminance texel. The first pass fills the 64x64
    /// target, the loop makes 16x16 from 64x64 and then 4x4 from 16x16, and the final pass makes
    /// 1x1 from 4x4. Each step reads the next larger entry through slot 2 using that entry's 16
    /// offsets, which cover a 4x4 block of its texels.
    /// </summary>
    private void MeasureLuminance(EffectPass initLuminancePass, EffectPass greyDownpass,
      EffectPass finalLuminancePass, SamplerStateCollection samplerStateCollection)
    {
      samplerStateCollection[1].MinFilter = TextureFilter.Linear;//bilinearFilter
      samplerStateCollection[2].MinFilter = TextureFilter.Linear;//bilinearFilter
      samplerStateCollection[1].MagFilter = TextureFilter.Linear;//bilinearFilter
      samplerStateCollection[2].MagFilter = TextureFilter.Linear;//bilinearFilter

      // Starts at index 3, the 64x64 target.
      int i = LUMINANCE_TEXTURE_COUNT - 1;

      postProcessEngine.DrawBoundaryEnable = false;
      //compute all luminace at this picture's
      initLuminancePass.Begin();
       {
       // Slot 1 holds the downscaled scene here, and the 3x3 offsets uploaded on resize step in
       // thirds of a 64x64 texel.
       luminance_renderTargetHelper[i].renderTargetHelper.Begin(0);
       postProcessEngine.DrawFullScreenQuad();
       luminance_renderTargetHelper[i].renderTargetHelper.End();
       }
      initLuminancePass.End();

      i--;

      //downsampe log(n)/log(16), n is image size at this picture
      samplerStateCollection[2].MinFilter = TextureFilter.Point;//point filter
      greyDownpass.Begin();
      for (; i > 0; i--)
      {
        luminance_renderTargetHelper[i].renderTargetHelper.Begin(0);
        // The offsets come from the source entry i + 1, so their texel step matches the texture
        // being read.
        ep_4x4downscaleSampleOffsets.SetValue(luminance_renderTargetHelper[i + 1].downScaleOffsets);
        postProcessEngine.SetTargetTexture(
          luminance_renderTargetHelper[i + 1].renderTargetHelper.Texture, 2);
        postProcessEngine.DrawFullScreenQuad();
        luminance_renderTargetHelper[i].renderTargetHelper.End();
      }

      greyDownpass.End();

      //final down is 1x1 texture
      postProcessEngine.DrawBoundaryEnable = false;
      // The loop exits with i = 0, so this writes the 1x1 target from the 4x4 one.
      luminance_renderTargetHelper[i].renderTargetHelper.Begin(0);
      ep_4x4downscaleSampleOffsets.SetValue(luminance_renderTargetHelper[i + 1].downScaleOffsets);
      postProcessEngine.SetTargetTexture(luminance_renderTargetHelper[i + 1].renderTargetHelper.Texture, 2);
      finalLuminancePass.Begin();
      postProcessEngine.DrawFullScreenQuad();
      finalLuminancePass.End();
      luminance_renderTargetHelper[i].renderTargetHelper.End();
      postProcessEngine.SetRenderTarget(0, null);
      // Slot 2 keeps this 1x1 result through the remaining passes, which only rebind slot 1, until
      // CombineAll reads it.
      postProcessEngine.SetTargetTexture(luminance_renderTargetHelper[i].renderTargetHelper.Texture, 2);
    }
    /// <summary>
    /// Pass 4 draws into the inner area of the bright-pass target. At this point slot 0 has the
    /// scene, slot 1 the downscaled scene and slot 2 the luminance.
    /// </summary>
    private void BrightPass(EffectPass pass, SamplerStateCollection samplerStateCollection)
    {
      samplerStateCollection[0].MinFilter = TextureFilter.Linear;//bilinearFilter
      samplerStateCollection[1].MinFilter = TextureFilter.Linear;//bilinearFilter
      postProcessEngine.DrawBoundaryEnable = true;
      pass.Begin();
      {
        brightpass_renderTargetHelper.Begin(0);
        // The inner rectangle starts at (1,1) and is two pixels smaller on each axis, so a 322x182
        // target gets 320x180.
        postProcessEngine.DrawBoundary = new Rectangle(1, 1, brightpass_renderTargetHelper.Width - 2,
          brightpass_renderTargetHelper.Height - 2);
        postProcessEngine.DrawOnePixelBorderTexture(brightpass_renderTargetHelper.Width,
          brightpass_renderTargetHelper.Height);
        brightpass_renderTargetHelper.End();
      }
      pass.End();
      postProcessEngine.DrawBoundaryEnable = false;
    }
    /// <summary>
    /// Passes 5 to 7 shrink the bright pass into blur[0], blur it horizontally into blur[1], then
    /// blur vertically back into blur[0]. The ping-pong keeps every pass reading a target other
    /// than the one it writes.
    /// </summary>
    private void GaussianBlur(EffectPass downScalePass, EffectPass horizontalPass,
      EffectPass verticalPass, SamplerStateCollection samplerStateCollection)
    {
      samplerStateCollection[0].MinFilter = TextureFilter.Point;//point filter
      samplerStateCollection[0].MagFilter = TextureFilter.Point;//point filter
      samplerStateCollection[1].MinFilter = TextureFilter.Point;//point filter
      samplerStateCollection[1].MagFilter = TextureFilter.Point;//point filter

      // The bright-pass size, border included, is the source size given to the downscale draw.
      int sceneWidth = brightpass_renderTargetHelper.Width;  //downscale target width
      int sceneHeight = brightpass_renderTargetHelper.Height;  //downscale target height

      //first pass and second pass
      downScalePass.Begin();
      // The downscale pass reads the bright pass through slot 1 using the four half-texel offsets
      // uploaded at the start of the frame.
      blur_renderTargetHelper[0].Begin(0);//store in index 0, we down scale to this texture
      postProcessEngine.SetTargetTexture(brightpass_renderTargetHelper.Texture, 1);
      postProcessEngine.DrawBoundaryEnable = false;
      postProcessEngine.DrawBoundary = new Rectangle(1, 1, blurRenderTargetWidth - 2, blurRenderTargetHeight - 2);
      postProcessEngine.DrawOnePixelBorderTexture(sceneWidth, sceneHeight);
      blur_renderTargetHelper[0].End();
      downScalePass.End();

      //set back to original sample filter
      samplerStateCollection[0].MinFilter = TextureFilter.Linear;//bilinearFilter
      samplerStateCollection[0].MagFilter = TextureFilter.Linear;//bilinearFilter
      samplerStateCollection[1].MinFilter = TextureFilter.Linear;//bilinearFilter
      samplerStateCollection[1].MagFilter = TextureFilter.Linear;//bilinearFilter

      ////third pass and fourth pass
      //run blurpass (horizontal)
      horizontalPass.Begin();
      // The horizontal and vertical passes use the nine Gaussian weights and offsets uploaded on
      // resize or on a property change.
      blur_renderTargetHelper[1].Begin(0);
      postProcessEngine.DrawBoundaryEnable = false;
      postProcessEngine.SetTargetTexture(blur_renderTargetHelper[0].Texture, 1);
      postProcessEngine.DrawOnePixelBorderTexture(blurRenderTargetWidth, blurRenderTargetHeight);
      blur_renderTargetHelper[1].End();
      horizontalPass.End();

      //fifth and sixth pass
      //run blurpass (vertical)
      verticalPass.Begin();
      postProcessEngine.DrawBoundaryEnable = false;
      blur_renderTargetHelper[0].Begin(0);
      postProcessEngine.SetTargetTexture(blur_renderTargetHelper[1].Texture, 1);
      postProcessEngine.DrawOnePixelBorderTexture(blurRenderTargetWidth, blurRenderTargetHeight);
      blur_renderTargetHelper[0].End();
      verticalPass.End();

      postProcessEngine.SetRenderTarget(0, null);
      // Slot 1 now holds the finished bloom for CombineAll.
      postProcessEngine.SetTargetTexture(blur_renderTargetHelper[0].Texture, 1);
    }

    /// <summary>
    /// Pass 8 draws into the caller's target, with slot 0 holding the scene, slot 1 the blurred
    /// bloom and slot 2 the 1x1 luminance.
    /// </summary>
    private void CombineAll(EffectPass pass, RenderTarget2D targetRenderTarget, SamplerStateCollection samplerStateCollection)
    {
      // set the linear wrap mode for the base image, or we'll get nasty artifacts
      // set the linear wrap mode for the bloom map
      samplerStateCollection[0].MinFilter = TextureFilter.Linear;
      samplerStateCollection[0].MagFilter = TextureFilter.Linear;
      samplerStateCollection[1].MagFilter = TextureFilter.Linear;
      samplerStateCollection[2].MagFilter = TextureFilter.Point;

      // run final pass, this draws a fullscreen quad that combined both
      //                 input textures (bloombase and luminance map).
      postProcessEngine.SetRenderTarget(0, targetRenderTarget);
      pass.Begin();
      postProcessEngine.DrawFullScreenQuad();
      pass.End();
    }
    /// <summary>
    /// Builds 16 offsets at -1.5, -0.5, 0.5 and 1.5 texels on each axis, indexed (x + 2) * 4 + (y +
    /// 2). For example, index 0 is (-1.5, -1.5) texels and index 5 is (-0.5, -0.5).
    /// </summary>
    private void ResetSixteenDownScaleSceneSampleOffsets(float normTexelScreenWidth,
      float normTexelScreenHeight)
    {
      int size = 16;
      downScaleSceneSampleOffsets = new Vector2[size];
      int sampleIndex = 0;
      for (int x = -2; x < 2; x++)
      {
        for (int y = -2; y < 2; y++)
        {
          downScaleSceneSampleOffsets[sampleIndex] = new Vector2((x + 0.5f) * normTexelScreenWidth,
            (y + 0.5f) * normTexelScreenHeight);
          sampleIndex++;
        }
      }
    }
    /// <summary>
    /// Builds 4 offsets at -0.5 and 0.5 texels, indexed x * 2 + y, and stores them for upload
    /// during each frame.
    /// </summary>
    private void ResetFourDownScaleSceneSampleOffsets(float normTexelScreenWidth,
      float normTexelScreenHeight)
    {
      int size = 4;
      scaleSceneToBlurSampleOffsets = new Vector2[size];
      int sampleIndex = 0;
      for (int x = 0; x < 2; x++)
      {
        for (int y = 0; y < 2; y++)
        {
          scaleSceneToBlurSampleOffsets[sampleIndex] = new Vector2((x - 0.5f) * normTexelScreenWidth,
            (y - 0.5f) * normTexelScreenHeight);
          sampleIndex++;
        }
      }
    }
    /// <summary>
    /// Builds a 3x3 grid at steps -1, 0 and 1, indexed (x + 1) * 3 + (y + 1) so that index 4 is (0,
    /// 0), and uploads it at once.
    /// </summary>
    private void ResetNineDownScaleAndSettingEffectValue(float normTexelScreenWidth,
      float normTexelScreenHeight)
    {
      int size = 9;
      Vector2[] vectorArray = new Vector2[size];
      int sampleIndex = 0;
      for (int x = -1; x <= 1; x++)
      {
        for (int y = -1; y <= 1; y++)
        {
          vectorArray[sampleIndex] = new Vector2(x * normTexelScreenWidth, y * normTexelScreenHeight);
          sampleIndex++;
        }
      }
      ep_3x3downscaleSampleOffsets.SetValue(vectorArray);
    }
    /// <summary>
    /// Gaussian fills the nine-entry array from the given texel size, and the result is uploaded at
    /// once.
    /// </summary>
    private void ResetGaussianSampleOffsetsAndSettingEffectValue(float normTexelRenderTargetWidth, float normTexelRenderTargetHeight)
    {
      int size = 9;
      Vector2[] vectorSample = new Vector2[size];
      Gaussian.CreateGaussianSampleOffset(normTexelRenderTargetWidth, normTexelRenderTargetHeight, size, vectorSample);
      ep_gaussianSampleOffsets.SetValue(vectorSample);
    }
    /// <summary>
    /// Reads the current gaussianScale and standard deviation, which is why both property setters
    /// and the resize callback call this.
    /// </summary>
    private void ResetGaussianSampleWeightsAndSettingEffectValue()
    {
      int size = 9;
      float[] sampleWeightsArray = new float[size];
      Gaussian.CreateGaussianSampleWeight(gaussianScale, size, gaussianStandardDeviationAmount,
        sampleWeightsArray);
      ep_gaussianSampleWeights.SetValue(sampleWeightsArray);
    }

    /// <summary>
    /// Detaches the resize handler first so a later resize cannot recreate targets on this
    /// instance, then releases every owned target. The disposed flag makes any second call do
    /// nothing.
    /// </summary>
    public override void Dispose()
    {
      if (!disposed)
      {
        postProcessEngine.onScreenSizeChanged -= new PostProcessEngine.ScreenSizeChanged(ScreenSizeChangedCallBack);
        if (supportSceneRenderTarget != null)
          supportSceneRenderTarget.Dispose();

        if (supportSceneDepthStencil != null)
          supportSceneDepthStencil.Dispose();

        if (downscale_RenderTargetHelper != null)
          downscale_RenderTargetHelper.Dispose();

        if (brightpass_renderTargetHelper != null)
          brightpass_renderTargetHelper.Dispose();

        if (blur_renderTargetHelper != null)
        {
          for (int i = 0; i < blur_renderTargetHelper.Length; i++)
          {
            if (blur_renderTargetHelper[i] != null)
              blur_renderTargetHelper[i].Dispose();
          }
        }
        if (luminance_renderTargetHelper != null)
        {
          for (int i = 0; i < luminance_renderTargetHelper.Length; i++)
          {
            if (luminance_renderTargetHelper[i].renderTargetHelper != null)
            {
              luminance_renderTargetHelper[i].renderTargetHelper.Dispose();
              luminance_renderTargetHelper[i].renderTargetHelper = null;
            }
          }
        }
        disposed = true;
      }
    }
    /// <summary>
    /// One square luminance target together with its size and the 16 offsets that later passes use
    /// to read it.
    /// </summary>
    private class LuminanceData
    {
      public RenderTargetHelper renderTargetHelper;
      public int size;
      public Vector2[] downScaleOffsets;

      public LuminanceData(PostProcessEngine postProcessEngine, int size, int bit)
      {
        this.size = size;
        SurfaceFormat surfaceFormat;
        // Repeats the adapter check only for a 16-bit request, falling back to Color; any other
        // bit count gives Color.
        if (bit == 16)
        {
          GraphicsAdapter adapter = GraphicsAdapter.DefaultAdapter;
          SurfaceFormat format = adapter.CurrentDisplayMode.Format;
          if (adapter.CheckDeviceFormat(DeviceType.Hardware, format, TextureUsage.None,
            QueryUsages.Filter, ResourceType.Texture2D, SurfaceFormat.Rgba64))
          {
            surfaceFormat = SurfaceFormat.Rgba64;
          }
          else { surfaceFormat = SurfaceFormat.Color; }
        }
        else
        {
          surfaceFormat = SurfaceFormat.Color;
        }
        this.renderTargetHelper = new RenderTargetHelper(postProcessEngine,
          size, size, surfaceFormat);
        //compute 16 texture coordinate
        float normTexelWidth = 1f / size;
        this.downScaleOffsets = new Vector2[16];
        for (int x = 0; x < 4; x++)
        {
          for (int y = 0; y < 4; y++)
          {
            // Offsets run from -1.5 to 1.5 texels of this target. Entries are indexed x * 4 + y.
            this.downScaleOffsets[x * 4 + y] = new Vector2((x - 1.5f) * normTexelWidth, (y - 1.5f) * normTexelWidth);
          }
        }
      }
    }
  }
}
