/*
 * Calls the MC Account web API to log in, refresh and cache an ID token, and tracks an authorized
 * flag, raising Authorided and UnAuthorided when it changes. The login methods and
 * TokenRefreshAsync POST JSON to the base URI from IAppConfiguration and store the returned ID
 * token with an absolute expiry. GetToken returns the cached token while it is valid and otherwise
 * refreshes under refreshtokenlock, so a refresh token must first be set by a login, SetToken or
 * AuthorizeByRefreshToken. Successful refreshes are copied into Settings, and later failed
 * refreshes fall back to that copy while it is unexpired.
 */
using Microsoft.Maui.Controls.PlatformConfiguration;
using Plugin.Chat;
using Plugin.MLoca;
using Plugin.Galrinor;
using Plugin.XamarinUtil;
using Plugin.XamarinUtil.Logging;
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Galrinor.Shared.Data.Local;

namespace Galrinor.Shared.Data.WebServices
{
    /// <summary>
    /// 認証コード生成結果
    /// </summary>
    public class AuthCodeResponse
    {
        public string AuthCode { get; set; }
        /// <summary>
        /// Filled by DateTime.Parse from the expiration string returned by the AuthCodes endpoint.
        /// </summary>
        public DateTime Expiration { get; set; }
    }

    /// <summary>
    /// MC Account APIのWebServiceを呼ぶクラス
    /// </summary>
    public class McAccount : IMcAccount, IChatTeamAuth, IMLocaTeamAuth, IGalrinorTeamAuth
    {
        /// <summary>
        /// Single flag behind both events: Authorided fires only when it goes from false to true,
        /// and GetToken sets it back to false when a refresh returns false.
        /// </summary>
        private bool _authorized = false;
        private string _idToken = null;
        private int _tokenExpiresIn = 0;
        /// <summary>
        /// Absolute local expiry, taken as DateTime.Now plus ExpiresIn seconds at the moment the
        /// token is stored; for example, ExpiresIn 3600 stored at 10:00 expires at 11:00, and
        /// GetToken compares it with DateTime.Now.
        /// </summary>
        private DateTime _tokenExpire = DateTime.Now;
        private string _refreshToken = null;

        public event EventHandler<EventArgs> Authorided;
        public event EventHandler<EventArgs> UnAuthorided;

        private IAppConfiguration _appConf;

        public McAccount(IAppConfiguration appConf) { 
            _appConf = appConf;
        }

        /// <summary>
        /// Serializes refreshes started by GetToken and AuthorizeByRefreshToken, so concurrent
        /// callers never run overlapping refresh requests that write the same token fields.
        /// </summary>
        private object refreshtokenlock = new object();
        public string RefreshToken { 
            get {
                return _refreshToken;
            }
        }

        public int TokenExpiresIn { 
            get { 
                return _tokenExpiresIn;
            }
        }

        /// <summary>
        /// Restores token state without calling the API, without changing _authorized and without
        /// raising any event; the expiry is counted from now, not from when the token was issued.
        /// </summary>
        public void SetToken(string idToken, string refreshToken, int expiresIn)
        {
            _idToken = idToken;
            _refreshToken = refreshToken;
            _tokenExpiresIn = expiresIn;
            _tokenExpire = DateTime.Now.AddSeconds(expiresIn);
        }

        
        /// <summary>
        /// Blocks the calling thread until LoginAsync finishes; LoginAsync uses
        /// ConfigureAwait(false) so its continuations do not need the caller's context.
        /// </summary>
        public bool Login(string username, string password) {
            return this.LoginAsync(username, password).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Returns false only when the Token endpoint answers 401; any other non-200 status throws
        /// with the response body as the message, and network errors propagate from PostAsync.
        /// </summary>
        public async Task<bool> LoginAsync(string username, string password) {
            using (var cli = new HttpClient())
            {
                var bodyValue = Newtonsoft.Json.JsonConvert.SerializeObject(new { username = username, password = password, clientId = this._appConf.GetMcAccountApiClientId() });
                StringContent content = new StringContent(bodyValue, Encoding.UTF8, "application/json");
                Console.WriteLine("DACHECK|@A@|API|/v1.0/Token");
                HttpResponseMessage ret = await cli.PostAsync(this._appConf.GetMcAccountApiBaseUri() + "/v1.0/Token", content).ConfigureAwait(false);

                var contents = await ret.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (ret.StatusCode != HttpStatusCode.OK)
                {
                    if (ret.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        return false;
                    }
                    throw new Exception(contents);
                }

                // Template for DeserializeAnonymousType; an ExpiresIn of 0 sets the expiry to the
                // current instant, so the next GetToken treats the token as expired and refreshes.
                var tokenType = new { IdToken = string.Empty, RefreshToken = string.Empty, ExpiresIn = 0 };
                var token = Newtonsoft.Json.JsonConvert.DeserializeAnonymousType(contents, tokenType);
                // Stores both tokens and raises Authorided if the account was not yet authorized.
                this.LogedIn(token.IdToken, token.RefreshToken, token.ExpiresIn);
            }

            return true;
        }

        /// <summary>
        /// 認証コードを使ってログインする。
        /// </summary>
        /// <param name="authCode"></param>
        /// <param name="lat"></param>
        /// <param name="lon"></param>
        /// <returns></returns>
        public bool LoginByAuthCode(string authCode, double lat, double lon)
        {
            return LoginByAuthCodeAsync(authCode, lat, lon).GetAwaiter().GetResult();
        }

        public async Task<bool> LoginByAuthCodeAsync(string authCode, double lat, double lon)
        {
            using (var cli = new HttpClient())
            {
                // The 15-second limit applies only to this login path; a timeout surfaces as an
                // exception from PostAsync, not as a false result.
                cli.Timeout = new TimeSpan(0, 0, 15);

                var    body = new {
                             clientId = this._appConf.GetMcAccountApiClientId(),
                             authCode = authCode,
                             lat = lat,
                             lon = lon
                             };
                string bodyValue = Newtonsoft.Json.JsonConvert.SerializeObject(body);

                StringContent content = new StringContent(bodyValue, Encoding.UTF8, "application/json");
                Console.WriteLine("DACHECK|@A@|API|/v1.0/Token/authcode");
                HttpResponseMessage ret = await cli.PostAsync(this._appConf.GetMcAccountApiBaseUri() + "/v1.0/Token/authcode", content).ConfigureAwait(false);

                var contents = await ret.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (ret.StatusCode != HttpStatusCode.OK)
                {
                    if (ret.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        return false;
                    }
                    EventLogger.LogWarn("iMESH", "LoginByAuthCodeAsync【NG】" + contents);
                    throw new Exception(contents);
                }

                var tokenType = new { IdToken = string.Empty, RefreshToken = string.Empty, ExpiresIn = 0 };
                var token = Newtonsoft.Json.JsonConvert.DeserializeAnonymousType(contents, tokenType);
                this.LogedIn(token.IdToken, token.RefreshToken, token.ExpiresIn);
            }

            return true;
        }


        /// <summary>
        /// Shared completion step for both login paths: it overwrites every token field, including
        /// the refresh token, then raises Authorided synchronously on the calling thread only when
        /// _authorized was false. Unlike TokenRefreshAsync it does not write Settings, so the
        /// fallback copy is filled only by a refresh.
        /// </summary>
        private void LogedIn(string idToken, string refreshToken, int expiresIn) { 
            this._idToken = idToken;
            this._refreshToken = refreshToken;
            this._tokenExpiresIn = expiresIn;
            this._tokenExpire = DateTime.Now.AddSeconds(expiresIn);

            // 認可状態を「オン」に設定
            // ※認可済みでない場合のみ
            if (!this._authorized)
            {
                this._authorized = true;

                if (this.Authorided != null)
                {
                    this.Authorided(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Refreshes with the given token under the lock and adopts it as the current refresh token
        /// only on success. Authorided is raised after the lock is released, driven by the changed
        /// flag, so handlers run outside the lock. A 401 returns false; other failures throw unless
        /// the Settings fallback in TokenRefreshAsync applies.
        /// </summary>
        public bool AuthorizeByRefreshToken(string refreshToken) {
            var changed = false;
            var ret = false;
            /// lock命令を使ってスレッドAと競合したときにどちらかが処理されるようにブロックする
            lock(refreshtokenlock)
            { 
                ret = this.TokenRefreshAsync(refreshToken).GetAwaiter().GetResult();
                if (ret) {
                    this._refreshToken = refreshToken;
                    if (!this._authorized)
                    {
                        this._authorized = true;
                        changed = true;
                    }
                }
            }
            if (changed) {
                if (this.Authorided != null) {
                    this.Authorided(this, new EventArgs());
                }
            }
            return ret;
        }

        /// <summary>
        /// Marks the account authorized at once without contacting the server, raising Authorided
        /// if this changes the state, and then checks the refresh token in the background.
        /// </summary>
        public void ForceAuthorizedAndBackgroundRefresh(string refreshToken)
        { 
            if (!this._authorized)
            {
                this._authorized = true;
                this._refreshToken = refreshToken;
                if (this.Authorided != null)
                {
                    this.Authorided(this, new EventArgs());
                }
            }

            // The nested task started here is not awaited, so this method returns immediately and
            // no background failure reaches the caller.
            Task.Factory.StartNew(async () =>
            {
                await Task.Delay(TimeSpan.FromSeconds(10));

                // バックグラウンドで取得成功するまで処理を試みる（メインスレッドがエラーになっても）
                while (true)
                {
                    try
                    {
                        // A 401 makes AuthorizeByRefreshToken return false without throwing, which
                        // still ends the loop; only a thrown exception leads to the hourly retry.
                        var ret = this.AuthorizeByRefreshToken(refreshToken);

                        // 取得したら終える
                        break;
                    }
                    catch (Exception ex)
                    {
                        // 例外はキャッチして握りつぶす
                        EventLogger.LogError("iMESH", "バックグラウンドでのリフレッシュトークン認証処理で予期しないエラーが発生しました。", ex);
                    }

                    // 1時間に一度リトライする
                    await Task.Delay(TimeSpan.FromHours(1));
                }
            });
        }

        /// <summary>
        /// Returns the cached ID token while its expiry is still in the future; once the expiry is
        /// reached the token is cleared and a refresh with the stored refresh token is tried. A
        /// null refresh token makes TokenRefreshAsync throw to the caller. If the refresh returns
        /// false, null is returned and the account becomes unauthorized.
        /// </summary>
        public string GetToken()
        {
            var ret = false;
            lock (refreshtokenlock)
            {
                if (this._idToken != null)
                {
                    if (this._tokenExpire <= DateTime.Now)
                    {
                        this._idToken = null;
                    }
                    else
                    {
                        return this._idToken;
                    }
                }
                ret = this.TokenRefreshAsync(this._refreshToken).GetAwaiter().GetResult();
            }

            // Checked outside the lock; because the flag is cleared first, repeated failed calls
            // raise UnAuthorided only once until the account is authorized again.
            if (this._authorized && !ret)
            {
                this._authorized = false;
                this.UnAuthorided?.Invoke(this, new EventArgs());
            }

            return this._idToken;
        }

        public AuthCodeResponse GenerateAuthCode(double lat, double lon) {
            return this.GenerateAuthCodeAsync(lat, lon).GetAwaiter().GetResult();
        }
        
        /// <summary>
        /// 認証コードの払出しを非同期に要求する。
        /// </summary>
        /// <param name="lat"></param>
        /// <param name="lon"></param>
        /// <returns></returns>
        public async Task<AuthCodeResponse> GenerateAuthCodeAsync(double lat, double lon)
        {
            // The refresh token is needed both for GetToken and as part of the request body below.
            if (string.IsNullOrEmpty(this._refreshToken))
            {
                EventLogger.LogWarn("iMESH", "認証コード生成【NG】リフレッシュトークンが未設定");

                throw new InvalidOperationException();
            }

            try
            {
                using (var cli = new HttpClient())
                {
                    // GetToken may refresh here and may itself raise UnAuthorided before this
                    // method throws.
                    var idToken = this.GetToken();

                    if (string.IsNullOrEmpty(idToken))
                    {
                        EventLogger.LogWarn("iMESH", "認証コード生成【NG】IDトークンが未設定");

                        throw new InvalidOperationException();
                    }

                    // リクエストにトークンの情報を設定しておく
                    cli.DefaultRequestHeaders.Add("Authorization", idToken);

                    EventLogger.LogDebug("iMESH", $"認証コード生成 (lat={lat}, lon={lon})");

                    var body = new {
                        refreshToken = this._refreshToken,
                        lat = lat,
                        lon = lon
                    };
                    var bodyValue = Newtonsoft.Json.JsonConvert.SerializeObject(body);

                    StringContent content = new StringContent(bodyValue, Encoding.UTF8, "application/json");

                    Console.WriteLine("DACHECK|@A@|API|/v1.0/AuthCodes");
                    HttpResponseMessage ret = await cli.PostAsync(this._appConf.GetMcAccountApiBaseUri() + "/v1.0/AuthCodes", content).ConfigureAwait(false);

                    var contents = await ret.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (ret.StatusCode != HttpStatusCode.OK)
                    {
                        EventLogger.LogWarn("iMESH", "認証コード生成【NG】" + contents);

                        throw new Exception(contents);
                    }

                    // expiration arrives as a string and is converted with DateTime.Parse below,
                    // which throws if it is missing or unparseable; the catch logs and rethrows
                    // that exception.
                    var authResType = new { authCode = string.Empty, expiration = string.Empty, };
                    var authRes = Newtonsoft.Json.JsonConvert.DeserializeAnonymousType(contents, authResType);

                    EventLogger.LogDebug("iMESH", "認証コード生成【OK】");

                    return new AuthCodeResponse
                    {
                        AuthCode = authRes.authCode,
                        Expiration = DateTime.Parse(authRes.expiration),
                    };
                }
            }
            catch (Exception ex)
            {
                // Every failure inside the try block, including a missing ID token or a non-200
                // status, is logged here and passed on to the caller.
                EventLogger.LogError("iMESH", "GenerateAuthCodeAsync 認証コード生成【NG】", ex);
                // WebAPI側から400が投げられたら認証コード取得失敗。
                throw ex;
            }
        }


        /// <summary>
        /// Gets a new ID token for the given refresh token and copies it into Settings; the refresh
        /// token itself is never replaced here. A 401 returns false from inside the try block, so
        /// it never reaches the fallback. Any other failure restores the token saved in Settings if
        /// it is unexpired and returns true, and otherwise rethrows.
        /// </summary>
        private async Task<bool> TokenRefreshAsync(string refreshToken)
        {
            if (string.IsNullOrEmpty(refreshToken))
            {
                throw new Exception("refreshToken is null.");
            }

            using (var cli = new HttpClient())
            {
                try
                {
                    var bodyValue =  "{" + $"\"clientId\":\"{this._appConf.GetMcAccountApiClientId()}\",\"refreshToken\":\"{refreshToken}\"" + "}";
                    StringContent content = new StringContent(bodyValue, Encoding.UTF8, "application/json");
                    Console.WriteLine("DACHECK|@A@|API|/v1.0/Token/refresh");
                    HttpResponseMessage ret = await cli.PostAsync(this._appConf.GetMcAccountApiBaseUri() + "/v1.0/Token/refresh", content).ConfigureAwait(false);

                    var contents = await ret.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (ret.StatusCode != HttpStatusCode.OK)
                    {
                        if (ret.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            return false;
                        }
                        throw new Exception(contents);
                    }

                    // Only IdToken and ExpiresIn are read from the refresh response.
                    var tokenType = new { IdToken = string.Empty, ExpiresIn = 0 };
                    var token = Newtonsoft.Json.JsonConvert.DeserializeAnonymousType(contents, tokenType);
                    this._idToken = token.IdToken;
                    this._tokenExpiresIn = token.ExpiresIn;
                    this._tokenExpire = DateTime.Now.AddSeconds(token.ExpiresIn);

                    // Saved so the catch block, in this call or a later one, can recover a
                    // still-valid token when the API fails.
                    Settings.McAccountIdToken = this._idToken;
                    Settings.McAccountExpiresIn =this._tokenExpiresIn;
                    Settings.McAccountExpire = _tokenExpire;
                }
                catch
                {
                    // 復旧
                    if (!string.IsNullOrEmpty(Settings.McAccountIdToken) 
                        && Settings.McAccountExpire > DateTime.Now)
                    {
                        // Example: a refresh at 10:30 fails with a 500 while Settings holds a
                        // token expiring at 11:00, so that token is restored and true is returned;
                        // with an expiry of 10:15 the original exception is rethrown.
                        this._idToken = Settings.McAccountIdToken;
                        this._tokenExpiresIn = Settings.McAccountExpiresIn;
                        this._tokenExpire = Settings.McAccountExpire;

                        // ここでは認可危険エラーはスローしない
                        return true;
                    }
                    else
                    {
                        throw;
                    }
                }
            }

            return true;
        }
    }
}
