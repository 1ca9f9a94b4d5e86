/*
 * Handles device-admin broadcasts for this app. When admin rights are granted it runs the base
 * handler and then asks MainActivity to start making the app device owner. On disable it only runs
 * the base handler. The receiver is not exported, needs the BIND_DEVICE_ADMIN permission, and
 * reads its policies from the device_admin XML resource.
 */
using Android.App;
using Android.App.Admin;
using Android.Content;

namespace Galrinor.Droid
{
    /// <summary>
    /// 端末管理機能受信クラス
    /// </summary>
    /// <remarks>端末管理機能の設定完了時と解除時のイベントを処理する。</remarks>
    [BroadcastReceiver(Exported = false, Permission = "android.permission.BIND_DEVICE_ADMIN", 
        Name = "jp.renvero.imesh.type.m.AdminReceiver")]
    [IntentFilter(new string[] { "android.app.action.DEVICE_ADMIN_ENABLED", "android.intent.action.MAIN" })]
    [MetaData("android.app.device_admin", Resource = "@xml/device_admin")]
    public class AdminReceiver : DeviceAdminReceiver
    {
        /// <summary>
        /// 端末管理機能の設定完了時コールバック
        /// </summary>
        /// <remarks>デバイスオーナ―の設定が行える</remarks>
        public override void OnEnabled(Context context, Intent intent)
        {
            // The base handler runs before device-owner setup is started.
            base.OnEnabled(context, intent);

            //■デバイスオーナー設定
            Galrinor.Droid.MainActivity.StartSetDeviceOwnerApp();
        }

        /// <summary>
        /// 端末管理機能の設定解除時コールバック
        /// </summary>
        /// <remarks>端末管理機能を無効にした際にコールバックされる</remarks>
        public override void OnDisabled(Context context, Intent intent)
        {
            base.OnDisabled(context, intent);
        }
    }
}
