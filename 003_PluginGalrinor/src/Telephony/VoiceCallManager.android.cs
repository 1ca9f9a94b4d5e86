/*
 * Tracks the phone call state (Idle, Ringing, Offhook) and raises StatusRecieved whenever it
 * changes. On Android 12 (API S) and later, the constructor reads the current state and registers
 * a TelephonyCallback whose int state goes through CallStateChanged into RecieveVoiceStatus. On
 * older versions nothing is registered, and the status stays Idle unless RecieveVoiceStatus is
 * called directly. It also keeps a list of missed-call messages seen during a call, emptied when
 * the state returns to Idle, so that repeats can be detected. Dispose unregisters the callback.
 */
using Android.Content.PM;
using Android.Telephony;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Plugin.XamarinUtil.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using Application = Android.App.Application;

namespace Plugin.Galrinor.Telephony
{
    /// <summary>
    /// 通話状態受信イベントデータ
    /// </summary>
    public class VoiceStatusRecieveEventArgs : EventArgs
    {
        /// <summary>
        /// 初期化
        /// </summary>
        public VoiceStatusRecieveEventArgs(VoiceStatus reciveStatus)
        {
            this.ReciveStatus = reciveStatus;
        }

        /// <summary>
        /// 現在の通話状態
        /// </summary>
        public VoiceStatus ReciveStatus { get; private set; }
    }

    /// <summary>
    /// 通話管理
    /// </summary>
    public class VoiceCallManager : IDisposable
    {
        /// <summary>
        /// Starts as Idle; it is written only by RecieveVoiceStatus and read by Status under the
        /// same lock.
        /// </summary>
        private VoiceStatus _currentStatus;
        private List<UserAgents.Legacy.Signaling.Messages.O95H_v2_E> _missedCallListOnVoiceCall;

        private object _lockObjectRecieveVoiceStatus = new object();

        /// <summary>
        /// 初期化
        /// </summary>
        public VoiceCallManager()
        {
            _currentStatus = VoiceStatus.Idle;
            _missedCallListOnVoiceCall = new List<UserAgents.Legacy.Signaling.Messages.O95H_v2_E>();

            // Listener failures are logged rather than thrown, which leaves the manager usable
            // with an Idle status.
            try
            {
                this.ListenerStart();
            }
            catch (Exception ex)
            {
                EventLogger.LogError("GalrinorXamarinSDK", $"VoiceCallManager.ListenerStart Error", ex, false);
            }
        }

        /// <summary>受信状態変更イベント</summary>
        public event EventHandler<VoiceStatusRecieveEventArgs> StatusRecieved;

        /// <summary>	
        /// 現在の通話状態を取得する
        /// </summary>
        public VoiceStatus Status
        {
            get
            {
                lock (_lockObjectRecieveVoiceStatus)
                {
                    return _currentStatus;
                }
            }
        }

        /// <summary>
        /// リスナー開始処理
        ///  受信状態を監視する
        /// </summary>
        private void ListenerStart()
        {
            this.PlatformListenerStart();
        }

        /// <summary>
        /// 通話状態受信処理
        /// </summary>
        /// <param name="recieveStatus">通話状態</param>
        public void RecieveVoiceStatus(VoiceStatus recieveStatus)
        {
            // An unchanged status returns early, so repeated callbacks with the same state raise
            // no event; this check is made before the lock is taken.
            if (_currentStatus == recieveStatus) return;
            EventLogger.LogTrace("GalrinorXamarinSDK", $"VoiceCallManager.RecieveVoiceStatus {_currentStatus.ToString()} -> {recieveStatus.ToString()}");
            lock (_lockObjectRecieveVoiceStatus)
            {
                _currentStatus = recieveStatus;
                try
                {
                    // Handlers run while the lock is held, and any exception from them is logged
                    // so that the status update still stands.
                    this.StatusRecieved?.Invoke(this, new VoiceStatusRecieveEventArgs(recieveStatus));
                }
                catch (Exception ex)
                {
                    EventLogger.LogError("GalrinorXamarinSDK", $"VoiceCallManager.RecieveVoiceStatus Error", ex, false);
                }
            }
            // For example, Offhook followed by Idle clears the list, so the same missed call
            // arriving during a later call counts as new again.
            if (recieveStatus == VoiceStatus.Idle)
            {
                // 通話中以外になった場合にサーバから取ってきた不在着信リストを削除する
                _missedCallListOnVoiceCall = new List<UserAgents.Legacy.Signaling.Messages.O95H_v2_E>();
            }
        }

        /// <summary>
        /// 不在着信リスト(on通話中)に存在しているかをチェックする
        /// </summary>
        /// <param name="m">不在着信受信イベント</param>
        /// <returns>存在していれば：true、存在していなければ：false </returns>
        internal bool ExistMissedCallListOnVoiceCall(UserAgents.Legacy.Signaling.Messages.O95H_v2_E m)
        {
            // リストに存在しているかをチェック			
            var ret = _missedCallListOnVoiceCall.Any(l => l.UACCd == m.UACCd && l.TsuuwaKbn == m.TsuuwaKbn && l.IsCompulsion == m.IsCompulsion);
            // 存在していない場合追加する
            if (!ret)
            {
                // Matching uses only UACCd, TsuuwaKbn and IsCompulsion; the first message with a
                // given combination is recorded and returns false, and a second one returns true.
                _missedCallListOnVoiceCall.Add(m);
            }
            return ret;
        }

        /// <summary>
        /// リスナー開始処理
        ///  VPT起動時に自動開始されます
        /// </summary>
        private void PlatformListenerStart()
        {
            try
            {
                var telephonyManager = (TelephonyManager)Application.Context.GetSystemService(Application.TelephonyService);
                if (telephonyManager != null)
                {
                    if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.S)
                    {
                        // The current state is applied first, so Status is correct before the
                        // callback delivers its first change.
                        this.CallStateChanged((CallState)telephonyManager.CallStateForSubscription);
                        this._callStateListener = new CallStateListener(this.CallStateChanged);
                        // Callbacks are delivered on the main thread through the application's
                        // main executor.
                        telephonyManager.RegisterTelephonyCallback(Application.Context.MainExecutor, this._callStateListener);
                    }

                    EventLogger.LogTrace("GalrinorXamarinSDK", $"VoiceCallManager ListenerStart");
                }
            }
            catch (Java.Lang.SecurityException)
            {
                EventLogger.LogWarn("GalrinorXamarinSDK", $"TelephonyManagerにアクセスできません。パーミッションが不足しています。");
            }
        }

        private void CallStateChanged(CallState state)
        {
            VoiceStatus voiceCallStatus = VoiceStatus.Idle;
            // Any state other than Ringing or Offhook maps to Idle.
            if (state == CallState.Ringing)
            {
                voiceCallStatus = VoiceStatus.Ringing;
            }
            else if (state == CallState.Offhook)
            {
                voiceCallStatus = VoiceStatus.Offhook;
            }

            this.RecieveVoiceStatus(voiceCallStatus);
        }


        public void Dispose()
        {
            TelephonyManager telephonyManager = (TelephonyManager)Application.Context.GetSystemService(Application.TelephonyService);
            if (telephonyManager != null && _callStateListener != null)
            {
                telephonyManager.UnregisterTelephonyCallback(_callStateListener);
            }
        }
        CallStateListener _callStateListener;
        private class CallStateListener : TelephonyCallback, TelephonyCallback.ICallStateListener
        {
            private Action<CallState> _callStateChanged;

            public CallStateListener(Action<CallState> callStateChanged)
            {
                _callStateChanged = callStateChanged;
            }

            public void OnCallStateChanged(int callState)
            {
                // The raw int from Android is cast straight to CallState and passed to
                // CallStateChanged.
                _callStateChanged(((CallState)callState));
            }
        }
    }
}
