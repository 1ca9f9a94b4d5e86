/*
 * Enums naming a connection's transport and its level of network access, each with Unknown as 0.
 */
namespace Plugin.XamarinUtil.Logging
{
	public enum ConnectionProfile
	{
        Unknown = 0,
        Bluetooth = 1,
        Cellular = 2,
        Ethernet = 3,
        WiFi = 4
    }

	public enum NetworkAccess
	{
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4
	}
}
