namespace Galrinor.Shared;

/// <summary>
/// 発信要求通知サービスインターフェイス
/// </summary>
public interface ICallNotificationService
{
    /// <summary>
    /// OSに通知チャンネルを登録する
    /// </summary>
    void Regist();

    /// <summary>
    /// 通知を行う
    /// </summary>
    /// <param name="title">タイトル</param>
    /// <param name="body">本文</param>
    /// <param name="incommingNo"></param>
    /// <param name="peerMode"></param>
    void On(string title, string body, string incommingNo, string peerMode);

    /// <summary>
    /// 通知を終了する
    /// </summary>
    void Off();
}
