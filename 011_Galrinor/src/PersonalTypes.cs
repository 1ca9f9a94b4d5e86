namespace Galrinor;

/// <summary>
/// 個別一覧の表示タイプを表す列挙型です。
/// </summary>
public enum PersonalTypes
{
    /// <summary>
    /// VPT番号
    /// </summary>
    Galrinor,
    /// <summary>
    /// 電話番号
    /// </summary>
    Tel
}
