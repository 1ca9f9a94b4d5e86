namespace Plugin.Galrinor.Audio.Filters.Base
{
    /// <summary>
    /// Determines the way a filter is applied to a signal.
    /// </summary>
    internal enum FilteringMethod
    {
        /// <summary>
        /// Auto, the default, leaves the choice of the other methods to the filter.
        /// </summary>
        Auto = 0,

        /// <summary>
        /// Applies a filter by solving the problem either recursively
        /// (for filters with infinite impulse responses) or via convolution sum
        /// (for filters with finite impulse responses).
        /// </summary>
        DifferenceEquation,

        /// <summary>
        /// Overlap-add (OLA) is an efficient way to evaluate the discrete convolution
        /// between a very long signal x[n] and a finite impulse response (FIR) filter h[n].
        /// </summary>
        OverlapAdd,

        /// <summary>
        /// Overlap-save (OLS) is an efficient way to evaluate the discrete convolution 
        /// between a very long signal x[n] and a finite impulse response (FIR) filter h[n].
        /// </summary>
        OverlapSave,

        /// <summary>
        /// Uses a custom filtering algorithm.
        /// </summary>
        Custom,
    }
}
