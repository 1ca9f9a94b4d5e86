namespace Galrinor.Shared;

/// <summary>
/// キー押下イベントハンドラV2
/// </summary>
public interface IKeyEventHandlerV2
{
    /// <summary>
    /// キー押下イベントハンドラ
    /// </summary>
    /// <param name="keyEvent">KeyEvent</param>
    /// <returns>ハンドルステータス</returns>
    bool OnKeyEvent(KeyEvent keyEvent);
}
