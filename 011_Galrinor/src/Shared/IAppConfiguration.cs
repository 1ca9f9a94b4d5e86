using Plugin.Galrinor;
using MLoca = Plugin.MLoca;

namespace Galrinor.Shared;

/// <summary>
/// Adds app-level settings on top of both the GALRINOR and MLOCA configuration contracts. An implementer
/// must satisfy all three.
/// </summary>
public interface IAppConfiguration
    : IConfiguration
    , MLoca.IConfiguration
{
    /// <summary>
    /// VPT接続設定(自動更新先URL) を取得する
    /// <remarks>端末が自動更新する際に使うURL</remarks>
    /// </summary>
    /// <returns>端末が自動更新する際に使用するURL</returns>
    string GetAutoUpdateUrl();

    /// <summary>
    ///  モード変更用のVPT接続設定(自動更新先URL) を取得する
    /// <remarks>端末が自動更新する際に使うURL</remarks>
    /// </summary>
    /// <returns>端末が自動更新する際に使用するURL</returns>
    string GetAutoUpdateUrlforDirectModeChange();

    /// <summary>
    /// VPT接続設定(McAccount認証API:BASE URL) を取得する
    /// </summary>
    /// <returns>McAccount認証API:BASE URL</returns>
    string GetMcAccountApiBaseUri();

    /// <summary>
    /// VPT接続設定(McAccount認証API:ApplicationClientId) を取得する
    /// </summary>
    /// <returns>McAccount認証API:ApplicationClientId文字列</returns>
    string GetMcAccountApiClientId();

    /// <summary>
    /// VPT接続設定(Session Server の BASE URI) を設定する
    /// </summary>
    /// <param name="uri"></param>
    void SetGalrinorApiBaseUri(string uri);

    /// <summary>
    /// VPT接続設定(Chat Server の BASE URI) を取得する
    /// </summary>
    string GetChatApiBaseUri();

    /// <summary>
    /// VPT接続設定(MLOCA接続用の GgwInitial接続先 Host) を取得する
    /// </summary>
    string GetGgwInitialHost();

    /// <summary>
    /// VPT接続設定(AppStore URI) を取得する
    /// </summary>
    string GetAppStoreUri();

    /// <summary>
    /// VPT接続設定(Session Server Keepalive間隔) を取得する
    /// </summary>
    int GetSessionServerKeepaliveInterval();
    /// <summary>
    /// トーク画面内のURL へのリンクを有効にするかどうか
    /// </summary>
    /// <returns>リンクを有効にするかどうか</returns>
    bool GetEnableUrlLink();
}
