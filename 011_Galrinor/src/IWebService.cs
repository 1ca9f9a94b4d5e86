namespace Galrinor;

/// <summary>
/// 外部WEBサービスインターフェース
/// </summary>
public interface IWebService
{
    /// <summary>
    /// セーフビュー起動
    /// </summary>
    void OpenSFSafariView(string uri);
}
