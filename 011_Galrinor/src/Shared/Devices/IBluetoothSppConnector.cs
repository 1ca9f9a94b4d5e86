namespace Galrinor.Shared.Devices;

/// <summary>
/// Bluetooth SPP (シリアル-ポート)通信インターフェイス
/// </summary>
public interface IBluetoothSppConnector
{
    /// <summary>
    /// 接続状態
    /// </summary>
    bool Connected { get; set; }

    /// <summary>
    /// プレスイベント
    /// </summary>
    event EventHandler PttPressed;

    /// <summary>
    /// プレスホールドイベント
    /// </summary>
    event EventHandler PttPressHold;

    /// <summary>
    /// リリースイベント
    /// </summary>
    event EventHandler PttReleased;

    /// <summary>
    /// 停止
    /// </summary>
    void Stop();

    /// <summary>
    /// 開始
    /// </summary>
    void Start();

    /// <summary>
    /// 読み込み開始
    /// </summary>
    string StartRead(List<string>? excludeNames = null);

    /// <summary>
    /// 読み込み終了
    /// </summary>
    void StopRead();

    /// <summary>
    /// PttPressを非同期取得する
    /// </summary>
    /// <returns>端末情報</returns>
    Task<string> GetPressAsync();

    /// <summary>
    /// PttReleaseを非同期取得する
    /// </summary>
    /// <returns>端末情報</returns>
    Task<string> GetReleaseAsync();
}
