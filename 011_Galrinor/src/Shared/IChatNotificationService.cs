namespace Galrinor.Shared;

/// <summary>
/// チャット通知サービスインターフェイス
/// </summary>
public interface IChatNotificationService
{
    /// <summary>
    /// 受信通知を行う
    /// </summary>
    /// <param name="title">通知タイトル</param>
    /// <param name="body">通知本文</param>
    /// <param name="channelId">チャンネルID</param>
    /// <param name="popup">ポップアップ要否</param>
    void On(string title, string body, string channelId, bool popup = true);

    /// <summary>
    /// 通知を終了する
    /// </summary>
    void Off();
}
