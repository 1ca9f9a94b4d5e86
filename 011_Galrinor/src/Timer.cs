namespace Galrinor;

/// <summary>
/// 救済エリア用のタイマー情報を表す列挙型です
/// </summary>
public enum Timer
{
    /// <summary>
    /// 設定なし
    /// </summary>
    None = 0,
    /// <summary>
    /// 1分
    /// </summary>
    One = 1,
    /// <summary>
    /// 5分
    /// </summary>
    Five = 5,
    /// <summary>
    /// 10分
    /// </summary>
    Ten = 10,
    /// <summary>
    /// 30分
    /// </summary>
    Thirty = 30,
    /// <summary>
    /// 60分
    /// </summary>
    Sixty = 60,
    /// <summary>
    /// 継続
    /// </summary>
    Continuous = -1
}
