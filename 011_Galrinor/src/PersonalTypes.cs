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
    Tel,
    // The names the handset screens use (aliases).
    Personal = Galrinor,
    Individual = Galrinor,
    UserAgent = Galrinor,
    Caller = Galrinor,
    Phone = Tel,
    /// <summary>
    /// The users of a preset area.
    /// </summary>
    PresetArea,
}
