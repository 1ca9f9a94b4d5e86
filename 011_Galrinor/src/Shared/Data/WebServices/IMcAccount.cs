using Plugin.Chat;
using Plugin.MLoca;
using Plugin.Galrinor;

namespace Galrinor.Shared.Data.WebServices;
/// <summary>
/// A single account implementation serves team authentication for GALRINOR, MLOCA and chat.
/// </summary>
public interface IMcAccount
    : IGalrinorTeamAuth
    , IMLocaTeamAuth
    , IChatTeamAuth
{
    string RefreshToken { get; }
    bool Login(string username, string password);
    bool LoginByAuthCode(string authCode, double lat, double lon);
    bool AuthorizeByRefreshToken(string refreshToken);
    string GetToken();
    /// <summary>
    /// 強制認証＋強制バックグラウンドリフレッシュ
    /// </summary>
    /// <param name="refreshToken"></param>
    void ForceAuthorizedAndBackgroundRefresh(string refreshToken);
    /// <summary>
    /// 認可コードを発行する
    /// </summary>
    /// <param name="lat">緯度</param>
    /// <param name="lon">経度</param>
    /// <returns></returns>
    AuthCodeResponse GenerateAuthCode(double lat, double lon);
    /// <summary>
    /// Raised when the authorization state changes, in either direction.
    /// </summary>
    event EventHandler<EventArgs> Authorided;
    event EventHandler<EventArgs> UnAuthorided;
}
