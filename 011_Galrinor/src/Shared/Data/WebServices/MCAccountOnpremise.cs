/*
 * Implements the MC Account interfaces for on-premises use without contacting any server. Login
 * accepts any credentials, marks the account authorized and raises Authorided only on the first
 * call, while GetToken always returns the same fixed static token string. AuthorizeByRefreshToken
 * always returns false and ForceAuthorizedAndBackgroundRefresh does nothing. The auth-code methods
 * throw NotSupportedException, and UnAuthorided is never raised.
 */
using Plugin.Chat;
using Plugin.MLoca;
using Plugin.Galrinor;
using System;

namespace Galrinor.Shared.Data.WebServices
{
    /// <summary>
    /// オンプレ向け、MC Account
    /// </summary>
    public class McAccountOnpremise : IMcAccount, IChatTeamAuth, IMLocaTeamAuth, IGalrinorTeamAuth
    {
        public event EventHandler<EventArgs> Authorided;
        public event EventHandler<EventArgs> UnAuthorided;

        public string RefreshToken { get { return null; } }

        private bool _authorized = false;

        /// <summary>
        /// appConf is accepted but neither stored nor used.
        /// </summary>
        public McAccountOnpremise(IAppConfiguration appConf) {
            
        }

        public bool Login(string username, string password) {
            if (!this._authorized)
            {
                this._authorized = true;
                if (this.Authorided != null)
                {
                    this.Authorided(this, new EventArgs());
                }
            }

            return true;
        }

        public bool AuthorizeByRefreshToken(string refreshToken)
        {
            // なにもしない
            return false;
        }

        public void ForceAuthorizedAndBackgroundRefresh(string refreshToken)
        {
            // なにもしない
        }

        public string GetToken() { 
            return OnpremiseIdToken; 
        }

        public bool LoginByAuthCode(string authCode, double lat, double lon) {
            throw new NotSupportedException();
        }

        public AuthCodeResponse GenerateAuthCode(double lat, double lon)
        {
            throw new NotSupportedException();
        }

        private static string OnpremiseIdToken = "<ONPREMISE_ID_TOKEN>";
    }
}
