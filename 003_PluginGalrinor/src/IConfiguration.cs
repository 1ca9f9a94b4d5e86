namespace Plugin.Galrinor
{
    /// <summary>
    /// Settings the app hands in at Initialize (the app's AppConfiguration implements it).
    /// </summary>
    public interface IConfiguration
    {
        /// <summary>
        /// Base URI of the web API, without a trailing slash; every request path is appended to it.
        /// </summary>
        string GetGalrinorApiBaseUri();

        /// <summary>
        /// null when the device cannot tell.
        /// </summary>
        bool? GetBattryProtectionEnabled();

        MultiProfileSimInfo GetMultiProfileSimInfo();

        /// <summary>
        /// マルチプロファイルSimの状態
        /// </summary>
        public class MultiProfileSimInfo
        {
            public string SimProfileName { get; set; }

            public string ResetTime { get; set; }
        }
    }
}
