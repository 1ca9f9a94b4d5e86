namespace Galrinor.Shared;

/// <summary>
/// 数字キー押下イベントハンドラ
/// </summary>
public interface INumKeyEventHandler
{
    /// <summary>
    /// 数字キー押下イベントハンドラ
    /// </summary>
    /// <param name="keyEvent">NumKeyEventArgs</param>
    /// <returns>ハンドルステータス</returns>
    bool OnNumKeyEvent(NumKeyEventArgs keyEvent);
}
