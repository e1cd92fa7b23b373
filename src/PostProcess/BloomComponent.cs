/*
 * Declares a two-argument void delegate and an enum with two blur filter choices.
 */
using System;

namespace Elvivex.PostProcess.PostProcess
{
    public delegate void Action<T1, T2>(T1 arg1, T2 arg2);

    public enum BloomFilter
    {
        AverageBlur = 0,
        GaussianBlur = 1,
    }
}
