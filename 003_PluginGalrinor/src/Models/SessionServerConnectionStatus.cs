/*
 * Session server link state: failure states are negative, and Equal aliases Connected (zero).
 */
namespace Plugin.Galrinor.Models
{
    /// <summary>
    /// セッションサーバとの接続状態
    /// </summary>
    public enum SessionServerConnectionStatus
    {
        Disconnected = -1,
        Connecting = -2,
        Connected = 0,
        Equal = Connected,
    }
}
