/*
 * Blurs an image in two full-screen passes, first into a pooled intermediate render target and
 * then into the caller's target, with the shader technique chosen by Quality. Sample weights come
 * from GaussianScale and GaussianStandardDeviation, and sample offsets come from one texel of the
 * target size. Both arrays must have the current technique's sample count, so a quality change
 * rebuilds both, while a resize rebuilds only the offsets. The SampleWeights and SampleOffsets
 * parameters must already be fetched in OnFinishedLoadingEffect before any setter or recompute
 * runs.
 */
using System;

using Microsoft.Xna.Framework;

using Microsoft.Xna.Framework.Graphics;

using Elvivex.PostProcess.Utilities;

namespace Elvivex.PostProcess.PostProcess
{ 
    public class GaussianBlur : BasePostProcess
    {
        /// <summary>
        /// Array lengths used for weights and offsets; they must match the sample count the
        /// matching shader technique expects.
        /// </summary>
        private const Int32 FIVE_SAMPLECOUNT = 5;
        private const Int32 NINE_SAMPLECOUNT = 9;
        private const Int32 FIFTEEN_SAMPLECOUNT = 15;

        private float gaussianStandardDeviation = 1.0f;
        private float gaussianScale = 2.0f;
        public Single GaussianStandardDeviation
        {
            get { return gaussianStandardDeviation; }
            set
            {
                // Negative values are clamped to 0 before the change check, so setting -2 when the
                // stored value is float.Epsilon counts as a change.
                if (value < 0)
                {
                    value = 0;
                }
                if (gaussianStandardDeviation != value)
                {
                    gaussianStandardDeviation = value;

                    // The stored value then differs from what was set only near zero: setting 0
                    // stores float.Epsilon, so a later set of 0 compares unequal and rebuilds the
                    // weights again, while 1.0f plus float.Epsilon rounds back to 1.0f.
                    gaussianStandardDeviation += float.Epsilon;

                    ResetSampleWeightsAndSettingEffectValue();
                }

            }
        }
        public float GaussianScale
        {
            get { return gaussianScale; }
            set
            {
                // Unlike the deviation setter, the comparison runs before the clamp, so a negative
                // value always compares unequal to the stored non-negative scale.
                if (gaussianScale != value)
                {
                    if (value < 0)
                    {
                        value = 0;
                    }
                    gaussianScale = value;
                    gaussianScale += float.Epsilon;

                    ResetSampleWeightsAndSettingEffectValue();
                }

            }
        }

        private GaussianSampleCount quality;
        /// <summary>
        /// Changing quality also switches the shader technique and rebuilds the weights and the
        /// offsets, because their count must match the technique's sample count.
        /// </summary>
        public GaussianSampleCount Quality
        {
            get { return quality; }
            set
            {
                if (value != quality)
                {
                    quality = value;
                    if (quality == GaussianSampleCount.Five)
                    {
                        effectShader.CurrentTechnique = effectShader.Techniques["GaussianBlurFive"];
                    }
                    else if (quality == GaussianSampleCount.Nine)
                    {
                        effectShader.CurrentTechnique = effectShader.Techniques["GaussianBlurNine"];
                    }
                    else
                    {
                        effectShader.CurrentTechnique = effectShader.Techniques["GaussianBlurFifteen"];
                    }

                    ResetSampleWeightsAndSettingEffectValue();
                    // Reads the size kept by the last offset recompute, so the offsets must be
                    // computed before the first quality assignment.
                    RecomputeSamplesOffsetAndSettingEffectValue(offsetsWidth, offsetsHeight);
                }
            }
        }

        RenderTargetHelper internalRenderTarget;
        Int32 offsetsWidth, offsetsHeight;

        public GaussianBlur(PostProcessEngine postProcessEngine, Int32 renderTargetWidth, Int32 renderTargetHeight) :base(postProcessEngine, "PostProcess.Effect.GaussianBlur")
        {
            // Must run before Quality is first assigned, because the Quality setter reads
            // offsetsWidth and offsetsHeight stored here. At this point quality is 0, so this call
            // builds 15 offsets, which the Quality assignment then replaces with 9.
            RecomputeSamplesOffsetAndSettingEffectValue(renderTargetWidth, renderTargetHeight);

            // Set in the constructor because quality starts at 0, which equals no named member, so
            // this assignment always counts as a change and loads the technique, weights and offsets.
            Quality = GaussianSampleCount.Nine;
            // The pool returns its first helper of a matching size, so this is the same helper the
            // offset recompute already stored.
            internalRenderTarget = postProcessEngine.GetRenderTargetHelper(renderTargetWidth, renderTargetHeight);

        }
        public GaussianBlur(PostProcessEngine postProcessEngine):this(postProcessEngine,postProcessEngine.ScreenWidth,postProcessEngine.ScreenHeight)
        {
            // A blur of the screen's size follows it: on each resize its intermediate target and
            // its offsets are taken at the new size. A blur of a given size keeps both.
            postProcessEngine.onScreenSizeChanged += new PostProcessEngine.ScreenSizeChanged(RecomputeSamplesOffsetAndSettingEffectValue);
        }

        EffectParameter ep_sampleWeights;
        EffectParameter ep_sampleOffsets;

        protected override void OnFinishedLoadingEffect()
        {

            ep_sampleWeights = effectShader.Parameters["SampleWeights"];
            ep_sampleOffsets = effectShader.Parameters["SampleOffsets"];
            
        }

        public override void ApplyPostProcessToRenderTarget(Microsoft.Xna.Framework.Graphics.Texture2D processedTexture, Microsoft.Xna.Framework.Graphics.RenderTarget2D targetRenderTarget)
        {
            postProcessEngine.SetTargetTexture(processedTexture, 0);
            effectShader.Begin();
            EffectPassCollection effectPassCollection = effectShader.CurrentTechnique.Passes;

            //first pass: blur the input image into the intermediate buffer
            internalRenderTarget.Begin(0);
            
            effectPassCollection[0].Begin();
            postProcessEngine.DrawFullScreenQuad();
            effectPassCollection[0].End();
            
            internalRenderTarget.End();

            //second pass: blur the intermediate image into the target render target
            postProcessEngine.SetRenderTarget(0,targetRenderTarget);
            // Slot 0 is rebound to the intermediate texture only after internalRenderTarget.End,
            // so the second pass reads what the first pass wrote.
            postProcessEngine.SetTargetTexture(internalRenderTarget.Texture, 0);
            effectPassCollection[1].Begin();
            postProcessEngine.DrawFullScreenQuad();
            effectPassCollection[1].End();

            effectShader.End();
        }

        public override void Dispose()
        {
            if(!disposed)
            {
                // A new delegate instance still removes the handler, because delegates compare
                // equal when they have the same target and method.
                postProcessEngine.onScreenSizeChanged -= new PostProcessEngine.ScreenSizeChanged(RecomputeSamplesOffsetAndSettingEffectValue);
                effectShader = null;
                // Only references are dropped; the pooled helper stays in the engine's list, and
                // the engine disposes it.
                internalRenderTarget = null;
                
                disposed = true;
            }
        }





        /// <summary>
        /// Also the handler for screen size changes, so its parameter order matches the
        /// ScreenSizeChanged delegate of width then height.
        /// </summary>
        void RecomputeSamplesOffsetAndSettingEffectValue(Int32 renderTargetWidth, Int32 renderTargetHeight)
        {

            // Uses the current quality; the size is kept so a quality change can recompute them,
            // and the intermediate target is the pooled one of that size.
            offsetsWidth = renderTargetWidth;
            offsetsHeight = renderTargetHeight;
            internalRenderTarget = postProcessEngine.GetRenderTargetHelper(renderTargetWidth, renderTargetHeight);
            // Any quality other than Five or Nine falls through to 15, including the initial 0
            // before Quality is first set.
            Int32 sampleCount=0;
            if(quality==GaussianSampleCount.Five)
            {
                sampleCount=FIVE_SAMPLECOUNT;
            }
            else if(quality==GaussianSampleCount.Nine)
            {
                sampleCount=NINE_SAMPLECOUNT;
            }
            else
            {
               sampleCount=FIFTEEN_SAMPLECOUNT;
            }

            Vector2[] sampleOffsets = new Vector2[sampleCount];
            // The offsets are scaled by one texel: for an 800 by 600 target the steps are 1/800 =
            // 0.00125 horizontally and about 0.00167 vertically.
            Elvivex.PostProcess.Utilities.Gaussian.CreateGaussianSampleOffset((1.0f / renderTargetWidth), (1.0f / renderTargetHeight), sampleCount, sampleOffsets); 
            ep_sampleOffsets.SetValue(sampleOffsets);

        }
        /// <summary>
        /// Weights depend only on scale, deviation and sample count, so a resize does not call
        /// this, and a change to either setter keeps the current offsets.
        /// </summary>
        void ResetSampleWeightsAndSettingEffectValue()
        {
            Int32 sampleCount = 0;
            if (quality == GaussianSampleCount.Five)
            {
                sampleCount = FIVE_SAMPLECOUNT;
            }
            else if (quality == GaussianSampleCount.Nine)
            {
                sampleCount = NINE_SAMPLECOUNT;
            }
            else
            {
                sampleCount = FIFTEEN_SAMPLECOUNT;
            }

            float[] sampleWeights = new float[sampleCount];
            Elvivex.PostProcess.Utilities.Gaussian.CreateGaussianSampleWeight(gaussianScale, sampleCount, gaussianStandardDeviation, sampleWeights); 
            ep_sampleWeights.SetValue(sampleWeights);
 
        }



       
    }
}
