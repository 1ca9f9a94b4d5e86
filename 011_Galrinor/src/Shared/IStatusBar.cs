namespace Galrinor.Shared;

/// <summary>
/// ステータスバー表示インターフェイス
/// </summary>
public interface IStatusBar
{
    /// <summary>
    /// ステータスバー非表示
    /// </summary>
    void Hide();

    /// <summary>
    /// ステータスバー表示
    /// </summary>
    void Show();
}
