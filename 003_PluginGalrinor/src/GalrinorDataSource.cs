/*
 * Wraps a JSON-over-HTTP service for licenses, server info, groups, user agents, app settings, a
 * maps API key and multi-profile reset data. Each public sync method blocks on its async twin, and
 * each async method follows the same path: get the shared client from GetHttpClient, build the URI
 * from the configured base URI plus a fixed path, send, read the body, log the status, then turn
 * the status into a result. The client is created lazily under _httpClientLock, and its
 * Authorization header is re-synced to the current token on every call. A 400 whose body does not
 * parse as ErrorInfo goes to BadRequestReceived, which disposes and rebuilds that client. Failures
 * come back in three forms depending on the method: a response object with error code and message,
 * a result enum, or a thrown Exception carrying the raw body.
 */
using Android.OS;
using Newtonsoft.Json;
using Plugin.Galrinor.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Plugin.XamarinUtil.Logging;
namespace Plugin.Galrinor
{
    /// <summary>
    /// Every endpoint method shares one lazily built HttpClient and a single JsonSerializer
    /// instance, so an instance is meant to be reused rather than created per call.
    /// </summary>
    internal class GalrinorDataSource:IGalrinorDataSource
    {

        #region フィールド
        /// <summary>
        /// Read on every request through GetGalrinorApiBaseUri, so the base URI is resolved per
        /// call rather than captured at construction.
        /// </summary>
        private IConfiguration _conf;
        /// <summary>
        /// Null when the single-argument constructor is used; GetToken then yields an empty string,
        /// and that empty string is sent as the Authorization header.
        /// </summary>
        private IGalrinorTeamAuth _teamAuth;
        /// <summary>
        /// Created on first use by GetHttpClient and replaced by BadRequestReceived; both the
        /// creation and the replacement happen while holding _httpClientLock.
        /// </summary>
        private HttpClient _httpClient;
        /// <summary>
        /// Used for the stream-based reads in GetGroupsAsync, GetUserAgentsAllAsync and the
        /// JsonTextReader overload of GetErrorInfo; the string-based paths use JsonConvert instead.
        /// </summary>
        private JsonSerializer _serializer = new JsonSerializer();
        /// <summary>
        /// Guards creation, replacement and header mutation of _httpClient; BadRequestReceived
        /// takes it and then calls GetHttpClient, which takes it again on the same thread, which C#
        /// lock allows.
        /// </summary>
        private object _httpClientLock = new object();
        #endregion

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="conf">設定オブジェクト</param>
        public GalrinorDataSource(IConfiguration conf)
        {
            // No team auth is stored, so requests go out with an empty Authorization value.
            _conf = conf;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="conf">設定オブジェクト</param>
        public GalrinorDataSource(IConfiguration conf, IGalrinorTeamAuth teamAuth)
        {
            // Configuration supplies the base URI for every request.
            _conf = conf;
            // Kept so GetToken can ask for a fresh token each time a client is fetched.
            _teamAuth = teamAuth;
        }
        #endregion

        #region ライセンス関連
        /// <summary>
        /// ライセンス消費
        /// </summary>
        /// <param name="deviceId">端末ID</param>
        /// <param name="cd">局番希望</param>
        /// <param name="uaType">局のタイプ識別用 0:audio,1:videoなど</param>
        /// <param name="useGgw">ゲートウェイ経由指定</param>
        /// <param name="cryptOn">暗号化希望</param>
        /// <param name="chatUserRegion">ユーザー地域（japan or usa）</param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public LicenseResponse ConsumeLicense(string deviceId, ushort cd, int uaType, bool useGgw, bool cryptOn, string chatUserRegion)
        {
            // Blocks on the async version; GetAwaiter().GetResult() rethrows the original
            // exception instead of an AggregateException, so transport errors and timeouts reach
            // the caller directly.
            return this.ConsumeLicenseAsync(deviceId, cd, uaType, useGgw, cryptOn, chatUserRegion).GetAwaiter().GetResult();
        }

        /// <summary>
        /// ライセンス消費
        /// </summary>
        /// <param name="deviceId">端末ID</param>
        /// <param name="cd">局番希望</param>
        /// <param name="uaType">局のタイプ識別用 0:audio,1:videoなど</param>
        /// <param name="useGgw">ゲートウェイ経由指定</param>
        /// <param name="cryptOn">暗号化希望</param>
        /// <param name="chatUserRegion">ユーザー地域（japan or usa）</param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public async System.Threading.Tasks.Task<LicenseResponse> ConsumeLicenseAsync(string deviceId, ushort cd, int uaType, bool useGgw, bool cryptOn, string chatUserRegion)
        {
            // Copies the arguments into the request body; the property name DviceId is used
            // exactly as the model declares it.
            LicenseRequest req = new LicenseRequest();
            req.UserAgentCd = cd;
            req.DviceId = deviceId;
            req.UaType = uaType;
            req.UseGgw = useGgw;
            req.CryptOn = cryptOn;
            req.ChatUserRegion = chatUserRegion;
            // Fetching the client first also re-syncs the Authorization header with the current
            // token before the POST.
            HttpClient client = GetHttpClient();
            StringContent content = new StringContent(JsonConvert.SerializeObject(req), Encoding.UTF8, "application/json");
            // This is the only endpoint on the v1.1 path; release goes to the same resource name
            // under v1 with PUT.
            string uri = _conf.GetGalrinorApiBaseUri() + "/v1.1/Licenses";

            // Logs the URI for debugging, and the next line writes a fixed console marker naming
            // the endpoint.
            EventLogger.LogDebug("GalrinorXamarinSDK", uri);
            Console.WriteLine("DACHECK|@V@|API|/v1.1/Licenses");


            // Network failures and the client's 30-second timeout throw here rather than producing
            // a LicenseResponse with an error code.
            HttpResponseMessage ret = await client.PostAsync(uri, content).ConfigureAwait(false);
            // The body is read before the status is examined so every branch, success or error,
            // can use it.
            string contents = await ret.Content.ReadAsStringAsync().ConfigureAwait(false);
            // Written for every status, not only 400, so the console shows the outcome of each
            // call.
            Console.WriteLine($"BADREQUEST| {(int)ret.StatusCode} : {ret.StatusCode.ToString()}  [{uri}]");
            switch ((int)ret.StatusCode)
            {
                case 200:
                    // On 200 the body is the License itself.
                    License result = JsonConvert.DeserializeObject<License>(contents);
                    // An empty ErrorCode is how callers tell success from failure; Result is set
                    // only in this branch.
                    return new LicenseResponse() { ErrorCode = string.Empty, Result = result };
                case 422:
                    // A 422 is mapped to a fixed invalidParam response without looking at the
                    // body.
                    return new LicenseResponse() { ErrorCode = "invalidParam", ErrorMessage = "パラメータが不正です。", Result = null };
                default:
                    // Null when the body is not JSON that fits ErrorInfo, for example an empty or
                    // HTML body.
                    ErrorInfo errorinfo = this.GetErrorInfo(contents);
                    // Only a 400 with an unparseable body makes BadRequestReceived rebuild the
                    // client; a 400 carrying a proper error object leaves it untouched.
                    if (ret.StatusCode == HttpStatusCode.BadRequest)
                    {
                        BadRequestReceived(uri, errorinfo);
                    }
                    // Defaults used when the body could not be parsed as an error object.
                    string errorCode = "internalError";
                    string errorMessage = "予期しないエラーが発生しました。";

                    if (errorinfo != null)
                    {
                        // The server's code is passed through even when it is not one of the cases
                        // below; for example a code of quotaX yields ErrorCode quotaX with the
                        // generic unexpected-error message.
                        errorCode = errorinfo.Code;
                        // Translates the known server codes into user-facing Japanese messages;
                        // only the message changes, not the code.
                        switch (errorCode)
                        {
                            case "authorizeError":
                                errorMessage = "認証出来ませんでした。";
                                break;
                            case "customerNotFound":
                                errorMessage = "指定された顧客コードは存在しません。";
                                break;
                            case "licenseCountOver":
                                errorMessage = "ライセンスが不足しています。";
                                break;
                            case "invalidLicenseSerial":
                                errorMessage = "ライセンスシリアルが不正です。";
                                break;
                            case "userAgentCdAlreadyExists":
                                errorMessage = "希望した局番は、既に他の端末で利用されています。";
                                break;
                            case "invalidUserAgentCd":
                                errorMessage = "希望した局番が不正です。";
                                break;
                            default:
                                break;
                        }
                    }
                    // Every failure path returns a response with a null Result instead of
                    // throwing.
                    return new LicenseResponse() { ErrorCode = errorCode, ErrorMessage = errorMessage, Result = null };
            }
        }

        /// <summary>
        /// ライセンス解放
        /// </summary>
        /// <param name="customerCd">顧客コード</param>
        /// <param name="deviceId">端末ID</param>
        /// <param name="chatUserRegion">ユーザー地域（japan or usa）</param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public LicenseReleaseResponse ReleaseLicense(string customerCd, string deviceId, string chatUserRegion)
        {
            // Blocks on ReleaseLicenseAsync; the same unwrapped-exception behaviour as
            // ConsumeLicense applies.
            return this.ReleaseLicenseAsync(customerCd, deviceId, chatUserRegion).GetAwaiter().GetResult();
        }

        /// <summary>
        /// ライセンス解放
        /// </summary>
        /// <param name="customerCd">顧客コード</param>
        /// <param name="deviceId">端末ID</param>
        /// <param name="chatUserRegion">ユーザー地域（japan or usa）</param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public async System.Threading.Tasks.Task<LicenseReleaseResponse> ReleaseLicenseAsync(string customerCd, string deviceId, string chatUserRegion)
        {
            // Fetching the client here also refreshes the Authorization header before the PUT.
            HttpClient client = GetHttpClient();
            LicenseReleaseRequest req = new LicenseReleaseRequest();
            req.CustomerCd = customerCd;
            req.DviceId = deviceId;
            req.ChatUserRegion = chatUserRegion;
            StringContent content = new StringContent(JsonConvert.SerializeObject(req), Encoding.UTF8, "application/json");
            // Release is a PUT to the v1 Licenses path, while consumption uses POST on v1.1.
            string uri = _conf.GetGalrinorApiBaseUri() + "/v1/Licenses";
            EventLogger.LogDebug("GalrinorXamarinSDK", uri);
            Console.WriteLine("DACHECK|@V@|API|/v1/Licenses");


            // Transport failures throw instead of returning a LicenseReleaseResponse.
            HttpResponseMessage ret = await client.PutAsync(uri, content).ConfigureAwait(false);
            string contents = await ret.Content.ReadAsStringAsync().ConfigureAwait(false);
            Console.WriteLine($"BADREQUEST| {(int)ret.StatusCode} : {ret.StatusCode.ToString()}  [{uri}]");
            switch ((int)ret.StatusCode)
            {
                case 200:
                    {
                        // A successful release body is parsed with the same License model used for
                        // consumption.
                        License result = JsonConvert.DeserializeObject<License>(contents);
                        return new LicenseReleaseResponse() { ErrorCode = string.Empty, Result = result };
                    }


                case 422:
                    // As with consumption, a 422 becomes invalidParam without reading the body.
                    return new LicenseReleaseResponse() { ErrorCode = "invalidParam", ErrorMessage = "パラメータが不正です。", Result = null };

                default:
                    // Null when the body is not a parseable error object.
                    ErrorInfo errorinfo = this.GetErrorInfo(contents);
                    if (ret.StatusCode == HttpStatusCode.BadRequest)
                    {
                        // An unparseable 400 body triggers a client rebuild.
                        BadRequestReceived(uri, errorinfo);
                    }
                    string errorCode = "internalError";
                    string errorMessage = "予期しないエラーが発生しました。";

                    if (errorinfo != null)
                    {
                        // The server code is kept even when unknown; only customerNotFound and
                        // licenseNotFound get specific messages.
                        errorCode = errorinfo.Code;
                        switch (errorCode)
                        {
                            case "customerNotFound":
                                errorMessage = "指定された顧客コードは存在しません。";
                                break;
                            case "licenseNotFound":
                                errorMessage = "ライセンスがありません。";
                                break;
                            default:
                                break;
                        }
                    }
                    // Failures return a response with a null Result rather than throwing.
                    return new LicenseReleaseResponse() { ErrorCode = errorCode, ErrorMessage = errorMessage, Result = null };
            }


        }
        #endregion

        #region サーバー設定
        /// <summary>
        /// サーバー情報の取得
        /// </summary>
        /// <param name="customerCd">顧客ID</param>
        /// <returns>サーバー情報</returns>
        public ServerInfo GetServerInfo(string customerCd)
        {
            // Blocks on GetServerInfoAsync.
            return this.GetServerInfoAsync(customerCd).GetAwaiter().GetResult();
        }

        /// <summary>
        /// サーバー情報の取得
        /// </summary>
        /// <param name="customerCd">顧客ID</param>
        /// <returns>サーバー情報</returns>
        public async System.Threading.Tasks.Task<ServerInfo> GetServerInfoAsync(string customerCd)
        {
            HttpClient client = GetHttpClient();
            // customerCd is appended to the path as given, without URL escaping.
            string uri = _conf.GetGalrinorApiBaseUri() + "/v1/ServerInfos/" + customerCd;
            EventLogger.LogDebug("GalrinorXamarinSDK", uri);
            Console.WriteLine("DACHECK|@V@|API|/v1/ServerInfos/" + customerCd);

            HttpResponseMessage ret = await client.GetAsync(uri).ConfigureAwait(false);
            string content = await ret.Content.ReadAsStringAsync().ConfigureAwait(false);
            Console.WriteLine($"BADREQUEST| {(int)ret.StatusCode} : {ret.StatusCode.ToString()}  [{uri}]");
            // Any status other than 200 throws; a 404, for instance, surfaces as an Exception
            // whose message is the raw body.
            if (ret.StatusCode != HttpStatusCode.OK)
            {
                if (ret.StatusCode == HttpStatusCode.BadRequest)
                {
                    // Gives BadRequestReceived the chance to rebuild the client before the
                    // exception is thrown.
                    BadRequestReceived(uri, this.GetErrorInfo(content));
                }
                throw new Exception(content);
            }
            // On 200 the body maps directly onto ServerInfo.
            return JsonConvert.DeserializeObject<ServerInfo>(content);
        }

        /// <summary>
        /// グループ一括取得
        /// </summary>
        /// <param name="customerCd">顧客コード</param>
        /// <returns>グループの配列</returns>
        /// <remarks>デフォルトグループやUncategorizedも返って来るので、必要に応じて除外してください</remarks>
        public GroupList GetGroups(string customerCd)
        {
            // Blocks on GetGroupsAsync; the result includes the default and Uncategorized groups
            // as the remarks note.
            return this.GetGroupsAsync(customerCd).GetAwaiter().GetResult();
        }

        /// <summary>
        /// グループ一括取得
        /// </summary>
        /// <param name="customerCd">顧客コード</param>
        /// <returns>グループの配列</returns>
        /// <remarks>デフォルトグループやUncategorizedも返って来るので、必要に応じて除外してください</remarks>
        public async System.Threading.Tasks.Task<GroupList> GetGroupsAsync(string customerCd)
        {
            HttpClient client = GetHttpClient();
            // customerCd goes into the path unescaped.
            string uri = _conf.GetGalrinorApiBaseUri() + "/v1/Groups/" + customerCd;
            EventLogger.LogDebug("GalrinorXamarinSDK", uri);
            Console.WriteLine("DACHECK|@V@|API|/v1/Groups/" + customerCd);
            HttpResponseMessage ret = await client.GetAsync(uri).ConfigureAwait(false);
            Console.WriteLine($"BADREQUEST| {(int)ret.StatusCode} : {ret.StatusCode.ToString()}  [{uri}]");
            // Reads the body as a stream and deserializes directly from it instead of first
            // buffering it into a string.
            using (Stream src = await ret.Content.ReadAsStreamAsync())
            using (StreamReader reader = new StreamReader(src))
            {
                // The status check sits inside the using blocks so the error path can still read
                // the body.
                if (ret.StatusCode != HttpStatusCode.OK)
                {
                    if (ret.StatusCode == HttpStatusCode.BadRequest)
                    {
                        // For a 400 the error object is parsed from the same reader, so ErrorInfo
                        // parsing and the exception text share one stream.
                        using (Newtonsoft.Json.JsonTextReader json = new Newtonsoft.Json.JsonTextReader(reader))
                        {
                            BadRequestReceived(uri, this.GetErrorInfo(json));
                        }
                    }
                    // Every non-200 status ends in an Exception built from the response reader.
                    throw new Exception(reader.ReadToEnd());
                }

                using (Newtonsoft.Json.JsonTextReader json = new Newtonsoft.Json.JsonTextReader(reader))
                {
                    // On 200 the shared serializer reads the GroupList straight from the stream.
                    return _serializer.Deserialize<GroupList>(json);
                }
            }
        }
        #endregion

        #region 局取得
        /// <summary>
        /// 局の取得
        /// </summary>
        /// <param name="deviceID">anyfon5端末ID</param>
        /// <returns>局情報</returns>
        /// <remarks>anyfon5から移行した局の場合、情報を引き継ぐためにUserAgentに対して、端末IDを登録してあります。<br></br>その時のIDです。</remarks>
        public UserAgentInfo GetUserAgent(string deviceID)
        {
            // Blocks on GetUserAgentAsync; a null result means the server reported
            // userAgentNotFound.
            return this.GetUserAgentAsync(deviceID).GetAwaiter().GetResult();
        }

        /// <summary>
        /// 局の取得
        /// </summary>
        /// <param name="deviceID">anyfon5端末ID</param>
        /// <returns>局情報</returns>
        /// <remarks>anyfon5から移行した局の場合、情報を引き継ぐためにUserAgentに対して、端末IDを登録してあります。<br></br>その時のIDです。</remarks>
        public async System.Threading.Tasks.Task<UserAgentInfo> GetUserAgentAsync(string deviceID)
        {
            HttpClient client = GetHttpClient();
            // The lookup key travels in a POST body rather than the URL, so the device ID needs no
            // escaping.
            UserAgentGetDeviceRequest req = new UserAgentGetDeviceRequest();
            req.DeviceId = deviceID;
            string reqContent = JsonConvert.SerializeObject(req);
            StringContent content = new StringContent(reqContent, Encoding.UTF8, "application/json");


            string uri = _conf.GetGalrinorApiBaseUri() + "/v1/UserAgents/Device";
            EventLogger.LogDebug("GalrinorXamarinSDK", uri);
            Console.WriteLine("DACHECK|@V@|API|/v1/UserAgents/Device");

            // Transport failures throw here.
            HttpResponseMessage ret = await client.PostAsync(uri, content).ConfigureAwait(false);
            string contents = await ret.Content.ReadAsStringAsync().ConfigureAwait(false);


            Console.WriteLine($"BADREQUEST| {(int)ret.StatusCode} : {ret.StatusCode.ToString()}  [{uri}]");
            switch ((int)ret.StatusCode)
            {
                case 200:
                    // On 200 the body is the UserAgentInfo.
                    return JsonConvert.DeserializeObject<UserAgentInfo>(contents);

                case 422:
                    // A 422 throws with the raw body as message, unlike the license methods, which
                    // return an error object.
                    throw new Exception(contents);

                default:
                    // Parsed before the 400 check so the same result drives both the client
                    // rebuild and the not-found test.
                    ErrorInfo errorInfo = this.GetErrorInfo(contents);
                    if (ret.StatusCode == HttpStatusCode.BadRequest)
                    {
                        BadRequestReceived(uri, errorInfo);
                    }

                    // Only a parsed error whose code is userAgentNotFound yields null, whatever
                    // the status; any other failure throws, so callers must handle both null and
                    // exceptions.
                    if ((errorInfo != null) && errorInfo.Code == "userAgentNotFound")
                    {
                        return null;
                    }
                    else
                    {
                        throw new Exception(contents);
                    }
            }


        }


        /// <summary>
        /// Blocks on GetUserAgentsAllAsync and returns the Data collection of the list response.
        /// </summary>
        public IEnumerable<UserAgentBasicInfo> GetUserAgentsAll()
        {
            return this.GetUserAgentsAllAsync().GetAwaiter().GetResult();
        }
        /// <summary>
        /// Fetches every user agent visible to the current token; no customer code or filter is
        /// sent.
        /// </summary>
        public async System.Threading.Tasks.Task<IEnumerable<UserAgentBasicInfo>> GetUserAgentsAllAsync()
        {
            HttpClient client = GetHttpClient();
            string uri = _conf.GetGalrinorApiBaseUri() + "/v1/UserAgents";
            EventLogger.LogDebug("GalrinorXamarinSDK", uri);
            Console.WriteLine("DACHECK|@V@|API|/v1/UserAgents/");
            HttpResponseMessage ret = await client.GetAsync(uri).ConfigureAwait(false);
            Console.WriteLine($"BADREQUEST| {(int)ret.StatusCode} : {ret.StatusCode.ToString()}  [{uri}]");
            // The body is streamed, and the JSON reader is created before the status is known so
            // both branches can use it.
            using (Stream src = await ret.Content.ReadAsStreamAsync())
            using (StreamReader reader = new StreamReader(src))
            {
                using (Newtonsoft.Json.JsonTextReader json = new Newtonsoft.Json.JsonTextReader(reader))
                {
                    switch ((int)ret.StatusCode)
                    {
                        case 200:
                            // The response wraps the list; only its Data member is handed back.
                            UserAgentBasicInfoList result = _serializer.Deserialize<UserAgentBasicInfoList>(json);
                            return result.Data;

                        case 422:
                            // A 422 throws with whatever the reader returns as the message.
                            throw new Exception(reader.ReadToEnd());

                        default:
                            if (ret.StatusCode == HttpStatusCode.BadRequest)
                            {
                                // A 400 is first parsed from the stream so BadRequestReceived can
                                // decide whether to rebuild the client.
                                BadRequestReceived(uri, this.GetErrorInfo(json));
                            }
                            // All statuses other than 200 end in an exception.
                            throw new Exception(reader.ReadToEnd());
                    }
                }
            }
        }
        #endregion

        #region 局設定
        /// <summary>
        /// アプリ：グループ設定
        /// </summary>
        /// <remarks>
        /// アプリからの局情報のグループ情報を設定します
        /// </remarks>
        public UserAgentInfo SetGroup(GroupSettingRequest req)
        {
            // Blocks on SetGroupAsync.
            return this.SetGroupAsync(req).GetAwaiter().GetResult();
        }

        /// <summary>
        /// アプリ：グループ設定
        /// </summary>
        /// <remarks>
        /// アプリからの局情報のグループ情報を設定します
        /// </remarks>
        public async System.Threading.Tasks.Task<UserAgentInfo> SetGroupAsync(GroupSettingRequest req)
        {
            HttpClient client = GetHttpClient();
            // The caller's GroupSettingRequest is serialized as-is with Json.NET's default naming.
            StringContent content = new StringContent(JsonConvert.SerializeObject(req), Encoding.UTF8, "application/json");
            string uri = _conf.GetGalrinorApiBaseUri() + "/v1/UserAgents/Group";
            EventLogger.LogDebug("GalrinorXamarinSDK", uri);
            Console.WriteLine("DACHECK|@V@|API|/v1/UserAgents/Group");
            // Posted to the Group sub-resource; transport errors throw.
            HttpResponseMessage ret = await client.PostAsync(uri, content).ConfigureAwait(false);
            string contents = await ret.Content.ReadAsStringAsync().ConfigureAwait(false);
            Console.WriteLine($"BADREQUEST| {(int)ret.StatusCode} : {ret.StatusCode.ToString()}  [{uri}]");
            // Any non-200 status throws with the raw body as the message.
            if (ret.StatusCode != HttpStatusCode.OK)
            {
                ErrorInfo errinfo = JsonConvert.DeserializeObject<ErrorInfo>(contents);
                if (ret.StatusCode == HttpStatusCode.BadRequest)
                {
                    // The 400 body is parsed again through GetErrorInfo, which returns null rather
                    // than throwing when it does not parse.
                    BadRequestReceived(uri, this.GetErrorInfo(contents));
                }
                throw new Exception(contents);
            }
            // On 200 the updated UserAgentInfo is returned.
            return JsonConvert.DeserializeObject<UserAgentInfo>(contents);
        }

        /// <summary>
        /// アプリ：チャンネル設定
        /// </summary>
        /// <remarks>
        /// アプリからの局情報のチャンネル情報を設定します
        /// </remarks>
        public UserAgentInfo SetChannel(ChannelSettingRequest req)
        {
            // Blocks on SetChannelAsync.
            return this.SetChannelAsync(req).GetAwaiter().GetResult();
        }

        /// <summary>
        /// アプリ：チャンネル設定
        /// </summary>
        /// <remarks>
        /// アプリからの局情報のチャンネル情報を設定します
        /// </remarks>
        public async System.Threading.Tasks.Task<UserAgentInfo> SetChannelAsync(ChannelSettingRequest req)
        {
            HttpClient client = GetHttpClient();
            // The caller's ChannelSettingRequest is sent unchanged as JSON.
            StringContent content = new StringContent(JsonConvert.SerializeObject(req), Encoding.UTF8, "application/json");
            string uri = _conf.GetGalrinorApiBaseUri() + "/v1/UserAgents/Channel";
            EventLogger.LogDebug("GalrinorXamarinSDK", uri);
            Console.WriteLine("DACHECK|@V@|API|/v1/UserAgents/Channel");
            // Posted to the Channel sub-resource.
            HttpResponseMessage ret = await client.PostAsync(uri, content).ConfigureAwait(false);
            string contents = await ret.Content.ReadAsStringAsync().ConfigureAwait(false);
            Console.WriteLine($"BADREQUEST| {(int)ret.StatusCode} : {ret.StatusCode.ToString()}  [{uri}]");
            // Same failure rule as SetGroupAsync: every non-200 status throws with the body.
            if (ret.StatusCode != HttpStatusCode.OK)
            {
                if (ret.StatusCode == HttpStatusCode.BadRequest)
                {
                    BadRequestReceived(uri, this.GetErrorInfo(contents));
                }
                throw new Exception(contents);
            }
            // On 200 the server returns the updated UserAgentInfo.
            return JsonConvert.DeserializeObject<UserAgentInfo>(contents);
        }

        /// <summary>
        /// 局番号変更
        /// </summary>
        /// <remarks>
        /// 局の局番号を変更します
        /// </remarks>
        public ChangeUserAgentCdResults ChangeUserAgentCd(UserAgentCdSettingRequest req)
        {
            // Blocks on ChangeUserAgentCdAsync.
            return this.ChangeUserAgentCdAsync(req).GetAwaiter().GetResult();
        }

        /// <summary>
        /// 局番号変更
        /// </summary>
        /// <remarks>
        /// 局の局番号を変更します
        /// </remarks>
        public async System.Threading.Tasks.Task<ChangeUserAgentCdResults> ChangeUserAgentCdAsync(UserAgentCdSettingRequest req)
        {
            HttpClient client = GetHttpClient();
            StringContent content = new StringContent(JsonConvert.SerializeObject(req), Encoding.UTF8, "application/json");
            string uri = _conf.GetGalrinorApiBaseUri() + "/v1/UserAgents/UserAgentCd";
            EventLogger.LogDebug("GalrinorXamarinSDK", uri);
            Console.WriteLine("DACHECK|@V@|API|/v1/UserAgents/UserAgentCd");
            // Sent with PUT; transport failures throw, while HTTP errors are turned into enum
            // values below.
            HttpResponseMessage ret = await client.PutAsync(uri, content).ConfigureAwait(false);
            string contents = await ret.Content.ReadAsStringAsync().ConfigureAwait(false);
            Console.WriteLine($"BADREQUEST| {(int)ret.StatusCode} : {ret.StatusCode.ToString()}  [{uri}]");
            // Only 200 counts as success; the body is not read in that case.
            if (ret.StatusCode == HttpStatusCode.OK)
            {
                return ChangeUserAgentCdResults.Success;
            }
            // Null when the body is not a parseable error object.
            ErrorInfo error = this.GetErrorInfo(contents);
            if (ret.StatusCode == HttpStatusCode.BadRequest)
            {
                BadRequestReceived(uri, error);
            }
            // Both the status and the code must match; a 404 carrying some other code, or
            // userAgentNotFound sent with a 400, falls through to ServerError.
            if ((error != null) && ret.StatusCode == HttpStatusCode.NotFound && error.Code == "userAgentNotFound")
            {
                return ChangeUserAgentCdResults.UserAgentNotFound;
            }
            else if ((error != null) && ret.StatusCode == HttpStatusCode.BadRequest && error.Code == "userAgentCdAlreadyExists")
            {
                return ChangeUserAgentCdResults.UserAgentCdAlreadyExists;
            }
            // Everything else, including 422 and 5xx, collapses into ServerError.
            return ChangeUserAgentCdResults.ServerError;          
        }

        /// <summary>
        /// 局情報編集
        /// </summary>
        /// <remarks>
        /// 局の局情報を編集します
        /// </remarks>
        public EditUserAgentResults EditUserAgent(UserAgentEditRequest req)
        {
            // Blocks on EditUserAgentAsync.
            return this.EditUserAgentAsync(req).GetAwaiter().GetResult();
        }

        /// <summary>
        /// 局情報編集
        /// </summary>
        /// <remarks>
        /// 局の局情報を編集します
        /// </remarks>
        public async System.Threading.Tasks.Task<EditUserAgentResults> EditUserAgentAsync(UserAgentEditRequest req)
        {
            HttpClient client = GetHttpClient();
            StringContent content = new StringContent(JsonConvert.SerializeObject(req), Encoding.UTF8, "application/json");
            string uri = _conf.GetGalrinorApiBaseUri() + "/v1/UserAgents/Edit";
            EventLogger.LogDebug("GalrinorXamarinSDK", uri);
            Console.WriteLine("DACHECK|@V@|API|/v1/UserAgents/Edit");
            // Sent with PUT to the Edit sub-resource.
            HttpResponseMessage ret = await client.PutAsync(uri, content).ConfigureAwait(false); 
            string contents = await ret.Content.ReadAsStringAsync().ConfigureAwait(false);
            Console.WriteLine($"BADREQUEST| {(int)ret.StatusCode} : {ret.StatusCode.ToString()}  [{uri}]");
            // Only a 200 status maps to Success.
            if (ret.StatusCode == HttpStatusCode.OK)
            {
                return EditUserAgentResults.Success;
            }
            // Parsed once and reused for the client-rebuild check and for the code matching.
            ErrorInfo error = this.GetErrorInfo(contents);
            if (ret.StatusCode == HttpStatusCode.BadRequest)
            {
                BadRequestReceived(uri, error);
            }
            // Not found is recognised only for a 404 that carries the userAgentNotFound code.
            if ((error != null) && ret.StatusCode == HttpStatusCode.NotFound && error.Code == "userAgentNotFound")
            {
                return EditUserAgentResults.UserAgentNotFound;
            }
            else if ((error != null) && ret.StatusCode == HttpStatusCode.BadRequest && error.Code == "invalidDisplayName")
            {
                return EditUserAgentResults.InvalidDisplayName;
            }
            // Any other combination of status and code is reported as ServerError.
            return EditUserAgentResults.ServerError;
        }

        /// <summary>
        /// アプリ情報手動更新
        /// </summary>
        /// <remarks>
        /// アプリの手動情報を更新します。<br></br>SdkConfigの<br></br>- AutoPublishAppInfo：アプリ起動毎に自動更新<br></br>- AutoPublishAppInfoCycle：アプリバックグラウンド移行後に30秒後に一定周期で自動更新 間隔を秒で指定
        /// </remarks>
        public UpdateAppInfoResults UpdateAppInfo(long userAgentId, AppInfo appInfo)
        {
            // Blocks on UpdateAppInfoAsync.
            return this.UpdateAppInfoAsync(userAgentId, appInfo).GetAwaiter().GetResult();
        }

        /// <summary>
        /// アプリ情報手動更新
        /// </summary>
        /// <remarks>
        /// アプリの手動情報を更新します。<br></br>SdkConfigの<br></br>- AutoPublishAppInfo：アプリ起動毎に自動更新<br></br>- AutoPublishAppInfoCycle：アプリバックグラウンド移行後に30秒後に一定周期で自動更新 間隔を秒で指定
        /// </remarks>
        public async System.Threading.Tasks.Task<UpdateAppInfoResults> UpdateAppInfoAsync(long userAgentId, AppInfo appInfo)
        {
            HttpClient client = GetHttpClient();
            // Stays null when the app info has no SIM list, and is then serialized as a JSON null
            // rather than an empty array.
            List<object> subscriptionInfos = null;
            if (appInfo.SubscriptionInfos != null)
            {
                subscriptionInfos = new List<object>();
                foreach (var simInfo in appInfo.SubscriptionInfos)
                {
                    // An anonymous object fixes the camelCase field names of each SIM entry; null
                    // or empty strings become empty strings so every field is present with a
                    // string value.
                    var simSubscription = new
                    {
                        slotIndex = simInfo.SlotIndex,
                        iccid = !string.IsNullOrEmpty(simInfo.Iccid) ? simInfo.Iccid : string.Empty,
                        country = !string.IsNullOrEmpty(simInfo.Country) ? simInfo.Country : string.Empty,
                        operatorName = !string.IsNullOrEmpty(simInfo.OperatorName) ? simInfo.OperatorName : string.Empty,
                        phoneNumber = !string.IsNullOrEmpty(simInfo.PhoneNumber) ? simInfo.PhoneNumber : string.Empty
                    };
                    subscriptionInfos.Add(simSubscription);
                }
            }
            
            // An anonymous object maps AppInfo onto the server's field names; AppName is sent as
            // brandName, and the other properties go out under camelCase names.
            StringContent content = new StringContent(JsonConvert.SerializeObject(new 
            { 
                brandName = appInfo.AppName,
                appVersion = appInfo.AppVersion,
                systemName = appInfo.SystemName,
                systemVersion = appInfo.SystemVersion,
                voipDeviceToken = appInfo.VoipDeviceToken,
                firmwareVersion = appInfo.FirmwareVersion,
                fcmDeviceToken = appInfo.FcmDeviceToken,
                apsDeviceToken = appInfo.ApsDeviceToken,
                model = appInfo.Model,
                iccid = appInfo.Iccid,
                batteryProtection = appInfo.BatteryProtection,
                simProfileName = appInfo.SimProfileName,
                subscriptionInfos = subscriptionInfos,
                resetTime = appInfo.ResetTime,
                supportCryptTypes = appInfo.SupportCryptTypes,
                updateTime = appInfo.UpdateTime
            }), Encoding.UTF8, "application/json");
            // userAgentId is part of the path, so this call needs the numeric station ID, not the
            // device ID.
            string uri = _conf.GetGalrinorApiBaseUri() + "/v1/AppInfos/" + userAgentId.ToString();
            EventLogger.LogDebug("GalrinorXamarinSDK", uri);
            Console.WriteLine("DACHECK|@V@|API|/v1/AppInfos /" + userAgentId.ToString());
            // Transport errors throw; HTTP errors are turned into enum values.
            HttpResponseMessage ret = await client.PutAsync(uri, content).ConfigureAwait(false);
            string contents = await ret.Content.ReadAsStringAsync().ConfigureAwait(false);
            Console.WriteLine($"BADREQUEST| {(int)ret.StatusCode} : {ret.StatusCode.ToString()}  [{uri}]");
            // The response body is ignored on success.
            if (ret.StatusCode == HttpStatusCode.OK)
            {
                return UpdateAppInfoResults.Success;
            }
            if (ret.StatusCode == HttpStatusCode.BadRequest)
            {
                // An unparseable 400 body triggers a client rebuild before ServerError is
                // returned.
                BadRequestReceived(uri, this.GetErrorInfo(contents));
            }
            // Every non-200 status, including 404 and 422, yields ServerError; there is no finer
            // result for this call.
            return UpdateAppInfoResults.ServerError;
        }

        /// <summary>
        /// 機能設定更新（暗号化設定など）
        /// </summary>
        public UpdateFunctionalSettingsResults UpdateFunctionalSettings(long userAgentId, FunctionalSettings functionalSettings)
        {
            // Blocks on UpdateFunctionalSettingsAsync.
            return this.UpdateFunctionalSettingsAsync(userAgentId, functionalSettings).GetAwaiter().GetResult();
        }

        /// <summary>
        /// 機能設定更新（暗号化設定など）
        /// </summary>
        public async System.Threading.Tasks.Task<UpdateFunctionalSettingsResults> UpdateFunctionalSettingsAsync(long userAgentId, FunctionalSettings functionalSettings)
        {
            HttpClient client = GetHttpClient();
            // Only the cryptOn flag is sent; other members of FunctionalSettings are not
            // transmitted.
            StringContent content = new StringContent(JsonConvert.SerializeObject(new
            {
                cryptOn = functionalSettings.CryptOn
            }), Encoding.UTF8, "application/json");
            string uri = _conf.GetGalrinorApiBaseUri() + "/v1/FunctionalSettings/" + userAgentId.ToString();
            EventLogger.LogDebug("GalrinorXamarinSDK", uri);
            Console.WriteLine("DACHECK|@V@|API|/v1/FunctionalSettings/" + userAgentId.ToString());
            // Sent with PUT to the same path that GetFunctionalSettingsAsync reads with GET.
            HttpResponseMessage ret = await client.PutAsync(uri, content).ConfigureAwait(false);
            string contents = await ret.Content.ReadAsStringAsync().ConfigureAwait(false);
            Console.WriteLine($"BADREQUEST| {(int)ret.StatusCode} : {ret.StatusCode.ToString()}  [{uri}]");
            // Success is decided by status alone.
            if (ret.StatusCode == HttpStatusCode.OK)
            {
                return UpdateFunctionalSettingsResults.Success;
            }
            if (ret.StatusCode == HttpStatusCode.BadRequest)
            {
                BadRequestReceived(uri, this.GetErrorInfo(contents));
            }
            // Any other status becomes ServerError after the 400 check.
            return UpdateFunctionalSettingsResults.ServerError;
        }

        /// <summary>
        /// 機能設定の取得（暗号化設定など）
        /// </summary>
        public FunctionalSettings GetFunctionalSettings(long userAgentId)
        {
            // Blocks on GetFunctionalSettingsAsync.
            return this.GetFunctionalSettingsAsync(userAgentId).GetAwaiter().GetResult();
        }

        /// <summary>
        /// 機能設定の取得（暗号化設定など）
        /// </summary>
        public async System.Threading.Tasks.Task<FunctionalSettings> GetFunctionalSettingsAsync(long userAgentId)
        {
            HttpClient client = GetHttpClient();
            string uri = _conf.GetGalrinorApiBaseUri() + "/v1/FunctionalSettings/" + userAgentId.ToString();
            EventLogger.LogDebug("GalrinorXamarinSDK", uri);
            Console.WriteLine("DACHECK|@V@|API|/v1/FunctionalSettings/" + userAgentId.ToString());
            HttpResponseMessage ret = await client.GetAsync(uri).ConfigureAwait(false);
            string contents = await ret.Content.ReadAsStringAsync().ConfigureAwait(false);
            Console.WriteLine($"BADREQUEST| {(int)ret.StatusCode} : {ret.StatusCode.ToString()}  [{uri}]");
            // Both 200 and 204 are treated as success.
            switch ((int)ret.StatusCode)
            {
                case 200:
                case 204:
                    // A template both for the anonymous-type deserialization and as the fallback
                    // value when nothing is parsed.
                    var ret200 = new { cryptOn = false };
                    // An empty 204 body deserializes to null, so the ?? fallback supplies cryptOn
                    // false; a 200 body of {"cryptOn":true} gives true, and a body without that
                    // field gives false.
                    return new FunctionalSettings((JsonConvert.DeserializeAnonymousType(contents, ret200) ?? ret200).cryptOn);

                case 422:
                    // A 422 throws with the raw body.
                    throw new Exception(contents);

                default:
                    if (ret.StatusCode == HttpStatusCode.BadRequest)
                    {
                        BadRequestReceived(uri, this.GetErrorInfo(contents));
                    }
                    // All remaining statuses throw after the 400 check.
                    throw new Exception(contents);
            }
        }

        #endregion
        #region KVS

        /// <summary>
        /// AppSetting取得 局に適用されたAppSettingを取得する
        /// </summary>
        /// <param name="deviceid">端末ID</param>
        /// <returns>AppSettingAssigned</returns>
        public AppSettingAssigned GetAppSettingAssigned(string deviceid)
        {
            // Blocks on GetAppSettingAssignedAsync.
            return this.GetAppSettingAssignedAsync(deviceid).GetAwaiter().GetResult();
        }
        /// <summary>
        /// Fetches the settings assigned to a device; the device ID is appended to the path
        /// unescaped.
        /// </summary>
        public async System.Threading.Tasks.Task<AppSettingAssigned> GetAppSettingAssignedAsync(string deviceid)
        {
            HttpClient client = GetHttpClient();
            string uri = _conf.GetGalrinorApiBaseUri() + "/v1/AppSetting/Assign/" + deviceid;
            EventLogger.LogDebug("GalrinorXamarinSDK", uri);
            Console.WriteLine("DACHECK|@V@|API|/v1/AppSetting/Assign/" + deviceid);
            HttpResponseMessage ret = await client.GetAsync(uri).ConfigureAwait(false);
            string contents = await ret.Content.ReadAsStringAsync().ConfigureAwait(false);
            Console.WriteLine($"BADREQUEST| {(int)ret.StatusCode} : {ret.StatusCode.ToString()}  [{uri}]");
            // Any non-200 status throws with the body as the message.
            if (ret.StatusCode != HttpStatusCode.OK)
            {
                if (ret.StatusCode == HttpStatusCode.BadRequest)
                {
                    BadRequestReceived(uri, this.GetErrorInfo(contents));
                }
                throw new Exception(contents);
            }
            // On 200 the body maps onto AppSettingAssigned.
            return JsonConvert.DeserializeObject<AppSettingAssigned>(contents);
        }
        /// <summary>
        /// AppSetting取得 指定したsettingidの設定を取得する
        /// </summary>
        /// <param name="settingid">setting id</param>
        /// <returns>AppSetting</returns>
        public AppSetting GetAppSetting(long settingid)
        {
            // Blocks on GetAppSettingAsync.
            return this.GetAppSettingAsync(settingid).GetAwaiter().GetResult();
        }
        /// <summary>
        /// Fetches one setting by its numeric ID.
        /// </summary>
        public async System.Threading.Tasks.Task<AppSetting> GetAppSettingAsync(long settingid)
        {
            HttpClient client = GetHttpClient();
            string uri = _conf.GetGalrinorApiBaseUri() + "/v1/AppSetting/" + settingid.ToString();
            EventLogger.LogDebug("GalrinorXamarinSDK", uri);
            Console.WriteLine("DACHECK|@V@|API|/v1/AppSetting/" + settingid.ToString());
            HttpResponseMessage ret = await client.GetAsync(uri).ConfigureAwait(false);
            string contents = await ret.Content.ReadAsStringAsync().ConfigureAwait(false);
            Console.WriteLine($"BADREQUEST| {(int)ret.StatusCode} : {ret.StatusCode.ToString()}  [{uri}]");
            // Same throw-on-non-200 rule as the other GET endpoints.
            if (ret.StatusCode != HttpStatusCode.OK)
            {
                if (ret.StatusCode == HttpStatusCode.BadRequest)
                {
                    BadRequestReceived(uri, this.GetErrorInfo(contents));
                }
                throw new Exception(contents);
            }
            // On 200 the body maps onto AppSetting.
            return JsonConvert.DeserializeObject<AppSetting>(contents);
        }

        /// <summary>
        ///  アプリ： 設定の再取得
        /// </summary>
        /// <remarks>
        /// userAgentIdに対して、再度設定が配られます。
        /// </remarks>
        public ApplyAppSettingResults ApplyAppSetting(AppSettingApplyRequest req)
        {
            // Blocks on ApplyAppSettingAsync.
            return this.ApplyAppSettingAsync(req).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Asks the server to deliver the settings to the station again and returns an enum rather
        /// than throwing on HTTP errors.
        /// </summary>
        public async System.Threading.Tasks.Task<ApplyAppSettingResults> ApplyAppSettingAsync(AppSettingApplyRequest req)
        {
            HttpClient client = GetHttpClient();
            StringContent content = new StringContent(JsonConvert.SerializeObject(req), Encoding.UTF8, "application/json");
            string uri = _conf.GetGalrinorApiBaseUri() + "/v1/AppSetting/Apply";
            EventLogger.LogDebug("GalrinorXamarinSDK", uri);
            Console.WriteLine("DACHECK|@V@|API|/v1/AppSetting/Apply");
            // Sent with PUT to the Apply sub-resource.
            HttpResponseMessage ret = await client.PutAsync(uri, content).ConfigureAwait(false);
            string contents = await ret.Content.ReadAsStringAsync().ConfigureAwait(false);
            Console.WriteLine($"BADREQUEST| {(int)ret.StatusCode} : {ret.StatusCode.ToString()}  [{uri}]");
            // Only 200 is Success.
            if (ret.StatusCode == HttpStatusCode.OK)
            {
                return ApplyAppSettingResults.Success;
            }
            ErrorInfo error = this.GetErrorInfo(contents);
            if (ret.StatusCode == HttpStatusCode.BadRequest)
            {
                BadRequestReceived(uri, error);
            }
            // As with the other enum-returning calls, not found needs both a 404 and the
            // userAgentNotFound code.
            if ((error != null) && ret.StatusCode == HttpStatusCode.NotFound && error.Code == "userAgentNotFound")
            {
                return ApplyAppSettingResults.UserAgentNotFound;
            }
            // All other failures are reported as ServerError.
            return ApplyAppSettingResults.ServerError;
        }

        #endregion

        #region Auth

        /// <summary>
        /// Api-Auth用キーの取得
        /// マップの表示にはAPIキー取得処理が増えてしまうため
        /// VpVC起動時に取得しておくと後で少し表示が早くなる（かも）しれない予想。
        /// SDKの初期化時に取得して、コンテナに入れておく想定
        /// </summary>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public MapsApikeyResponse GetMapsApikey()
        {
            // SystemInfo supplies the app name and platform name that the async version sends as
            // packageName and platform.
            var systemInfo = new SystemInfo();
            return this.GetMapsApikeyAsync(systemInfo.AppName, systemInfo.PlatformName).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Api-Auth用キーの取得
        /// マップの表示にはAPIキー取得処理が増えてしまうため
        /// VpVC起動時に取得しておくと後で少し表示が早くなる（かも）しれない予想。
        /// SDKの初期化時に取得して、コンテナに入れておく想定
        /// </summary>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public async System.Threading.Tasks.Task<MapsApikeyResponse> GetMapsApikeyAsync(string packageName, string platform)
        {
            // The key is requested per package and platform pair.
            var req = new MapsApikeyRequest() { PackageName = packageName, Platform = platform };

            HttpClient client = GetHttpClient();
            StringContent content = new StringContent(JsonConvert.SerializeObject(req), Encoding.UTF8, "application/json");
            string uri = _conf.GetGalrinorApiBaseUri() + "/v1/MapsApi";
            EventLogger.LogDebug("GalrinorXamarinSDK", uri);
            Console.WriteLine("DACHECK|@V@|API|/v1/MapsApi");



            // Transport failures throw instead of producing an error response.
            HttpResponseMessage ret = await client.PostAsync(uri, content).ConfigureAwait(false);
            string contents = await ret.Content.ReadAsStringAsync().ConfigureAwait(false);
            Console.WriteLine($"BADREQUEST| {(int)ret.StatusCode} : {ret.StatusCode.ToString()}  [{uri}]");
            switch ((int)ret.StatusCode)
            {
                case 200:
                    {
                        // Only the apikey field is read from the success body, through an
                        // anonymous-type template.
                        var result = new { apikey = "" };
                        var results = JsonConvert.DeserializeAnonymousType(contents, result);
                        // On success ErrorCode is empty and Apikey holds the server's key.
                        return new MapsApikeyResponse() { ErrorCode = string.Empty, Apikey = results.apikey };
                    }

                case 422:
                    // A 422 returns invalidParam with an empty key and does not read the body.
                    return new MapsApikeyResponse() { ErrorCode = "invalidParam", ErrorMessage = "パラメータが不正です。", Apikey = "" };

                default:
                    // Null when the body is not a parseable error object.
                    ErrorInfo errorinfo = this.GetErrorInfo(contents);
                    if (ret.StatusCode == HttpStatusCode.BadRequest)
                    {
                        // An unparseable 400 body leads to a client rebuild.
                        BadRequestReceived(uri, errorinfo);
                    }
                    string errorCode = "internalError";
                    string errorMessage = "予期しないエラーが発生しました。";

                    if (errorinfo != null)
                    {
                        // As in ConsumeLicenseAsync, unknown server codes are passed through with
                        // the generic message.
                        errorCode = errorinfo.Code;
                        switch (errorCode)
                        {
                            case "authorizeError":
                                errorMessage = "認証出来ませんでした。";
                                break;
                            case "mapsApikeyNotFound":
                                errorMessage = "該当のAPIキーは存在しません。";
                                break;

                            default:
                                break;
                        }
                    }
                    // Every failure returns an empty Apikey rather than null.
                    return new MapsApikeyResponse()
                    {
                        ErrorCode = errorCode,
                        ErrorMessage = errorMessage,
                        Apikey = ""
                    };
            }

        }

        #endregion

        # region マルチプロファイル

        /// <summary>
        /// リセットするユーザーの端末情報を取得する
        /// </summary>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public ResetRequest GetMultiProfileResetInfo(string customerCd)
        {
            // Blocks on GetMultiProfileResetInfoAsync.
            return GetMultiProfileResetInfoAsync(customerCd).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Fetches the reset target for a customer; unlike the other GETs, the customer code is
        /// sent as a query-string parameter, unescaped.
        /// </summary>
        public async System.Threading.Tasks.Task<ResetRequest> GetMultiProfileResetInfoAsync(string customerCd)
        {
            HttpClient client = GetHttpClient();
            string uri = _conf.GetGalrinorApiBaseUri() + "/v1/MultiProfile/ResetReuest/Get?customerCd=" + customerCd;

            EventLogger.LogDebug("GalrinorXamarinSDK", uri);
            Console.WriteLine("DACHECK|@V@|API|/v1/MultiProfile/ResetReuest/Get?customerCd=" + customerCd);


            HttpResponseMessage ret = await client.GetAsync(uri).ConfigureAwait(false);
            string contents = await ret.Content.ReadAsStringAsync().ConfigureAwait(false);
            Console.WriteLine($"BADREQUEST| {(int)ret.StatusCode} : {ret.StatusCode.ToString()}  [{uri}]");
            // Any non-200 status throws with the body as the message.
            if (ret.StatusCode != HttpStatusCode.OK)
            {
                if (ret.StatusCode == HttpStatusCode.BadRequest)
                {
                    BadRequestReceived(uri, this.GetErrorInfo(contents));
                }
                throw new Exception(contents);
            }
            // On 200 the body maps onto ResetRequest.
            return JsonConvert.DeserializeObject<ResetRequest>(contents);
        }

        #endregion

        #region HttpClient

        /// <summary>
        /// Asked on every GetHttpClient call, so a token that changes inside the team auth object
        /// is picked up on the next request.
        /// </summary>
        private string GetToken()
        {
            if (_teamAuth == null)
            {
                // Without team auth the header value is the empty string.
                return string.Empty;
            }
            return _teamAuth.GetToken();
        }

        /// <summary>
        /// HttpClientの取得
        /// </summary>
        /// <returns>HttpClient</returns>
        private HttpClient GetHttpClient()
        {
            // Serializes lazy creation and header updates; the requests themselves run outside the
            // lock on the returned client.
            lock (_httpClientLock)
            {
                if (_httpClient == null)
                {
                    // The handler unpacks gzip and deflate responses automatically.
                    HttpClientHandler handler = new HttpClientHandler();
                    handler.AutomaticDecompression = System.Net.DecompressionMethods.GZip | System.Net.DecompressionMethods.Deflate;
                    _httpClient = new HttpClient(handler);
                    // Sets a 30-second timeout for every request made with this client, after
                    // which the request fails with an exception.
                    _httpClient.Timeout = TimeSpan.FromSeconds(30);
                    // The header is set at creation, and the block below then re-checks it, so
                    // GetToken runs twice on the first call.
                    _httpClient.DefaultRequestHeaders.Add("Authorization", this.GetToken());
                }

                // The current token is compared against the header already on the shared client.
                var authorHeader = GetToken();
                // Adds the header if it is missing.
                if (!_httpClient.DefaultRequestHeaders.Contains("Authorization"))
                {
                    _httpClient.DefaultRequestHeaders.Add("Authorization", authorHeader);
                }
                else if (_httpClient.DefaultRequestHeaders.GetValues("Authorization").FirstOrDefault() != authorHeader)
                {
                    _httpClient.DefaultRequestHeaders.Remove("Authorization");
                    _httpClient.DefaultRequestHeaders.Add("Authorization", authorHeader);
                }

                // Returns the shared instance; callers never dispose it.
                return _httpClient;
            }
        }
        #endregion

        /// <summary>
        /// エラー情報を取得する
        /// </summary>
        private ErrorInfo GetErrorInfo(Newtonsoft.Json.JsonTextReader json)
        {
            // Deserializes from the current position of the JSON reader.
            try
            {
                ErrorInfo errinfo = _serializer.Deserialize<ErrorInfo>(json);
                return errinfo;
            }
            catch
            {
                // Any parse failure becomes null, which callers read as the body not being an
                // error object.
                return null;
            }
        }
        /// <summary>
        /// エラー情報を取得する
        /// </summary>
        private ErrorInfo GetErrorInfo(string contents)
        {
            try
            {
                // JsonConvert returns null for an empty string, so an empty body also gives null
                // here.
                ErrorInfo errinfo = JsonConvert.DeserializeObject<ErrorInfo>(contents);
                return errinfo;
            }
            catch
            {
                // Swallows parse errors so the error paths never throw from this step.
                return null;
            }
        }
        /// <summary>
        /// Handles 400 responses whose body could not be parsed as ErrorInfo, such as HTML or empty
        /// bodies, by logging and replacing the shared client.
        /// </summary>
        private void BadRequestReceived(string url, ErrorInfo error)
        {
            // A parsed error object means the service itself answered, so the client is kept.
            if (error != null)
            {
                return;
            }
            // Writes the URL to the console and to the warning log before resetting.
            Console.WriteLine("BADREQUEST|BadRequestReceived from alb url=" + url);
            EventLogger.LogWarn("GalrinorXamarinSDK", "ALBのBadRequestを検出しました。url:" + url);
            // The lock keeps other callers from receiving the client while it is being disposed
            // and replaced.
            lock (_httpClientLock)
            {
                try
                {
                    if (_httpClient != null)
                    {
                        // The old instance is disposed and cleared so that GetHttpClient builds a
                        // fresh one with a new handler and the current token.
                        _httpClient.Dispose();
                        _httpClient = null;
                    }
                    // GetHttpClient re-enters the same lock on this thread and rebuilds the client
                    // right away instead of waiting for the next request.
                    GetHttpClient();
                }
                catch
                {
                }
            }
        }
    }
}
