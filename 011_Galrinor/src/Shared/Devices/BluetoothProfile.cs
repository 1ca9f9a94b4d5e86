namespace Galrinor.Shared.Devices;

/// <summary>
/// Bluetoothヘッドセットプロファイルインターフェイス
/// </summary>
public interface IBluetoothHeadsetProfile
{
    /// <summary>
    /// プロファイル初期化状態
    /// </summary>
    bool IsInitialized { get; }

    /// <summary>
    /// プロファイルを初期化する
    /// </summary>
    void Initialize();

    /// <summary>
    /// Bluetoothデバイスの接続状態を取得します
    /// </summary>
    /// <param name="device">デバイス情報</param>
    /// <returns>接続ならtrue, 未接続ならfalse</returns>
    bool IsConnected(object device);
}

/// <summary>
/// Bluetooth SPP (シリアル+ポート)プロファイルインターフェース
/// </summary>
public interface IBluetoothSerialPortProfile
{
    /// <summary>
    /// デバイスがペアリング済みか
    /// </summary>
    bool IsBonded { get; }

    /// <summary>
    /// デバイスに接続する
    /// </summary>
    /// <param name="device">デバイス情報</param>
    void Connect(object device);

    /// <summary>
    /// 接続を終了する
    /// </summary>
    void Close();

    /// <summary>
    /// データを送信する
    /// </summary>
    /// <param name="command">バイトデータ</param>
    void Send(byte[] command);

    /// <summary>
    /// 非同期でデータを受信する
    /// </summary>
    /// <param name="token">トークン</param>
    /// <returns>バイトデータの結果を返す非同期操作を表すタスク</returns>
    Task<byte[]> ReadAsync(CancellationToken token);
}
