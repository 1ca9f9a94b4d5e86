using Plugin.Galrinor.Models;
using Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages;

namespace Plugin.Galrinor
{
    /// <summary>
    /// 利用者認証の管理用インターフェース
    /// </summary>
    public interface IGalrinorTeamAuth
    {
        /// <summary>
        /// 認証情報を取得する
        /// </summary>
        /// <returns></returns>
        string GetToken();
    }
}
