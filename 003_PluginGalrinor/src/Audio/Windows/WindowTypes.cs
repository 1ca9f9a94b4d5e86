namespace Plugin.Galrinor.Audio.Windows
{
    /// <summary>
    /// Names the window shapes for spectral processing; the values are implicit, so reordering them
    /// changes the numbers.
    /// </summary>
    public enum WindowTypes
    {
        /// <summary>
        /// Rectangular (window with all coefficients equal to one), 
        /// </summary>
        Rectangular,

        /// <summary>
        /// Triangular
        /// </summary>
        Triangular,

        /// <summary>
        /// Hamming window (recommended for speech filtering / 3-terms)
        /// </summary>
        Hamming,

        /// <summary>
        /// The exact Blackman window
        /// </summary>
        Blackman,

        /// <summary>
        /// Hann window (recommended for spectral analysis)
        /// </summary>
        Hann,

        /// <summary>
        /// Window where coefficients follow Gaussian distribution
        /// </summary>
        Gaussian,

        /// <summary>
        /// Window where coefficients follow Kaiser distribution.
        /// </summary>
        Kaiser,

        /// <summary>
        /// Kaiser–Bessel derived (KBD) window
        /// </summary>
        Kbd,

        /// <summary>
        /// Combination of triangular and Hann windows
        /// </summary>
        BartlettHann,

        /// <summary>
        /// Lanczos window (recommended for improved results over Lanczos resampling)
        /// </summary>
        Lanczos,

        /// <summary>
        /// A generic power-of-sine window type capable to represent cosine, Hann and Bohman windows.
        /// </summary>
        PowerOfSine,

        /// <summary>
        /// Flat top (recommended for accurate amplitude measurements of sinusoids)
        /// </summary>
        Flattop,

        /// <summary>
        /// Lifter window (recommended for Cepstrum regularization)
        /// </summary>
        Liftering
    }
}
