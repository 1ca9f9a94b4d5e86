/*
 * Supplies the app's server endpoints, client IDs, GPS and keep-alive timings and device-related
 * values through one lazily created instance. Several URL getters append a fixed path to
 * Settings.ServerBaseUri when it is set. Otherwise, and in the remaining region getters, a static
 * table keyed by Settings.UsageRegion is read, then its JP entry, with null or a fixed number
 * last. The GPS getters first use values held in Settings, where int.MinValue marks a value as
 * unset, and only then fall back to those tables. The tables are static, so every instance shares
 * them, including the writes made by SetGalrinorApiBaseUri.
 */
using Amazon;
using Plugin.XamarinUtil;
using Plugin.XamarinUtil.Logging;
using System;
using System.Collections.Generic;
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;
using Galrinor.Shared.Devices;
using static Galrinor.Shared.Devices.Models;
using Microsoft.Maui.Controls;
using Galrinor.Shared.MultiProfileSim;

namespace Galrinor
{
    /// <summary>
    /// Implements the app's configuration interface and the two plugin configuration interfaces in
    /// one class. The constructor is protected, so outside code reaches the object through
    /// GetIntance. A subclass can still be built and can override the virtual auto-update and link
    /// getters.
    /// </summary>
    public class AppConfiguration : IAppConfiguration, Plugin.Galrinor.IConfiguration, Plugin.MLoca.IConfiguration
    {

        /// <summary>
        /// コンストラクタ
        /// </summary>
        protected AppConfiguration()
        {
        }

        /// <summary>
        /// インスタンスを取得します。
        /// </summary>
        /// <returns></returns>
        public static IAppConfiguration GetIntance()
        {
            // The object is created on the first call only, and every later call returns the same
            // one held in the static _instance field.
            if (_instance == null)
            {
                _instance = new AppConfiguration();
            }
            return _instance;
        }


        /// <summary>
        /// <para>オンプレモード</para>
        /// 
        /// <para>false：SaaS</para>
        /// <para>true：オンプレ</para>
        /// </summary>
        /// <returns></returns>
        public static bool IsOnpremise
        {
            get
            {
                // This is a fixed false, so SetGalrinorApiBaseUri always throws as built.
                return false;
            }
        }

        #region IAppConfiguration の実装

        /// <summary>
        /// 実機端末における自動更新サーバのURLを取得します。
        /// <para>（切り替え対応）</para>
        /// </summary>
        /// <returns></returns>
        public virtual string GetAutoUpdateUrl()
        {
            // Routes through the virtual GetAutoUpdateUrlBase, so a subclass that overrides the
            // base lookup changes this result as well.
            return GetAutoUpdateUrlBase();
        }

        /// <summary>
        /// モード切替端末における自動更新サーバのURLを取得します。
        /// </summary>
        /// <returns></returns>
        public virtual string GetAutoUpdateUrlforDirectModeChange()
        {
            // The suffix is appended to whatever the base lookup returns. If that is null, C#
            // string concatenation treats it as empty and the result is just "_DIRECT".
            return GetAutoUpdateUrlBase() + "_DIRECT";
        }

        /// <summary>
        /// 実機端末における自動更新サーバのURLを取得します。
        /// <para>（切り替え対応前）</para>
        /// </summary>
        /// <returns></returns>
        public virtual string GetAutoUpdateUrlBase()
        {
            // The device model decides, in every branch below, whether the IM560 package path is
            // used.
            IDeviceInfo info = DependencyService.Get<IDeviceInfo>();
            // A set ServerBaseUri overrides the region tables. Nothing is inserted between base
            // and path, so the result is well formed only when the base ends with a slash, which
            // GetPageUri also relies on when it trims the leading slash.
            if (Settings.ServerBaseUri != null) return Settings.ServerBaseUri + (info.Model == Models.IM560 ? "package/IM560" : "package");
            // The table holds only a JP entry, so for a region such as US this test fails and the
            // JP fallback below is used.
            if (AutoUpdateUrl.ContainsKey(Settings.UsageRegion))
            {
                if (info.Model == Models.IM560)
                {
                    // IM560 devices get their own subfolder under the region's URL.
                    return AutoUpdateUrl[Settings.UsageRegion] + "/IM560";
                }
                return AutoUpdateUrl[Settings.UsageRegion];
            }

            // Reached only when the usage region has no entry of its own; the log shows the JP
            // base URL that the fallback uses.
            EventLogger.LogTrace(AppConstants.Tag, "Galrinor.AppConfiguration GetAutoUpdateUrl url=" + AutoUpdateUrl[UsageRegions.JP]);

            if (info.Model == Models.IM560)
            {
                // Example: region US on an IM560 gives the JP URL plus "/IM560". With
                // ServerBaseUri set, the same device would instead get the base plus
                // "package/IM560".
                return AutoUpdateUrl.ContainsKey(UsageRegions.JP) ? AutoUpdateUrl[UsageRegions.JP] + "/IM560" : null;
            }
            return AutoUpdateUrl.ContainsKey(UsageRegions.JP) ? AutoUpdateUrl[UsageRegions.JP] : null;
        }

        /// <summary>
        /// <para>（暫定対応）</para>
        /// <para>直接リンクを禁止する設定</para>
        /// <para>端末サービスの設定にのみ依存していたが、親会社の指示で暫定対応にて
        /// EveyLinkだけ禁止できるようようにしたが、引数が限定されているのでそのまま設定
        /// できないため、固定でURLを渡す対応を行うための暫定対応。</para>
        /// </summary>
        /// <returns></returns>
        public virtual bool GetEnableUrlLink()
        {
            // Always true here, so any different link behaviour comes only from a subclass that
            // overrides this virtual method.
            return true;
        }

        /// <summary>
        /// <para>（切り替え対応）</para>
        /// <para>MCアカウントAPIのURI部分を返却（末尾スラッシュなし）</para>
        /// </summary>
        /// <returns></returns>
        public string GetMcAccountApiBaseUri()
        {
            // The server override takes precedence over the region table. The table holds only JP,
            // so any other region returns the JP URI.
            if (Settings.ServerBaseUri != null) return Settings.ServerBaseUri + "account/api";
            if (McAccountApiBaseUri.ContainsKey(Settings.UsageRegion))
            {
                return McAccountApiBaseUri[Settings.UsageRegion];
            }
            else
            {
                return McAccountApiBaseUri.ContainsKey(UsageRegions.JP) ? McAccountApiBaseUri[UsageRegions.JP] : null;
            }
        }

        /// <summary>
        /// <para>（切り替え対応）</para>
        /// <para>MCアカウントAPIのクライアントIDを返却</para>
        /// </summary>
        /// <returns></returns>
        public string GetMcAccountApiClientId()
        {
            // There is no ServerBaseUri branch: the client ID comes from the region table alone.
            // Only JP has an entry, so every region gets the JP ID.
            if (McAccountApiClientId.ContainsKey(Settings.UsageRegion))
            {
                return McAccountApiClientId[Settings.UsageRegion];
            }
            else
            {
                return McAccountApiClientId.ContainsKey(UsageRegions.JP) ? McAccountApiClientId[UsageRegions.JP] : null;
            }
        }

        /// <summary>
        /// <para>（切り替え対応）</para>
        /// <para>VPTAPIのURI部分を返却</para>
        /// <para>URIスキーム、先頭スラッシュなし（末尾スラッシュなし）</para>
        /// </summary>
        /// <returns></returns>
        public string GetGalrinorApiBaseUri()
        {
            // Unlike the account API, this table has JP and US entries, so a US region reads its
            // own URI when no ServerBaseUri is set. A set ServerBaseUri also shadows any value
            // written by SetGalrinorApiBaseUri.
            if (Settings.ServerBaseUri != null) return Settings.ServerBaseUri + "galrinor/api";
            if (GalrinorApiBaseUri.ContainsKey(Settings.UsageRegion))
            {
                return GalrinorApiBaseUri[Settings.UsageRegion];
            }
            else
            {
                return GalrinorApiBaseUri.ContainsKey(UsageRegions.JP) ? GalrinorApiBaseUri[UsageRegions.JP] : null;
            }
        }

        /// <summary>
        /// <para>（オンプレ対応）</para>
        /// <para>オンプレ版でのVPTAPIのURI部分をセット</para>
        /// <para>URIスキーム、先頭スラッシュなし（末尾スラッシュなし）</para>
        /// </summary>
        /// <returns></returns>
        public void SetGalrinorApiBaseUri(string uri)
        {
            if (!IsOnpremise)
            {
                throw new NotSupportedException("オンプレ版以外では利用できません。");
            }
            // Both the current region's entry and the JP entry are overwritten, so
            // GetGalrinorApiBaseUri returns the new URI whether its lookup hits the region or the
            // JP fallback. A region absent from the table is not added.
            if (GalrinorApiBaseUri.ContainsKey(Settings.UsageRegion))
            {
                GalrinorApiBaseUri[Settings.UsageRegion] = uri;
            }
            if (GalrinorApiBaseUri.ContainsKey(UsageRegions.JP))
            {
                GalrinorApiBaseUri[UsageRegions.JP] = uri;
            }

            // The value is also written to Settings.OnpremiseGalrinorApiUri, outside the static
            // table.
            Settings.OnpremiseGalrinorApiUri = uri;
        }

        /// <summary>
        /// <para>（切り替え対応）</para>
        /// <para>チャットAPIのURI部分を返却</para>
        /// <para>URIスキーム、先頭スラッシュなし（末尾スラッシュなし）</para>
        /// </summary>
        /// <returns></returns>
        public string GetChatApiBaseUri()
        {
            // Same order as the other API getters. Only JP is in this table, so every other region
            // falls back to it.
            if (Settings.ServerBaseUri != null) return Settings.ServerBaseUri + "chat/api";
            if (ChatApiBaseUri.ContainsKey(Settings.UsageRegion))
            {
                return ChatApiBaseUri[Settings.UsageRegion];
            }
            else
            {
                return ChatApiBaseUri.ContainsKey(UsageRegions.JP) ? ChatApiBaseUri[UsageRegions.JP] : null;
            }
        }

        /// <summary>
        /// <para>（切り替え対応）</para>
        /// <para>iMLocaAPIのURI部分を返却（末尾スラッシュなし）</para>
        /// <para>URIスキーム、先頭スラッシュなし（末尾スラッシュなし）</para>
        /// </summary>
        /// <returns></returns>
        public string GetMlocaApiBaseUri()
        {
            // JP and US both have entries here, so US resolves to its own M-Loca URI when no
            // server override is set.
            if (Settings.ServerBaseUri != null) return Settings.ServerBaseUri + "mloca/api";
            if (MlocaApiBaseUri.ContainsKey(Settings.UsageRegion))
            {
                return MlocaApiBaseUri[Settings.UsageRegion];
            }
            else
            {
                return MlocaApiBaseUri.ContainsKey(UsageRegions.JP) ? MlocaApiBaseUri[UsageRegions.JP] : null;
            }
        }

        /// <summary>
        /// A web page the resources name (AppResources.*_Uri): on the server of
        /// Settings.ServerBaseUri when it is set, as the web APIs are.
        /// </summary>
        public static string GetPageUri(string uri)
        {
            // Example: with base B and a page whose path and query are "/help/faq?x=1", the
            // trimmed "help/faq?x=1" is appended to give B followed by "help/faq?x=1", and the
            // given host is dropped. The Uri constructor needs an absolute URI string, but it runs
            // only when ServerBaseUri is set.
            if (Settings.ServerBaseUri != null) return Settings.ServerBaseUri + new Uri(uri).PathAndQuery.TrimStart('/');
            // Without a server override, the resource URI is returned unchanged.
            return uri;
        }

        /// <summary>
        /// 映像用APIのホスト名を取得します。
        /// </summary>
        public string GetRealTimeApiBaseUri()
        {
            /* 映像サーバはIMv2から反映するので、一旦仕様変更　*/
            return string.Empty;
        }

        /// <summary>
        /// GGW初期ホストURLを取得
        /// 
        /// 
        /// オンプレ化対応
        /// </summary>
        /// <returns></returns>
        public string GetGgwInitialHost()
        {
            // Read only from the region table, never from ServerBaseUri. JP and US both have
            // entries, so the JP fallback applies only to other regions.
            if (GgwInitialHost.ContainsKey(Settings.UsageRegion))
            {
                return GgwInitialHost[Settings.UsageRegion];
            }
            else
            {
                return GgwInitialHost.ContainsKey(UsageRegions.JP) ? GgwInitialHost[UsageRegions.JP] : null;
            }
        }

        /// <summary>
        /// AppStoreURLを取得
        /// </summary>
        /// <returns></returns>
        public string GetAppStoreUri()
        {
            // Only JP has an App Store entry, so every region returns that one.
            if (AppStoreUri.ContainsKey(Settings.UsageRegion))
            {
                return AppStoreUri[Settings.UsageRegion];
            }
            else
            {
                return AppStoreUri.ContainsKey(UsageRegions.JP) ? AppStoreUri[UsageRegions.JP] : null;
            }
        }


        /**
         * for Settings.
         */
        /// COPYRIGHT
        public static string Copyright
        {
            get
            {
                // The two lines are joined with Environment.NewLine, so the separator follows the
                // running platform.
                return "Copyright © 2019 Sample Corporation" + Environment.NewLine + "All Rights Reserved.";
            }
        }

        /// <summary>
        /// セッションサーバのキープアライブ時間を取得します。（安心空間モードに自動的に移行する時間）単位：分
        /// </summary>
        /// <returns></returns>
        public int GetSessionServerKeepaliveInterval()
        {

            // Example: region US gives 30 minutes and JP gives 10. The literal 10 is used only if
            // the table had no JP entry.
            if (SessionServerKeepaliveInterval.ContainsKey(Settings.UsageRegion))
            {
                return SessionServerKeepaliveInterval[Settings.UsageRegion];
            }
            else
            {
                return SessionServerKeepaliveInterval.ContainsKey(UsageRegions.JP) ? SessionServerKeepaliveInterval[UsageRegions.JP] : 10;
            }
        }

        /// <summary>
        /// Mlocaサーバーへ送信するGPS取得間隔を取得します。単位：秒
        /// </summary>
        /// <returns></returns>
        public int GetMlocaGpsSpan()
        {
            // Priority is interval mode first, then a span stored in Settings, then the region
            // table. Example: with IntervalModeTimer 0, Settings.MlocaGpsSpan still int.MinValue
            // and region US, the result is 30 seconds; IntervalModeTimer 15 yields 15 whatever the
            // region.
            if (GetGpsIntervalModeEnabled())
            {
                return GetGpsIntervalTime();
            }
            else if (Settings.MlocaGpsSpan.Equals(int.MinValue))
            {
                // Reached only while the stored span is the int.MinValue unset marker, so a span
                // saved in Settings always beats the table.
                if (MlocaGpsSpan.ContainsKey(Settings.UsageRegion))
                {
                    return MlocaGpsSpan[Settings.UsageRegion];
                }
                else
                {
                    return MlocaGpsSpan.ContainsKey(UsageRegions.JP) ? MlocaGpsSpan[UsageRegions.JP] : 10;
                }
            }
            else
            {
                return Settings.MlocaGpsSpan;
            }
        }

        /// <summary>
        /// GPS取得時の最小の取得間隔時間プロパティから通知される
        /// 法人、ロール、VPT毎のGPS取得時最小時間を取得
        /// </summary>
        /// <returns></returns>
        public int GetGpsMinTime()
        {
            // The stored value wins unless it is the int.MinValue unset marker. JP and US both map
            // to 1, as does the last fallback, so the table yields 1 for any region.
            if (Settings.MlocaGpsMinTime.Equals(int.MinValue))
            {
                if (MlocaGpsMinTime.ContainsKey(Settings.UsageRegion))
                {
                    return MlocaGpsMinTime[Settings.UsageRegion];
                }
                else
                {
                    return MlocaGpsMinTime.ContainsKey(UsageRegions.JP) ? MlocaGpsMinTime[UsageRegions.JP] : 1;
                }
            }
            else
            {
                return Settings.MlocaGpsMinTime;
            }
        }

        /// <summary>
        ///  GPS取得時の取得間隔移動距離プロパティから通知される、
        ///  法人、ロール、VPT毎のGPS取得時移動距離を取得
        /// </summary>
        /// <returns></returns>
        public int GetGpsMinDistance()
        {
            // Same pattern as GetGpsMinTime: a stored distance other than int.MinValue is returned
            // as is, and otherwise every region resolves to 1.
            if (Settings.MlocaGpsMinDistance.Equals(int.MinValue))
            {
                if (MlocaGpsMinDistance.ContainsKey(Settings.UsageRegion))
                {
                    return MlocaGpsMinDistance[Settings.UsageRegion];
                }
                else
                {
                    return MlocaGpsMinDistance.ContainsKey(UsageRegions.JP) ? MlocaGpsMinDistance[UsageRegions.JP] : 1;
                }
            }
            else
            {
                return Settings.MlocaGpsMinDistance;
            }
        }

        /// <summary>
        /// GPS取得間隔時間指定モード
        /// </summary>
        /// <returns></returns>
        public bool GetGpsIntervalModeEnabled()
        {
            // Interval mode is on only for a positive timer. A zero or negative value turns it
            // off, and GetMlocaGpsSpan then ignores the timer.
            return Settings.IntervalModeTimer > 0;
        }

        /// <summary>
        /// GPS取得間隔時間
        /// </summary>
        /// <returns></returns>
        public int GetGpsIntervalTime()
        {
            // Returns the raw timer even when interval mode is off. GetMlocaGpsSpan reads it only
            // after GetGpsIntervalModeEnabled has confirmed that it is positive.
            return Settings.IntervalModeTimer;
        }

        /// <summary>
        /// GPS最大取得時間
        /// </summary>
        /// <returns></returns>
        public int GetGpsIntervalTimeOut()
        {
            // Fixed at 30, with no region or Settings lookup, unlike the other GPS values.
            return 30;
        }

        /// <summary>
        /// バッテリー節電機能が有効かどうかを判定を返します。
        /// </summary>
        /// <returns></returns>
        public bool? GetBattryProtectionEnabled()
        {
            // Any exception from resolving the device service or reading its property is caught.
            // The method then reports null, just as for an unknown mode.
            try
            {
                BatteryProtectionMode mode = DependencyService.Get<IDeviceInfo>().BatteryProtection;
                switch (mode)
                {
                    case BatteryProtectionMode.unknown:
                        return null;
                    case BatteryProtectionMode.enable:
                        return true;
                    case BatteryProtectionMode.disable:
                        return false;
                }
            }
            catch
            {
            }
            // Reached after a caught exception, or when the mode is none of the three listed
            // values.
            return null;
        }

        /// <summary>
        /// 最新のバッテリーレベルを返します。
        /// </summary>
        /// <returns></returns>
        public int? GetLatestBatteryLevel()
        {
            // Passes Global.LatestBatteryLevel through unchanged; its nullable type lets callers
            // see that no level is known yet.
            return Global.LatestBatteryLevel;
        }

        /// <summary>
        /// マルチプロファイルSim状態情報を取得する
        /// </summary>
        public Plugin.Galrinor.IConfiguration.MultiProfileSimInfo GetMultiProfileSimInfo()
        {
            Plugin.Galrinor.IConfiguration.MultiProfileSimInfo info = new Plugin.Galrinor.IConfiguration.MultiProfileSimInfo();
            ISimManager simManager = DependencyService.Get<ISimManager>();
            // A SIM without multiple profiles reports "-" for both the profile name and the reset
            // time.
            if (!simManager.IsMultiProfileSim)
            {
                info.SimProfileName = "-";
                info.ResetTime = "-";
            }
            else
            {
                string profileName = simManager.IsMainProfile ? "main" : "sub";
                // Example: on the main profile named P, the shown name is "main(P)"; on the other
                // profile it would be "sub(P)".
                info.SimProfileName = string.Format("{0}({1})", profileName, simManager.GetCurrentProfileName());
                DateTime? resetTime = simManager.GetResetTime();
                // The slashes and colons in this custom format are the current culture's date and
                // time separators, so the text can vary by locale. A null reset time gives "-".
                info.ResetTime = resetTime != null ? resetTime.Value.ToString("yyyy/MM/dd HH:mm:ss") : "-";

            }

            return info;

        }


        #endregion

        /// <summary>
        /// Starts as null, so the first GetIntance call builds the instance. Being protected, it
        /// can also be assigned by a derived class.
        /// </summary>
        protected static IAppConfiguration _instance = null;

        /// <summary>
        /// 自動更新機能を有効にします。
        /// </summary>
        public static bool AutoUpdateEnable = true;

        /// <summary>
        /// 自動更新機能 接続URL
        /// </summary>
        private static Dictionary<UsageRegions, string> AutoUpdateUrl
            = new Dictionary<UsageRegions, string>{
            { UsageRegions.JP, "https://imesh-package.vendor-jp.example" }
            };


        /// <summary>
        /// MCアカウントAPI URl
        /// </summary>
        private static Dictionary<UsageRegions, string> McAccountApiBaseUri
            = new Dictionary<UsageRegions, string>{
            { UsageRegions.JP, "https://account-api.vendor-jp.example/api" }
            };

        /// <summary>
        /// MCアカウントAPI クライアントID
        /// </summary>
        private static Dictionary<UsageRegions, string> McAccountApiClientId
            = new Dictionary<UsageRegions, string>{
            { UsageRegions.JP, "YOUR_ACCOUNT_API_CLIENT_ID" }
            };


        /// <summary>
        /// VPTAPI URl
        /// </summary>
        private static Dictionary<UsageRegions, string> GalrinorApiBaseUri
            = new Dictionary<UsageRegions, string>{

            { UsageRegions.JP, "https://galrinor-api.vendor-jp.example/api" },
            { UsageRegions.US, "https://galrinor-api.vendor-us.example/api" }
            };

        /// <summary>
        /// Chat API URl
        /// </summary>
        private static Dictionary<UsageRegions, string> ChatApiBaseUri
            = new Dictionary<UsageRegions, string>{
            { UsageRegions.JP, "https://chat-api.vendor-jp.example/api" }
            };

        /// <summary>
        /// M-Loca API URl
        /// </summary>
        private static Dictionary<UsageRegions, string> MlocaApiBaseUri
            = new Dictionary<UsageRegions, string>{

            { UsageRegions.JP, "https://mloca-api.vendor-jp.example/api" },
            { UsageRegions.US, "https://mloca-api.vendor-us.example/api" }
            };

        /// <summary>
        /// 映像系 API URl
        /// </summary>
        private static Dictionary<UsageRegions, string> RealTimeApiBaseUri
            = new Dictionary<UsageRegions, string>{

            { UsageRegions.JP, "https://realtime-api.vendor-jp.example/api" },
            { UsageRegions.US, "https://realtime-api.vendor-jp.example/api" }
            };

        /// <summary>
        /// GGW初期ホストURL接続URL
        /// </summary>
        private static Dictionary<UsageRegions, string> GgwInitialHost = new Dictionary<UsageRegions, string>{
            { UsageRegions.JP, string.Empty },
            { UsageRegions.US, "galrinor-ggw.vendor-us.example:55001" }
            };

        /// <summary>
        ///  AppStore接続URL
        /// </summary>
        private static Dictionary<UsageRegions, string> AppStoreUri = new Dictionary<UsageRegions, string>{
            { UsageRegions.JP, "itms-apps://itunes.apple.com/jp/app/apple-store/idYOUR_APP_STORE_ID?mt=8" },
            };


        /// <summary>
        /// Set Device Owner アプリのパッケージ名
        /// IM910 でのみ利用する
        /// </summary>
        public static string PackageNameSetDeviceOwner = "jp.renvero.setdeviceowner";

        /// <summary>
        /// Set Device Owner アプリのアクティビティ名
        /// IM910 でのみ利用する
        /// </summary>
        public static string ActivityNameSetDeviceOwner = "jp.renvero.setdeviceowner.MainActivity";

        /// <summary>
        /// Set Device Owner アプリへの Intent のパラメータ
        /// IM910 でのみ利用する
        /// </summary>
        public static string RequestParameterSetDeviceOwner = "REQUEST_PACKAGE_INFO";

        /// <summary>
        /// Set Device Owner アプリへの Intent のパラメータ
        /// IM910 でのみ利用する
        /// </summary>
        public static string ResponseParameterSetDeviceOwner = "RESPONSE_SET_RESULT";


        /// <summary>
        /// ファームウェア更新アプリのパッケージ名
        /// IM910 でのみ利用する
        /// </summary>
        public static string PackageNameFirmwareUpdater = "com.redstone.ota.ui";

        /// <summary>
        /// ファームウェア更新アプリのアクティビティ名
        /// IM910 でのみ利用する
        /// </summary>
        public static string ActivityNameFirmwareUpdater = "com.redstone.ota.ui.activity.RsMainActivity";

        /// <summary>
        /// AppMonitor アプリのパッケージ名
        /// IM910 でのみ利用する
        /// </summary>
        public static string PackageNameAppMonitor = "jp.renvero.appmonitor";

        /// <summary>
        /// AppMonitor アプリのアクティビティ名
        /// IM910 でのみ利用する
        /// </summary>
        public static string ActivityNameAppMonitor = "jp.renvero.appmonitor.MainActivity";

        /// <summary>
        /// AppMonitor アプリへの Intent のパラメータ
        /// IM910 でのみ利用する
        /// </summary>
        public static string RequestParameterAppMonitor = "REQ_SETTINGS";

        /// <summary>
        /// ステータスバーを変更するためのブロードキャストメッセージ
        /// IM910 でのみ利用する
        /// </summary>
        public static string BroadcastSetStatusBarManagerDisable2 = "jp.renvero.appmonitor.STATUS_BAR_DISABLE2";

        /// <summary>
        /// ステータスバーを変更するためのブロードキャストメッセージのパラメータ
        /// IM910 でのみ利用する
        /// </summary>
        public static string RequestParameterStatusBarManagerDisable2 = "REQUEST_STATUSBAR_MANAGER_DISABLE2";

        /// <summary>
        /// セッションサーバのキープアライブ送信間隔（単位：分）クライアント側が10分でサーバ40分のため、10分では新しいSessionは作られない
        /// </summary>
        private static Dictionary<UsageRegions, int> SessionServerKeepaliveInterval = new Dictionary<UsageRegions, int>{
            { UsageRegions.JP, 10 },
            { UsageRegions.US, 30 }
            };

        /// <summary>
        /// MlocaサーバへのGPSデータ送信間隔（単位：秒）
        /// </summary>
        private static Dictionary<UsageRegions, int> MlocaGpsSpan = new Dictionary<UsageRegions, int>{
            { UsageRegions.JP, 10 },
            { UsageRegions.US, 30 }
            };

        /// <summary>
        /// GPS取得遅延時間の最小時間
        /// </summary>
        private static Dictionary<UsageRegions, int> MlocaGpsMinTime = new Dictionary<UsageRegions, int>{
            { UsageRegions.JP, 1 },
            { UsageRegions.US, 1 }
            };

        /// <summary>
        /// GPS取得遅延移動距離の最小
        /// </summary>
        private static Dictionary<UsageRegions, int> MlocaGpsMinDistance = new Dictionary<UsageRegions, int>{
            { UsageRegions.JP, 1 },
            { UsageRegions.US, 1 }
            };

        /// <summary>
        /// AWS IDプールID
        /// </summary>
        public static string AwsCognitoIdentityPoolId = "YOUR_COGNITO_IDENTITY_POOL_ID";

        /// <summary>
        /// userpoolID
        /// </summary>
        public static string AwsCognitoUserPoolId = "YOUR_COGNITO_USER_POOL_ID";

        /// <summary>
        /// AWSリージョン
        /// </summary>
        public static RegionEndpoint AwsCognitoRegion = RegionEndpoint.APNortheast1;

        /// <summary>
        /// AWSリージョン
        /// </summary>
        public static RegionEndpoint AwsFirehoseRegion = RegionEndpoint.APNortheast1;

        /// <summary>
        /// Firehose Log送信先ストリーム
        /// </summary>
        public static string AwsFirehoseDeviceLogStream = "logging-s3-imesh";

        /// <summary>
        /// MDM配信情報
        /// </summary>
        public static string MdmConfigurationUrl = "https://imesh-package.vendor-jp.example/mdm/mdm.json";

    }
}
