namespace Plugin.Galrinor.UserAgents.Legacy.Streaming
{
    /// <summary>
    /// The platform hooks of StartPlay/StopPlay/StartRecord/StopRecord. The Android half implements
    /// none of them (its play and record loops start and stop the track and the recorder), so
    /// there the calls do nothing.
    /// </summary>
    internal partial class GalrinorAudioController
    {
        partial void PlatformStartPlay();

        partial void PlatformStopPlay();

        partial void PlatformStartRecord();

        partial void PlatformStopRecord();
    }
}
