/*
 * Exposes API base URIs, GPS timing, distance and interval settings, and the latest battery level,
 * which may be null.
 */
namespace Plugin.MLoca
{
    public interface IConfiguration
    {
        string GetMlocaApiBaseUri();
        string GetRealTimeApiBaseUri();
        int GetMlocaGpsSpan();
        int GetGpsMinTime();
        int GetGpsMinDistance();
        int? GetLatestBatteryLevel();
        int GetGpsIntervalTime();
        int GetGpsIntervalTimeOut();
        bool GetGpsIntervalModeEnabled();
    }
}
