/*
 * Lists two geolocation failure kinds: position unavailable and unauthorized.
 */
namespace Plugin.MLoca
{
    public enum GeolocationError
    {
        PositionUnavailable,
        Unauthorized,
    }
}
