/*
 * Each member's value equals the number of blur samples it names.
 */
namespace Elvivex.PostProcess.Utilities
{
    public enum GaussianSampleCount
    {
        Five = 5,
        Nine = 9,
        Fifteen = 15,
    }
}
