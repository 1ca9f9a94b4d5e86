namespace Galrinor.Shared;

/// <summary>
/// PTT機能設定を表す列挙型
/// </summary>
public enum PttSettings
{
    /// <summary>
    /// OFF
    /// </summary>
    Off = 0,
    /// <summary>
    /// トグル式
    /// </summary>
    Toggle,
    /// <summary>
    /// 長押し式
    /// </summary>
    HoldToTalk,
}
