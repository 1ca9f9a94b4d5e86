using Plugin.XamarinUtil.Logging.Events;

namespace Plugin.Galrinor.Models
{
    /// <summary>
    /// 端末情報
    /// </summary>
    public class AppInfo
    {
        /// <summary>
        /// OS名(iOS/Android)
        /// </summary>
        public string SystemName { get; set; }

        /// <summary>
        /// OSバージョン
        /// </summary>
        public string SystemVersion { get; set; }

        /// <summary>
        /// アプリ名
        /// </summary>
        public string AppName { get; set; }

        /// <summary>
        /// アプリバージョン
        /// </summary>
        public string AppVersion { get; set; }

        /// <summary>
        /// 機種名
        /// 内容が取得できなかった場合は下記を設定
        ///   iOS:空文字
        ///   Android:Build.MODELと同じ内容を返す
        /// </summary>
        public string Model { get; set; }

        /// <summary>
        /// VoIPデバイストークン
        /// </summary>
        public string VoipDeviceToken { get; set; }

        /// <summary>
        /// ファームウェアバージョン
        /// </summary>
        public string FirmwareVersion { get; set; }

        /// <summary>
        /// FCMデバイストークン
        /// </summary>
        public string FcmDeviceToken { get; set; }

        /// <summary>
        /// APSデバイストークン
        /// </summary>
        public string ApsDeviceToken { get; set; }

        /// <summary>
        /// ICCID
        /// </summary>
        public string Iccid { get; set; }

        /// <summary>
        /// SIMプロファイル名
        /// </summary>
        public string SimProfileName { get; set; }

        /// <summary>
        /// ICCID/SIMプロファイル情報
        /// </summary>
        public SubscriptionSimInfo[] SubscriptionInfos { get; set; }

        /// <summary>
        /// リセット時間
        /// </summary>
        public string ResetTime { get; set; }

        /// <summary>
        /// 暗号化可能タイプ
        /// </summary>
        public byte[] SupportCryptTypes { get; set; }

        /// <summary>
        /// 更新時間
        /// </summary>
        public string UpdateTime { get; set; }
        
        /// <summary>バッテリー制限解除タスクハンドル</summary>
        public string BatteryProtection { get; set; } = "NotSet";
    }
}
