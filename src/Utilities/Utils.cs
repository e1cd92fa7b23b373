using System;
using Microsoft.Xna.Framework;

namespace Elvivex.PostProcess.Utilities
{
    /// <summary>
    /// Util to scale Screen size.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Divide a length by a divider, dropping the remainder.
        /// </summary>
        /// <param name="length">Length to scale.</param>
        /// <param name="scaleDivider">Divider to scale the length by.</param>
        /// <returns>The scaled length.</returns>
        public static int ScaleCropScreen(int length, float scaleDivider)
        {
            // For a whole-number divider this is integer division: 1283 with 4 gives (1283 - 3) /
            // 4 = 320.
            return (int)((length - (length % scaleDivider)) / scaleDivider);
        }
    }
    /// <summary>
    /// Computes Gaussian blur sample weights and offsets.
    /// </summary>
    public static class Gaussian
    {
        /// <summary>
        /// Fill the sample weights with normalized Gaussian weights, scaled by the weight scale.
        /// </summary>
        /// <param name="weightScale">Scale for the total weight.</param>
        /// <param name="sampleCount">Number of samples.</param>
        /// <param name="gaussianStandardDeviation">Standard deviation of the Gaussian.</param>
        /// <param name="sampleWeights">Array receiving the weights.</param>
        public static void CreateGaussianSampleWeight(float weightScale, int sampleCount, float gaussianStandardDeviation, float[] sampleWeights)
        {
            // Slot 0 holds the centre weight; each later pair holds equal weights for matching
            // positive and negative distances, and an even count would write one index past the
            // array.
            sampleWeights[0] = ComputeGaussian(0, gaussianStandardDeviation);
            float totalWeight = sampleWeights[0];
            for (int i = 0; i < sampleCount / 2; i++)
            {
                float weight = ComputeGaussian(i + 1, gaussianStandardDeviation);
                sampleWeights[i * 2 + 1] = weight;
                sampleWeights[i * 2 + 2] = weight;
                totalWeight += weight * 2;
            }
            for (int i = 0; i < sampleWeights.Length; i++)
            {
                // Normalising first makes the weights sum to 1, then scaling makes them sum to
                // weightScale; with a sum above 1 the blur brightens.
                sampleWeights[i] /= totalWeight;
                sampleWeights[i] *= weightScale;
            }
        }
        /// <summary>
        /// Evaluate the Gaussian function at the given distance.
        /// </summary>
        /// <param name="n">Distance from the center.</param>
        /// <param name="gaussianStandardDeviation">Standard deviation of the Gaussian.</param>
        /// <returns>The Gaussian value.</returns>
        private static float ComputeGaussian(float n, float gaussianStandardDeviation)
        {
            // The normalising factor uses the deviation rather than its square, so it is not the
            // standard 1/sqrt(2*pi*sigma^2); after normalisation in the caller only the relative
            // shape matters.
            return (float)(1.0 / Math.Sqrt(2.0 * Math.PI * gaussianStandardDeviation) * Math.Exp(-(n * n) / (2d * gaussianStandardDeviation * gaussianStandardDeviation)));
        }
        /// <summary>
        /// The gaussianSampleOffset calculated here is centered count, we'll have to update the shader so that it
        /// seperate the negative and positive gaussian offset.
        /// </summary>
        /// <param name="normTexelWidth">Normalized texel width.</param>
        /// <param name="normTexelHeight">Normalized texel height.</param>
        /// <param name="sampleCount">Number of samples.</param>
        /// <param name="sampleOffsets">Array receiving the offsets.</param>
        public static void CreateGaussianSampleOffset(float normTexelWidth, float normTexelHeight, int sampleCount, Vector2[] sampleOffsets)
        {
            sampleOffsets[0] = new Vector2(0.0f);
            for (int i = 0; i < sampleCount / 2; i++)
            {
                // Offsets are 1.5, 3.5, 5.5 texels and so on, which with linear filtering lands
                // between two texels so each fetch blends a pair.
                float sampleOffset = (i * 2) + 1.5f;
                Vector2 delta = new Vector2(normTexelWidth, normTexelHeight) * sampleOffset;
                sampleOffsets[i * 2 + 1] = delta;
                sampleOffsets[i * 2 + 2] = -delta;
            }
        }
    }
}
