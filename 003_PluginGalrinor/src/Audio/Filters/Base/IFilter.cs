using Plugin.Galrinor.Audio.Signals;

namespace Plugin.Galrinor.Audio.Filters.Base
{
    /// <summary>
    /// IFilter
    /// </summary>
    internal interface IFilter
    {
        /// <summary>
        /// Filter
        /// </summary>
        /// <param name="signal">signal</param>
        /// <param name="method">method</param>
        /// <returns>DiscreteSignal</returns>
        DiscreteSignal ApplyTo(DiscreteSignal signal, FilteringMethod method = FilteringMethod.Auto);

    }

    /// <summary>
    /// Represents a filter that processes a signal sample-by-sample
    /// in a real-time fashion.
    /// </summary>
    internal interface IOnlineFilter
    {
        /// <summary>
        /// Handles processing of a single sample.
        /// </summary>
        /// <param name="input">The input sample.</param>
        /// <returns>The output sample.</returns>
        float Process(float input);

        /// <summary>Prepares the filter for action by clearing the past input and output buffers.</summary>
        void Reset();
    }
}
