/*
 * Connects hardware push-to-talk sources to the app while the foreground service runs. StartAsync
 * starts the PTT device manager and subscribes to its press event. It also registers a
 * media-button receiver with the audio manager and headset-plug and battery-change broadcast
 * receivers, then starts a Bluetooth SPP connector kept in Global. Stop unsubscribes and
 * unregisters the manager, the media-button receiver and both broadcast receivers. A PTT press
 * goes to KeyEventManager when the main activity reports it is running; otherwise the screen is
 * woken and the activity is launched.
 */
using Android.App;
using Android.Content;
using Android.Media;
using Android.Views;
using Plugin.XamarinUtil.Logging;
using System;
using Galrinor.Devices;
using Galrinor.Droid.Devices;
using Galrinor.Droid.Services;
using Galrinor.Shared;
using Application = Android.App.Application;

namespace Galrinor.Droid.Services
{
    using Service = global::Android.App.Service;

    internal class ForegroundServicePttDevicePlugin : IForegroundServicePlugin
    {
        /// <summary>
        /// The receivers and the component name are kept in fields so Stop unregisters the same
        /// objects that StartAsync registered.
        /// </summary>
        private MediaButtonBroadcastReceiver _mediaButtonBroadcastReceiver = null;
        private HeadsetBroadcastReceiver _headsetBroadcastReceiver = null;
        private ComponentName _mediaButtonBroadcastReceiverComponentName = null;
        // SoundFit Platinum用
        private BatteryBroadcastReceiver _batteryBroadcastReceiver = null;

        public void StartAsync(Service service)
        {
            PTTDeviceManager.GetInstance().Start();
            // The handler is subscribed after the manager starts. Stop unsubscribes before
            // stopping the manager, so no press is handled during shutdown.
            PTTDeviceManager.PttPressed += OnPttPressed;

            var audioManager = (AudioManager)service.GetSystemService(Context.AudioService);
            _mediaButtonBroadcastReceiver = new MediaButtonBroadcastReceiver();
            // The component name combines the service's package with the receiver's class name and
            // is reused for unregistering.
            _mediaButtonBroadcastReceiverComponentName = new ComponentName(service.PackageName, _mediaButtonBroadcastReceiver.ComponentName);
            audioManager.RegisterMediaButtonEventReceiver(_mediaButtonBroadcastReceiverComponentName);

            // 有線イヤホンのプラグイン・プラグアウトのハンドリング
            try
            {
                // Registration failures are logged and not rethrown, so the remaining receivers
                // and the connector still start.
                _headsetBroadcastReceiver = new HeadsetBroadcastReceiver();
                service.RegisterReceiver(_headsetBroadcastReceiver, new IntentFilter(Intent.ActionHeadsetPlug));
            }
            catch (Exception e)
            {
                EventLogger.LogError("iMESH", "service.RegisterReceiver(_headsetBroadcastReceiver, new IntentFilter(Intent.ActionHeadsetPlug)) Failed.", e, false);
            }

            try
            {
                _batteryBroadcastReceiver = new BatteryBroadcastReceiver();
                service.RegisterReceiver(_batteryBroadcastReceiver, new IntentFilter(Intent.ActionBatteryChanged));
            }
            catch (Exception e)
            {
                EventLogger.LogError("iMESH", "service.RegisterReceiver(_batteryBroadcastReceiver, new IntentFilter(Intent.ActionBatteryChanged)) Failed.", e, false);
            }

            // The connector is created once and kept in Global, so service restarts reuse it and
            // call Start again.
            if (Global.BTSppConnector == null)
            {
                Global.BTSppConnector = new BluetoothSppConnector();
            }
            Global.BTSppConnector.Start();
            KeyEventManager.GetInstance();
        }

        public void Stop(Service service)
        {
            PTTDeviceManager.PttPressed -= OnPttPressed;
            PTTDeviceManager.GetInstance().Stop();

            var audioManager = (AudioManager)service.GetSystemService(Context.AudioService);
            audioManager.UnregisterMediaButtonEventReceiver(_mediaButtonBroadcastReceiverComponentName);

            // 有線イヤホンのプラグイン・プラグアウトのハンドリング
            try
            {
                // Each receiver is unregistered in its own try block, so a failure for one, such
                // as a receiver whose registration failed, still lets the other be unregistered.
                service.UnregisterReceiver(_headsetBroadcastReceiver);
            }
            catch (Exception e)
            {
                EventLogger.LogError("iMESH", $"service.UnregisterReceiver(_headsetBroadcastReceiver) Failed.", e, false);
            }

            // バッテリー情報のハンドリング（Platinumで追加）
            try
            {
                service.UnregisterReceiver(_batteryBroadcastReceiver);
            }
            catch (Exception e)
            {
                EventLogger.LogError("iMESH", $"service.UnregisterReceiver(_batteryBroadcastReceiver) Failed.", e, false);
            }
        }

        /// <summary>
        /// PTT押下操作を共通処理に通知する
        /// </summary>
        /// <param name="sender">呼び出し元情報</param>
        /// <param name="e">イベント引数</param>
        private void OnPttPressed(object sender, EventArgs e)
        {
            // The completion source carries the running check from the UI dispatcher back to this
            // handler. Reading Result below blocks until the dispatched action has run.
            var tcs = new System.Threading.Tasks.TaskCompletionSource<bool>();
            // アプリケーションが有効かどうかの確認
            Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(() =>
            {
                tcs.SetResult(new MainActivity().IsRunning());
            });

            if ((tcs.Task.Result))
            {
                // The press is forwarded with a fixed key name and device label.
                KeyEventManager.GetInstance().Handle("MicPressed", "SoundFit Alpha");

            }
            else
            {
                // 画面が消えた状態で有れば、ロックを取り、Mainアクティビティを起動する
                WakeLockManager.GetWakeLock();
                MainActivity.StartupOnPtt(Keycode.Refresh, true);
            }
        }
    }
}
