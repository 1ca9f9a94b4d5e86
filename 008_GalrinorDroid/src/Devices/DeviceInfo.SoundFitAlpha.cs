namespace Galrinor.Droid.Devices
{
    public partial class DeviceInfo
    {
        /// <summary>
        /// Start values of the user's gain offsets (in mB) for the SoundFit tuning, written to
        /// Settings while they are unset. 0 leaves the device defaults as they are.
        /// </summary>
        public static class SoundFitAlpha
        {
            public const int HeadsetPluggedInGainmB = 0;
            public const int RecordGainmbForIP = 0;
            public const int HeadsetPluggedInGainmBForIP = 0;
            public const int SoundGainmb = 0;
            public const int SoundSpeakerGainmb = 0;
        }
    }
}
