/*
 * Receives firmware-update broadcasts from an external update service and passes check results and
 * download completion on to the FirmwareUpdater singleton. The receiver is exported so that
 * another app can deliver these actions. The static fields hold the action names and the stage,
 * error and status codes. Only the check-end action, the download-end action, the current-status
 * action and RS_UI_STAGE_DOWNLOAD_END are used here. The other actions in the filter are received
 * and ignored.
 */
using Android.App;
using Android.Content;
using Plugin.XamarinUtil.Logging;

namespace Galrinor.Droid
{
    /// <summary>
    /// OTA更新ブロードキャスト
    /// </summary>
    [BroadcastReceiver(Enabled = true, Exported = true)]
    [IntentFilter(
        new[] { "com.redstone.ota.sendcheckend",
            "com.redstone.ota.senddownloadend",
            "com.redstone.ota.sendinstallstatus",
            "com.redstone.ota.senddownloadprogress",
            "com.redstone.cus.sendclear",
            "com.redstone.ota.sendotastatus"
        }
    )]
    public class OtaBroadcastReceiver : BroadcastReceiver
    {
        /// <summary>OTAチェック結果</summary>
        public static string OTA_CHECKEND = "com.redstone.ota.sendcheckend";
        /// <summary>OTAダウンロード終了</summary>
        public static string OTA_DOWNLOADEND = "com.redstone.ota.senddownloadend";
        /// <summary>OTAステータス</summary>
        public static string OTA_INSTALLSTATUS = "com.redstone.ota.sendinstallstatus";
        /// <summary>OTA進捗</summary>
        public static string OTA_DOWNLOAD_PROGRESS = "com.redstone.ota.senddownloadprogress";
        /// <summary>OTAクリア</summary>
        public static string CUS_CLEAR = "com.redstone.cus.sendclear";
        /// <summary>OTA途中終了要求</summary>
        public static string OTA_CURRENT_STATUS = "com.redstone.ota.sendotastatus";

        /// <summary>OTAチェック</summary>
        public static int RS_UI_STAGE_CHECK = 48;
        ///<summary>OTAチェック終了</summary>
        public static int RS_UI_STAGE_CHECK_END = 49;
        ///<summary>OTAダウンロード</summary>
        public static int RS_UI_STAGE_DOWNLOAD = 50;
        ///<summary>OTAダウンロード終了</summary>
        public static int RS_UI_STAGE_DOWNLOAD_END = 51;
        ///<summary>OTAインストール</summary>
        public static int RS_UI_STAGE_INSTALL = 52;

        ///<summary>OTAチェック異常</summary>
        public static int ERR_CHECK_FAIL = 101;
        ///<summary>OTAダウンロード異常</summary>
        public static int ERR_DOWNLOAD_FAIL = 102;
        ///<summary>不正ファイル</summary>
        public static int ERR_INVALID_FILE = 13;
        ///<summary>メモリ不足</summary>
        public static int ERR_LOW_MEMORY = 16;
        ///<summary>空き容量不足</summary>
        public static int ERR_LOW_SPACE = 17;
        ///<summary>バッテリー残量不足</summary>
        public static int ERR_LOW_BATTERY = 18;
        ///<summary>OTAアイドル</summary>
        public static int RS_UI_STAGE_IDLE = 57;

        ///<summary>更新データ不一致</summary>
        public static int STATUS_CLIENT_UP_NOTMATCH = 1605;
        ///<summary>更新データ検証失敗</summary>
        public static int STATUS_CLIENT_UPVERIFY_FAILED = 1606;


        // Dispatches on the action: a check result sets the has-update flag, and download end, or
        // a status report of the download-end stage, sets download completed.
        public override void OnReceive(Context context, Intent intent)
        {
            // An intent with no action does nothing.
            if (intent.Action != null)
            {
                if (OTA_CHECKEND.Equals(intent.Action))
                {
                    string version = intent.GetStringExtra("version");
                    // An update is treated as absent when the version extra is missing, empty or
                    // equal to "_NO_".
                    if (string.IsNullOrEmpty(version) || version == "_NO_")
                    {
                        EventLogger.LogDebug("iMESH", $"SYSUPD OtaBroadcastReceiver.OnReceive({intent.Action}) 更新データなし");
                        FirmwareUpdater.GetInstance().SetHasUpdate(false);
                        return;
                    }
                    EventLogger.LogDebug("iMESH", $"SYSUPD OtaBroadcastReceiver.OnReceive({intent.Action}) 更新データを検出:{version}");
                    // Any other non-empty version string counts as an available update and is
                    // logged.
                    FirmwareUpdater.GetInstance().SetHasUpdate(true);
                }
                else if (OTA_DOWNLOADEND.Equals(intent.Action))
                {
                    // Only a true value is ever set from here; this receiver never resets it.
                    FirmwareUpdater.GetInstance().SetDownloadCompleted(true);
                }
                else if (OTA_CURRENT_STATUS.Equals(intent.Action))
                {
                    // A missing status extra defaults to -1, which never matches; every stage
                    // other than download end is ignored.
                    if (intent.GetIntExtra("status", -1).Equals(RS_UI_STAGE_DOWNLOAD_END))
                    {
                        FirmwareUpdater.GetInstance().SetDownloadCompleted(true);
                    }
                }
            }
        }
    }
}
