using Galrinor.Shared.Devices;

namespace Galrinor.Shared.Data.Local;

/// <summary>
/// Off is the zero value, so emergency messaging is disabled unless it is set. The other values
/// select which talks it covers.
/// </summary>
public enum EmergencyMesageMode
{
    /// <summary>
    /// 無効
    /// </summary>
    Off,
    /// <summary>
    /// 全送受信
    /// </summary>
    All,
    /// <summary>
    /// 参加トーク
    /// </summary>
    Joined,
    /// <summary>
    /// メイン
    /// </summary>
    Main,
    /// <summary>
    /// オペレータ
    /// </summary>
    Operator,
    /// <summary>
    /// グループ
    /// </summary>
    Groups,
    /// <summary>
    /// 個別呼出
    /// </summary>
    Vpts
}
