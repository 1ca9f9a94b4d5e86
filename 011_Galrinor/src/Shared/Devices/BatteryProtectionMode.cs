namespace Galrinor.Shared.Devices;

/// <summary>
/// バッテリ保護モードを表す列挙型です。
/// </summary>
public enum BatteryProtectionMode
{
    /// <summary>
    /// 無効
    /// </summary>
    disable = 0,

    /// <summary>
    /// 有効
    /// </summary>
    enable = 1,

    /// <summary>
    /// 状態不明
    /// </summary>
    unknown = -1
}
