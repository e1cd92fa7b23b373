using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Elvivex.PostProcess.Utilities;

namespace Elvivex.PostProcess.PostProcess
{
    /// <summary>
    /// Bloom class creates post process effects that 
    /// apply bloom to bright region of an image
    /// </summary>
    public class Bloom : BasePostProcess
    {
        #region Bloom private variables
        private int blurRenderTargetWidth;
        private int blurRenderTargetHeight;
        private int brightpassRenderTargetWidth;
        private int brightpassRenderTargetHeight;
        private EffectParameter ep_gaussianSampleWeights;
        private EffectParameter ep_gaussianSampleOffsets;
        private EffectParameter ep_downScaleSampleOffsets;
        private EffectParameter ep_brightPassThreshold;
        private EffectParameter ep_brightPassOffsets;
        private EffectParameter ep_bloomIntensity;
        private Texture2D originalTexture;
        private float brightPassThreshold;
        private BloomFilter bloomFilter = BloomFilter.GaussianBlur;
        private GaussianSampleCount gaussianSampleCount = GaussianSampleCount.Nine;
        private float gaussianStandardDeviationAmount = 1.0f;
        private float gaussianScale = 1.0f;
        private float bloomIntensity = 1.0f;
        private Action<EffectPassCollection, RenderTarget2D> filterMethodAction;
        private const int FIVE_GAUSSIAN_SAMPLECOUNT = 5;
        private const int NINE_GAUSSIAN_SAMPLECOUNT = 9;
        private const int FIFTEEN_GAUSSIAN_SAMPLECOUNT = 15;
        private const int SMARTBLUR_SAMPLECOUNT = 16;
        private RenderTargetHelper brightpass_internalRenderTarget;
        private RenderTargetHelper[] blur_internalRenderTargets;
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the bright pass threshold of an image.
        /// </summary>
        public float BrightPassThreshold
        {
            get { return brightPassThreshold; }
            set
            {
                if (brightPassThreshold != value)
                {
                    // The equality test compares the raw value before clamping, so setting 2.0
                    // twice stores 1.0 and then writes it to the shader again on the second call.
                    brightPassThreshold = MathHelper.Clamp(value, 0.0f, 1.0f);
                    ep_brightPassThreshold.SetValue(brightPassThreshold);
                }
            }
        }
        /// <summary>
        /// Set which Bloom filter to be use
        /// </summary>
        private BloomFilter BloomFilter
        {
            get { return bloomFilter; }
            set
            {
                if (bloomFilter != value)
                {
                    bloomFilter = value;
                    //Reset everything
                    ResetEffectTechniqueAndRenderingAction();
                    // Offsets depend on the filter because AverageBlur uses a 16-sample grid
                    // while the Gaussian filters use 5, 9 or 15 samples; the blur target size must
                    // already be set, or the texel sizes are 1/0 = infinity.
                    ResetSampleOffsetsAndSettingEffectValue(1 / (float)blurRenderTargetWidth, 1 / (float)blurRenderTargetHeight);
                }
            }
        }
        /// <summary>
        /// Set the blur filter for the bloom effect.
        /// </summary>
        public GaussianSampleCount GaussianSample
        {
            get { return gaussianSampleCount; }
            set
            {
                if (gaussianSampleCount != value)
                {
                    // Changing the count changes the technique, the offset array length and the
                    // weight array length, so all three must be reset together to keep them
                    // matching the shader.
                    gaussianSampleCount = value;
                    //Reset Effect Technique
                    ResetEffectTechniqueAndRenderingAction();
                    //Also Reset sample offsets
                    ResetSampleOffsetsAndSettingEffectValue(1 / (float)blurRenderTargetWidth, 1 / (float)blurRenderTargetHeight);
                    //Also need to readjust sample weights
                    ResetSampleWeightsAndSettingEffectValue();
                }
            }
        }
        /// <summary>
        /// Set a scale for the total weight of the sample weights.
        /// </summary>
        public float GaussianScale
        {
            get { return gaussianScale; }
            set
            {
                if (gaussianScale != value)
                {
                    gaussianScale = value;
                    ResetSampleWeightsAndSettingEffectValue();
                }
            }
        }
        /// <summary>
        /// Set the Standard deviation used in computing sample weight.
        /// </summary>
        public float GaussianStandardDeviation 
        {
            get { return gaussianStandardDeviationAmount; }
            set
            {
                // Negative deviations are clamped to 0 before the equality check, so repeated
                // negative values leave the stored value at epsilon and do not recompute.
                if (value < 0) value = 0;
                if (gaussianStandardDeviationAmount != value)
                {
                    gaussianStandardDeviationAmount = value;
                    //This is to prevent division by zero!.
                    gaussianStandardDeviationAmount += float.Epsilon;
                    ResetSampleWeightsAndSettingEffectValue();
                }
            }
        }
        /// <summary>
        /// Set the bloom intensity.
        /// </summary>
        public float BloomIntensity 
        {
            get { return bloomIntensity; }
            set
            {
                if (bloomIntensity != value)
                {
                    bloomIntensity = value;
                    // Pushed to the shader immediately; nothing else re-sends it, so the shader
                    // keeps its own default until this setter first changes the value away from
                    // 1.0.
                    ep_bloomIntensity.SetValue(bloomIntensity);
                }
            }
        }
        #endregion

        /// <summary>
        /// Bloom constructor
        /// </summary>
        /// <param name="postProcessEngine">Reference to the engine that relate to this class.</param>
        public Bloom(PostProcessEngine postProcessEngine)
            : base(postProcessEngine, "PostProcess.Effect.Bloom")
        {
            // This runs after the base constructor has already subscribed the same callback, so
            // the render targets and offsets are built here for the current size and again on each
            // resize.
            ScreenSizeChangedCallBack(postProcessEngine.ScreenWidth, postProcessEngine.ScreenHeight);
            // The Gaussian action is set directly because the BloomFilter setter below does
            // nothing when the value equals the field's initial GaussianBlur, so the technique is
            // never reset here.
            filterMethodAction = DoGaussianBlur;
            //Reset what effect technique to use.
            BloomFilter = BloomFilter.GaussianBlur;
        }

        /// <summary>
        /// Order matters: the blur and bright-pass sizes must be stored before their offsets are
        /// computed, since each offset method takes the reciprocal of those sizes.
        /// </summary>
        protected override void ScreenSizeChangedCallBack(int screenWidth, int screenHeight)
        {
            ResetBrightPassDownScaleOffsetsAndSettingEffectValue(1/ (float)screenWidth, 1/ (float)screenHeight);
            //Create render targets 1/4 of the current screen size
            float blurScreenScale = 4;
            // Dividing by 4 and dropping the remainder, 1280x720 gives a 320x180 blur target pair;
            // the two targets are ping-ponged by the blur passes.
            blurRenderTargetWidth = Utils.ScaleCropScreen(screenWidth, blurScreenScale);
            blurRenderTargetHeight = Utils.ScaleCropScreen(screenHeight, blurScreenScale);
            blur_internalRenderTargets = postProcessEngine.GetRenderTargetHelper(blurRenderTargetWidth, blurRenderTargetHeight, 2);

            //Create 1/2 render target
            float halfScaleDivider = 2;
            // Dividing by 2, 1280x720 gives a 640x360 bright-pass target.
            brightpassRenderTargetWidth = Utils.ScaleCropScreen(screenWidth, halfScaleDivider);
            brightpassRenderTargetHeight = Utils.ScaleCropScreen(screenHeight, halfScaleDivider);
            brightpass_internalRenderTarget = postProcessEngine.GetRenderTargetHelper(brightpassRenderTargetWidth, brightpassRenderTargetHeight);

            //Reset the sample offsets based on the blur render target width and height and Set the Effect value.
            ResetSampleOffsetsAndSettingEffectValue(1/ (float)blurRenderTargetWidth, 1/ (float)blurRenderTargetHeight);
            //Reset the SampleOffsets based on the bright pass render target width and height then setting effect value.
            ResetDownScaleAndSettingEffectValue(1/ (float)brightpassRenderTargetWidth, 1/ (float)brightpassRenderTargetHeight);
            //Reset the sample weight based on the maximum sample count and set the Effect Value.
            ResetSampleWeightsAndSettingEffectValue();
        }

        /// <summary>
        /// Parameter names must match the effect file; a missing name yields a null parameter and
        /// the first SetValue on it fails.
        /// </summary>
        protected override void OnFinishedLoadingEffect()
        {
            //Get EffectParameters
            ep_gaussianSampleWeights = effectShader.Parameters["GaussianSampleWeights"];
            ep_gaussianSampleOffsets = effectShader.Parameters["GaussianSampleOffsets"];
            ep_brightPassThreshold = effectShader.Parameters["BrightPassThreshold"];
            ep_brightPassOffsets = effectShader.Parameters["BrightPassOffsets"];
            ep_bloomIntensity = effectShader.Parameters["BloomIntensity"];
            ep_downScaleSampleOffsets = effectShader.Parameters["DownScaleSampleOffsets"];
        }

        /// <summary>
        /// Apply the Bloom effect to the specified render target
        /// </summary>
        /// <param name="processedTexture">Texture to be applied to the post process effect.</param>
        /// <param name="targetRenderTarget">Specified target render target, pass null to render target to the back buffer.</param>
        public override void ApplyPostProcessToRenderTarget(Texture2D processedTexture, RenderTarget2D targetRenderTarget)
        {
            //Save to original 
            originalTexture = processedTexture;

            #region BrightPass and Downscale
            //Set the texture to be processed
            postProcessEngine.SetTargetTexture(processedTexture, 0);
            // Pass 0 reads the full-size input from sampler 0 and writes the bright, half-size
            // image.
            brightpass_internalRenderTarget.Begin(0);
            EffectPassCollection passCollection= effectShader.CurrentTechnique.Passes;
            effectShader.Begin();
            SamplerStateCollection samplerCollection = postProcessEngine.SamplerStateCollection;
            // Linear filtering on both samplers is needed because the downscale offsets sample
            // between texels to average a 2x2 block in one fetch.
            samplerCollection[0].MinFilter = TextureFilter.Linear;
            samplerCollection[0].MagFilter = TextureFilter.Linear;
            samplerCollection[1].MinFilter = TextureFilter.Linear;
            samplerCollection[1].MagFilter = TextureFilter.Linear;
            passCollection[0].Begin();
            {
                postProcessEngine.DrawFullScreenQuad();
            }
            passCollection[0].End();
            brightpass_internalRenderTarget.End();
            #endregion

            #region DownScale to blur RenderTarget
            // Pass 1 reduces the half-size bright image into the quarter-size blur target 0, which
            // is the blur's input.
            blur_internalRenderTargets[0].Begin(0);
            //Bind the texture for the next step.
            postProcessEngine.SetTargetTexture(brightpass_internalRenderTarget.Texture, 1);
            passCollection[1].Begin();
            {
                postProcessEngine.DrawFullScreenQuad();
            }
            passCollection[1].End();
            blur_internalRenderTargets[0].End();
            #endregion

            #region Blur Set of techniques
            // The effect stays begun across the blur so its passes can be started by index; End
            // must follow only after the filter action returns.
            filterMethodAction(passCollection, targetRenderTarget);
            #endregion
            effectShader.End();
        }

        #region Different Types of Blur Methods

        /// <summary>
        /// Pass indexes here refer to the BloomSmartBlur technique, which differs from the Gaussian
        /// techniques' layout.
        /// </summary>
        private void DoAverageBlur(EffectPassCollection passCollection, RenderTarget2D targetRenderTarget)
        {
            #region Blur Render Target
            blur_internalRenderTargets[1].Begin(0);
            //Bind previous texture render target for blur setup
            postProcessEngine.SetTargetTexture(blur_internalRenderTargets[0].Texture, 1);
            passCollection[1].Begin();
            {
                // The quad is drawn with texture coordinates inset by one texel, keeping the
                // 16-tap grid from reading past the edges of the blur target.
                postProcessEngine.DrawOnePixelBorderTexture(blurRenderTargetWidth, blurRenderTargetHeight);
            }
            passCollection[1].End();
            blur_internalRenderTargets[1].End();
            #endregion

            #region Draw to target render target
            postProcessEngine.SetRenderTarget(0, targetRenderTarget);
            postProcessEngine.SetTargetTexture(blur_internalRenderTargets[1].Texture, 1);
            passCollection[2].Begin();
            {
                postProcessEngine.DrawFullScreenQuad();
            }
            passCollection[2].End();
            #endregion
        }

        /// <summary>
        /// Horizontal then vertical passes ping-pong between the two blur targets, ending with the
        /// result back in target 0.
        /// </summary>
        private void DoGaussianBlur(EffectPassCollection passCollection, RenderTarget2D targetRenderTarget)
        {
            #region Blur Render Target per axis
            // Blur horizontally
            blur_internalRenderTargets[1].Begin(0);
            //Bind previous texture render target for blur setup
            postProcessEngine.SetTargetTexture(blur_internalRenderTargets[0].Texture, 1);
            passCollection[2].Begin();
            {
                postProcessEngine.DrawFullScreenQuad();
            }
            passCollection[2].End();
            blur_internalRenderTargets[1].End();

            // Blur vertically
            blur_internalRenderTargets[0].Begin(0);
            postProcessEngine.SetTargetTexture(blur_internalRenderTargets[1].Texture, 1);
            passCollection[3].Begin();
            {
                postProcessEngine.DrawFullScreenQuad();
            }
            passCollection[3].End();
            blur_internalRenderTargets[0].End();
            #endregion

            #region Draw to target render target
            postProcessEngine.SetRenderTarget(0, targetRenderTarget);
            // The destination is cleared before compositing, so whatever was in the target or back
            // buffer is replaced by pass 4's output.
            postProcessEngine.ClearRenderTarget();
            postProcessEngine.SetTargetTexture(blur_internalRenderTargets[0].Texture, 1);
            passCollection[4].Begin();
            {
                postProcessEngine.DrawFullScreenQuad();
            }
            passCollection[4].End();
            #endregion
        }

        #endregion

        /// <summary>
        /// Dispose all stuffs. This method is called when the game need to unloaded everything that isn't needed.
        /// </summary>
        public override void Dispose()
        {
            if (!disposed)
            {
                postProcessEngine.onScreenSizeChanged -= new PostProcessEngine.ScreenSizeChanged(ScreenSizeChangedCallBack);
                // References are only dropped, not disposed; the render targets and effect remain
                // owned by the engine and its content manager.
                effectShader = null;
                blur_internalRenderTargets = null;
                disposed = true;
            }
        }

        /// <summary>
        /// Choose which effect technique to use. Also define which action to take per filter set of pass.
        /// </summary>
        private void ResetEffectTechniqueAndRenderingAction()
        {
            if (bloomFilter == BloomFilter.AverageBlur)
            {
                effectShader.CurrentTechnique = effectShader.Techniques["BloomSmartBlur"];
                filterMethodAction = DoAverageBlur;
            }
            else
            {
                filterMethodAction = DoGaussianBlur;
                if (gaussianSampleCount == GaussianSampleCount.Five)
                    effectShader.CurrentTechnique = effectShader.Techniques["BloomGaussianBlurFive"];
                else if (gaussianSampleCount == GaussianSampleCount.Nine)
                    effectShader.CurrentTechnique = effectShader.Techniques["BloomGaussianBlurNine"];
                else
                    effectShader.CurrentTechnique = effectShader.Techniques["BloomGaussianBlurFifteen"];
            }
        }

        /// <summary>
        /// To address the half pixel to the texel issue, this methods evenly spread the sample offset in NDC space.
        /// </summary>
        /// <param name="normTexelScreenWidth">Normalized Texel screen width.</param>
        /// <param name="normTexelScreenHeight">Normalized Texel screen height.</param>
        private void ResetBrightPassDownScaleOffsetsAndSettingEffectValue(float normTexelScreenWidth, float normTexelScreenHeight)
        {
            // Four offsets form a 2x2 grid at half-texel positions; at 1280 wide the X offsets are
            // -0.5/1280 and +0.5/1280.
            int sampleCount = 4;
            Vector2[] downScaleSampleOffsets = new Vector2[sampleCount];
            //The upper left of the backbuffer is the center of the first point
            int index = 0;
            for (int texCoordX = 0; texCoordX < 2; texCoordX++)
            {
                for (int texCoordY = 0; texCoordY < 2; texCoordY++)
                {
                    // Order is X-major: (-,-), (-,+), (+,-), (+,+).
                    downScaleSampleOffsets[index] = new Vector2((texCoordX - 0.5f) * normTexelScreenWidth, (texCoordY - 0.5f) * normTexelScreenHeight);
                    index++;
                }
            }
            ep_brightPassOffsets.SetValue(downScaleSampleOffsets);
        }
        /// <summary>
        /// To address the half pixel to the texel issue, this methods evenly spread the sample offset in NDC space.
        /// </summary>
        /// <param name="normTexelScreenWidth">Normalized Texel screen width.</param>
        /// <param name="normTexelScreenHeight">Normalized Texel screen height.</param>
        private void ResetDownScaleAndSettingEffectValue(float normTexelScreenWidth, float normTexelScreenHeight)
        {
            int sampleCount = 4;
            Vector2[] downScaleSampleOffsets = new Vector2[sampleCount];
            //The upper left of the backbuffer is the center of the first point
            int index = 0;
            for (int texCoordX = 0; texCoordX < 2; texCoordX++)
            {
                for (int texCoordY = 0; texCoordY < 2; texCoordY++) 
                {
                    downScaleSampleOffsets[index] = new Vector2((texCoordX - 0.5f) * normTexelScreenWidth, (texCoordY - 0.5f) * normTexelScreenHeight);
                    index++;
                }
            }
            ep_downScaleSampleOffsets.SetValue(downScaleSampleOffsets);
        }

        /// <summary>
        /// Reset Sample offsets to a newly requested gaussian sample count. 
        /// Besides, we'll pass the offset to the shader.
        /// </summary>
        private void ResetSampleOffsetsAndSettingEffectValue(float normTexelRenderTargetWidth, float normTexelRenderTargetHeight)
        {
            int sampleCount = 0;
            Vector2[] sampleOffsets ;
            if (bloomFilter == BloomFilter.AverageBlur)
            {
                sampleCount = SMARTBLUR_SAMPLECOUNT;
                //The upper left of the input should be the first
                sampleOffsets = new Vector2[sampleCount];
                int counter = 0;
                // i and j run from -2 to 1, so adding 0.5 gives offsets of -1.5, -0.5, 0.5 and 1.5
                // texels, a 4x4 grid centred on the pixel.
                for (int i = -2; i < 2; i++)
                {
                    for (int j = -2; j < 2; j++)
                    {
                        sampleOffsets[counter].X = (i + 0.5f) * normTexelRenderTargetWidth;
                        sampleOffsets[counter].Y = (j + 0.5f) * normTexelRenderTargetHeight;
                        counter++;
                    }
                }
            }
            else
            {
                if (gaussianSampleCount == GaussianSampleCount.Five)
                    sampleCount = FIVE_GAUSSIAN_SAMPLECOUNT;
                else if (gaussianSampleCount == GaussianSampleCount.Nine)
                    sampleCount = NINE_GAUSSIAN_SAMPLECOUNT;
                else
                    sampleCount = FIFTEEN_GAUSSIAN_SAMPLECOUNT;
                sampleOffsets = new Vector2[sampleCount];
                // Gaussian offsets apply the same factor to both axes; the horizontal and vertical
                // passes are left to use the X or Y component.
                Gaussian.CreateGaussianSampleOffset(normTexelRenderTargetWidth,
                    normTexelRenderTargetHeight, sampleCount, sampleOffsets);
            }
            //Pass the offsets to effectShader
            ep_gaussianSampleOffsets.SetValue(sampleOffsets);
        }

        /// <summary>
        /// Reset SampleWeights to sample max count. 
        /// Besides, we'll pass the array of sample weights to the shader.
        /// </summary>
        private void ResetSampleWeightsAndSettingEffectValue()
        {
            int sampleCount = 0;
            // Weights follow the Gaussian sample count even under AverageBlur, so they stay
            // valid for switching back.
            if (gaussianSampleCount == GaussianSampleCount.Five)
                sampleCount = FIVE_GAUSSIAN_SAMPLECOUNT;
            else if (gaussianSampleCount == GaussianSampleCount.Nine)
                sampleCount = NINE_GAUSSIAN_SAMPLECOUNT;
            else
                sampleCount = FIFTEEN_GAUSSIAN_SAMPLECOUNT;

            float[] sampleWeights = new float[sampleCount];
            Gaussian.CreateGaussianSampleWeight(gaussianScale, sampleCount, gaussianStandardDeviationAmount, sampleWeights);

            //Pass the weight to the shader
            ep_gaussianSampleWeights.SetValue(sampleWeights);
        }
    }
}
