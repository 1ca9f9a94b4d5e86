namespace Galrinor
{
    /// <summary>
    /// These are app-wide constant values. The message identifiers are matched as exact strings
    /// between publisher and subscriber, so renaming one changes which handlers receive the
    /// message.
    /// </summary>
    public class AppConstants
    {

        #region タグ（ログ出力用）
        /// <summary>
        /// ログ出力用タグ
        /// </summary>
        public const string Tag = "iMESH";
        #endregion

        #region UI関連定数
        /// <summary>
        /// メンバーリストのユーザープロフィール画像サイズ
        /// </summary>
        public const double UserProfileImageSize = 32;
        #endregion

        /// <summary>
        /// マージン倍率からゲインへ変換する際の、最大ゲイン値（3000為替っているが、message.vptに管理されていないので定数値化）
        /// </summary>
        public const int SoundMaxGainmbForUI = 3000;

        #region メッセージ

        /// <summary>
        /// バックグラウンドサービス停止処理用メッセージ識別子
        /// </summary>
        public const string MESSAGING_BACKGROUND_SERVICE_STOP = "BackgroundServiceStop";


        /// <summary>
        /// アプリバージョン更新起動処理用メッセージ識別子
        /// </summary>
        public const string MESSAGING_APP_APDATE_START = "AppUpdateStart";

        /// <summary>
        /// チャットメッセージ処理用メッセージ識別子
        /// </summary>
        public const string MESSAGING_CHAT = "Chat";


        /// <summary>
        /// 着信通知用メッセージ識別子
        /// </summary>
        public const string MESSAGING_CALL_NOTIFY = "CallNotify";

        /// <summary>
        /// OnSleepイベント用メッセージ識別子
        /// </summary>
        public const string MESSAGING_ON_SLEEP = "OnSleep";

        /// <summary>
        /// OnResumeイベント用メッセージ識別子
        /// </summary>
        public const string MESSAGING_ON_RESUME = "OnResume";

        /// <summary>
        /// OnDestroyイベント用メッセージ識別子
        /// </summary>
        public const string MESSAGING_ON_DESTROY = "OnDestroy";

        /// <summary>
        /// ライセンス認証開始メッセージ用メッセージ識別子
        /// </summary>
        public const string MESSAGING_LICENSE_ACTIVATED = "LicenseActivated";

        /// <summary>
        /// ライセンス認証破棄メッセージ用メッセージ識別子
        /// </summary>
        public const string MESSAGING_LICENSE_DEACTIVATED = "LicenseDeactivated";

        /// <summary>
        /// mLocaライセンス有効性変更メッセージ用メッセージ識別子
        /// </summary>
        public const string MESSAGING_MLOCA_LICENSE_CHANGED = "MLocaLicenseChanged";

        /// <summary>
        /// MlocaService起動メッセージ用メッセージ識別子
        /// </summary>
        public const string MESSAGING_MLOCA_SERVICE_STARTED = "MLocaServiceStarted";

        /// <summary>
        /// 切断処理実行メッセージ用メッセージ識別子
        /// </summary>
        public const string MESSAGING_NOTIFICATION_STOP = "NotificationStop";

        /// <summary>
        /// VPT番号変更時メッセージ用メッセージ識別子
        /// </summary>
        public const string MESSAGING_GALRINOR_NO_CHANGED = "GalrinorNoChanged";

        /// <summary>
        /// メイングループ更新時用メッセージ識別子
        /// </summary>
        public const string MESSAGING_MAIN_GROUP_CHANGED = "MainGroupChanged";

        /// <summary>
        /// デバイスID変更時メッセージ用メッセージ識別子
        /// （ページ遷移側に直接変更を通知する必要がある場合に利用）
        /// </summary>
        public const string MESSAGING_DEVICE_ID_CHANGED = "DeviceIdChanged";


        /// <summary>
        /// 最新バッテリー状態更新メッセージ用メッセージ識別子
        /// </summary>
        public const string MESSAGING_BATTERY_INFO_UPDATED = "BatteryInfoUpdated";


        /// <summary>
        /// アプリランチャーの音声起動アプリ変更メッセージ用メッセージ識別子
        /// </summary>
        public const string MESSAGING_APP_LANCHER_VOICE_APP_CHANGED = "AppLancherVoiceAppChanged";
        #endregion

        //アクティベーション時のGPS初期値経度値 本管
        public const double ACTIVATION_DEFAULT_GPS_LONGITUDE = 131.6026553;
        //アクティベーション時のGPS初期値緯度値 本管
        public const double ACTIVATION_DEFAULT_GPS_LATITUDE = 33.229141;

        #region デバイス判定用文字列
        /// <summary>
        /// デバイス判定用文字列IMPR01W
        /// </summary>
        public const string DEVICE_JUDGE_WORD_IMPR01W = "IMP-R01W";

        /// <summary>
        /// デバイス判定用文字列IM550
        /// </summary>
        public const string DEVICE_JUDGE_WORD_IM550 = "IM-550";

        /// <summary>
        /// デバイス判定用文字列IM530
        /// </summary>
        public const string DEVICE_JUDGE_WORD_IM530 = "IM-530";

        /// <summary>
        /// デバイス判定用文字列POP
        /// </summary>
        public const string DEVICE_JUDGE_WORD_POP = "POP";

        /// <summary>
        /// デバイス判定用文字列IMPB01J
        /// </summary>
        public const string DEVICE_JUDGE_WORD_IMPB01J = "IMP-B01J";
        #endregion


        #region VPTエラー番号


        /// <summary>
        /// ライセンスが存在しないエラー用の文字列
        /// </summary>
        public const string GALRINOR_ERR_CODE_LICENSENOTFOUND = "licenseNotFound";

        /// <summary>
        /// 顧客が存在しない
        /// </summary>
        public const string GALRINOR_ERR_CODE_CUSTOMERNOTFOUND = "customerNotFound";

        #endregion

    }
}
