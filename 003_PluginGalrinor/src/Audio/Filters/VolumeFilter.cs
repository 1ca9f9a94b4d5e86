/*
 * Scales the samples of a DiscreteSignal by a gain given in hundredths of a decibel, working on a
 * copy returned by Copy. ApplyTo converts Gainmb to an amplitude multiplier once, then runs the
 * stateless peak-capped scaling, the stateful scaling, or both, in that order. The stateful path
 * keeps per-gain peak and multiplier caps in five dictionaries keyed by Gainmb, so successive
 * calls with the same gain share limits that expire after 600 ms or 1500 ms.
 */
using Plugin.Galrinor.Audio.Signals;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Plugin.Galrinor.Audio.Filters
{
    internal class VolumeFilter
    {
        /// <summary>
        /// Multiplier cap last applied for each gain; later calls cannot exceed it until it is
        /// cleared.
        /// </summary>
        Dictionary<int, float> _highestPosibleMultipliers;
        /// <summary>
        /// Loudest absolute sample seen in the current window for each gain; the window starts when
        /// an entry is first added.
        /// </summary>
        Dictionary<int, float> _highestValuesInMostRecent;
        /// <summary>
        /// Peak that produced the stored multiplier cap.
        /// </summary>
        Dictionary<int, float> _highestValues;
        Dictionary<int, DateTime> _highestPosibleMultipliersLatestUpdateTimes;
        Dictionary<int, DateTime> _highestValuesInMostRecentStartTimes;
        public string Name { get; private set; }
        /// <summary>
        /// Audio volume, when 0 - no volume change will be applied.
        /// </summary>
        public int Gainmb { get; set; }
        public VolumeFilter()
        {
            Name = string.Empty;
        }
        public VolumeFilter(string name)
        {
            Name = name;
        }
        /// <summary>
        /// When Gainmb is 0, the copy comes back unscaled whatever the flags say.
        /// </summary>
        public DiscreteSignal ApplyTo(DiscreteSignal signal, bool simpleChangeVolume = true, bool changeVolume = false)
        {
            DiscreteSignal newSignal = signal.Copy();
            if (Gainmb != 0)
            {
                float multiplier = ToVolumeRateFromGainmb(Gainmb);
                if (simpleChangeVolume)
                {
                    SimpleChangeVolume(newSignal, multiplier);
                }
                if (changeVolume)
                {
                    ChangeVolume(newSignal, multiplier);
                }
            }
            return newSignal;
        }
        internal static float ToVolumeRateFromGainmb(int gainmb)
        {
            // Divides by 100 to get decibels, then by 20 for amplitude: 600 gives 10^0.3, about
            // 1.995, and negative values give a multiplier below 1.
            float volumeRate = Convert.ToSingle(Math.Pow(10.0, gainmb / 100.0 / 20));
            return volumeRate;
        }
        void SimpleChangeVolume(DiscreteSignal signal, float multiplier)
        {
            float signalMaxValue = signal.Samples.Select(p => LossyAbs(p)).Max();
            // The cap keeps the scaled peak at 0.9: a peak of 0.6 allows at most 1.5.
            float kadrMaxSafe = 0.9f / signalMaxValue;
            if (multiplier > kadrMaxSafe)
            {
                multiplier = kadrMaxSafe;
            }
            for (int i = 0; i < signal.Length; i++)
            {
                signal[i] *= multiplier;
                if (signal[i] > 0.9f)
                {
                    signal[i] = 0.9f;
                }
            }
        }
        void ChangeVolume(DiscreteSignal signal, float multiplier)
        {
            // All state below is keyed by this gain, so filters switched between gains keep
            // separate histories.
            int gainmb = Gainmb;
            if (_highestPosibleMultipliers == null)
            {
                _highestPosibleMultipliers = new Dictionary<int, float>();
                _highestValuesInMostRecent = new Dictionary<int, float>();
                _highestValues = new Dictionary<int, float>();
                _highestPosibleMultipliersLatestUpdateTimes = new Dictionary<int, DateTime>();
                _highestValuesInMostRecentStartTimes = new Dictionary<int, DateTime>();
            }
            // A gap of 600 ms or more since the last call with this gain drops its stored peaks
            // and cap, but not this timestamp, which is refreshed next.
            if (_highestPosibleMultipliersLatestUpdateTimes.ContainsKey(gainmb))
            {
                if ((DateTime.Now - _highestPosibleMultipliersLatestUpdateTimes[gainmb]).TotalMilliseconds >= 600)
                {
                    ClearHighestValues(gainmb);
                }
            }
            _highestPosibleMultipliersLatestUpdateTimes[gainmb] = DateTime.Now;
            float curT1Highest = signal.Samples.Select(p => LossyAbs(p)).Max();
            if (_highestValues.ContainsKey(gainmb) && _highestValuesInMostRecent.ContainsKey(gainmb) && _highestPosibleMultipliers.ContainsKey(gainmb))
            {
                // Once the recent window is at least 1500 ms old, the window is checked against
                // the stored cap.
                if ((DateTime.Now - _highestValuesInMostRecentStartTimes[gainmb]).TotalMilliseconds >= 1500)
                {
                    float curHighestAsIdeal = _highestPosibleMultipliers[gainmb];
                    // Example: recent peak 0.8, stored peak 0.6, cap 1.5 gives 1.2 minus 0.9,
                    // which is 0.3, so all values for this gain reset; a smaller rise only ends
                    // the window.
                    if ((_highestValuesInMostRecent[gainmb] * curHighestAsIdeal) - (_highestValues[gainmb] * curHighestAsIdeal) >= 0.1)
                    {
                        ClearHighestValues(gainmb);
                    }
                    else
                    {
                        _highestValuesInMostRecent.Remove(gainmb);
                    }
                }
            }
            // Starts a new window, stamping its time, or raises the window's peak.
            if (!_highestValuesInMostRecent.ContainsKey(gainmb) || curT1Highest > _highestValuesInMostRecent[gainmb])
            {
                if (!_highestValuesInMostRecent.ContainsKey(gainmb))
                {
                    _highestValuesInMostRecentStartTimes[gainmb] = DateTime.Now;
                }
                _highestValuesInMostRecent[gainmb] = curT1Highest;
            }
            // A silent block, with peak 0, skips capping and is scaled by the full multiplier.
            if (curT1Highest > 0)
            {
                // Example: peak 0.45 gives 2.0; a stored cap of 1.5 lowers it to 1.5, so a
                // requested 1.995 is applied as 1.5.
                var curHighestAsIdeal = 0.9f / curT1Highest;
                if (_highestPosibleMultipliers.ContainsKey(gainmb) && _highestPosibleMultipliers[gainmb] != 0)
                {
                    if (curHighestAsIdeal > _highestPosibleMultipliers[gainmb])
                    {
                        curHighestAsIdeal = _highestPosibleMultipliers[gainmb];
                    }
                }
                if (multiplier > curHighestAsIdeal)
                {
                    multiplier = curHighestAsIdeal;
                    // A cap of exactly 1 is applied but not stored.
                    if (curHighestAsIdeal != 1)
                    {
                        _highestPosibleMultipliers[gainmb] = curHighestAsIdeal;
                        _highestValues[gainmb] = curT1Highest;
                    }
                }
            }
            signal.Amplify(multiplier);
        }
        /// <summary>
        /// Null checks let this run before ChangeVolume has created the dictionaries.
        /// </summary>
        void ClearHighestValues(int gainmb)
        {
            if (_highestPosibleMultipliers != null)
            {
                _highestPosibleMultipliers.Remove(gainmb);
            }
            if (_highestValuesInMostRecent != null)
            {
                _highestValuesInMostRecent.Remove(gainmb);
            }
            if (_highestValuesInMostRecentStartTimes != null)
            {
                _highestValuesInMostRecentStartTimes.Remove(gainmb);
            }
            if (_highestValues != null)
            {
                _highestValues.Remove(gainmb);
            }
        }
        /// <summary>
        /// Returns the absolute value, with -1 handled by its own branch.
        /// </summary>
        public static float LossyAbs(float value)
        {
            if (value >= 0)
            {
                return value;
            }
            else
            {
                if (value == -1)
                {
                    return 1;
                }
                else if (value == 1)
                {
                    return 1;
                }
                else
                {
                    return Math.Abs(value);
                }
            }
        }
    }
}
