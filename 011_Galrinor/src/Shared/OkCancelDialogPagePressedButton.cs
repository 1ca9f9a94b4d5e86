namespace Galrinor.Shared;

/// <summary>
/// 本当に「これでよいか」確認するための「OKとCancelがあるダイアログ」ページプッシュ画面に渡すための値を定義する。
/// </summary>
public enum OkCancelDialogPagePressedButton
{
    /// <summary>
    /// OKボタンが押されたことを示す。
    /// </summary>
    Ok,
    /// <summary>
    /// Cancelボタンが押されたことを示す。
    /// </summary>
    Cancel
}
