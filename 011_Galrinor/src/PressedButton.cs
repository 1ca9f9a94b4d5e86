namespace Galrinor;

/// <summary>
/// 押下ボタンの列挙型です。
/// </summary>
public enum PressedButton
{
    /// <summary>
    /// 更新ボタン押下
    /// </summary>
    Save,
    /// <summary>
    /// キャンセルボタン押下
    /// </summary>
    Cancel,
    OK = Save,
    Positive = Save,
}
