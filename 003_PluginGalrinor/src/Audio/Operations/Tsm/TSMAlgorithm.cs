namespace Plugin.Galrinor.Audio.Operations.Tsm
{
    /// <summary>
    /// Defines the TSM algorithm to use.
    /// </summary> 
    internal enum TsmAlgorithm
    {
        /// <summary>
        /// The regular Phase Vocoder.
        /// </summary>
        PhaseVocoder,

        /// <summary>
        /// The Phase Vocoder with phase locking.
        /// </summary>
        PhaseVocoderPhaseLocking,

        /// <summary>
        /// Waveform Similarity Overlap-Add.
        /// </summary>
        Wsola,

        /// <summary>
        /// Paul Stretch.
        /// </summary>
        PaulStetch
    }
}
