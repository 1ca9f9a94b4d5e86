/*
 * Switches the app into and out of an SOS state and carries out the side effects of each change:
 * alarm sound, icon events, vibration, the MLoca emergency flag, and chat posts carrying the
 * user's name, address and map link. One shared instance is reached through GetEmergency, and a
 * static flag records whether SOS is on. Switch uses the local settings and SwitchByMessage uses
 * settings decoded from a received post; both end in SwitchOn or SwitchOff, which return at once
 * when the state already matches. SwitchOn creates a fresh cancellation source before it starts
 * the alarm and the SOS posts, and SwitchOff cancels it. The chat posts run on background tasks:
 * recipients come from the configured message mode, the location is looked up under timeouts and
 * stored in a shared field that each post attaches, and each channel retries its post on its own.
 */
using Microsoft.Maui.Controls;
using Plugin.Chat;
using Plugin.Chat.Models;
using Channel = Plugin.Chat.Models.Channel;
using Plugin.Galrinor.Models;
using Plugin.XamarinUtil;
using Plugin.XamarinUtil.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;
using Galrinor.Shared.Resx;

namespace Galrinor
{
    /// <summary>
    /// 緊急通信クラス
    /// </summary>
    public class EmergencyUtility
    {
        /// <summary>
        /// Raised by SwitchOn only when the icon option is on, while EmergencyOff is raised on
        /// every switch-off regardless of options.
        /// </summary>
        public event EventHandler EmergencyOn;
        public event EventHandler EmergencyOff;

        /// <summary>
        /// Ringing-time value meaning "ring until cancelled": SwitchOn turns it into -1 minutes,
        /// which gives a negative length that disables the time limit in the alarm loop.
        /// </summary>
        public const int SOS_RINGING_UNLIMITED_VALUE = 999;
        public const int SOS_RINGING_VALUE_DEFAULT = 5;
        /// <summary>
        /// Limit used for each post attempt and each location or geocoding wait, except the Maps
        /// API reverse lookup, which waits 100 s.
        /// </summary>
        private const int SOS_API_TIMEOUT_MSEC = 10 * 1000;

        /// <summary>
        /// Lazily created by GetEmergency and shared by every caller.
        /// </summary>
        private static EmergencyUtility _emergencyUtility;
        /// <summary>
        /// Shared by the alarm loop and the SOS post tasks, and replaced on each SwitchOn. Each
        /// task copies the reference when it starts, so a later replacement does not affect a loop
        /// already running.
        /// </summary>
        private static CancellationTokenSource _token = null;
        private static ISignalPlayer _signalPlayer = null;
        /// <summary>
        /// Static SOS state. It is set only after the alarm has started and cleared only after the
        /// token has been cancelled.
        /// </summary>
        private static bool _isEmergency = false;

        private const string GOOGLE_API_URL_FORMAT = "https://www.google.com/maps/search/?api=1&query={0},{1}";
        private const string GOOGLE_API_URL_TOP = "https://www.google.com/maps/";
        /// <summary>
        /// Upper bound on post attempts per channel. In practice the retry loops end on success or,
        /// for SOS posts, on cancellation.
        /// </summary>
        private const int POST_API_RETRY_COUNT = 999999;

        /// <summary>
        /// Count 1, so at most one alarm owns the signal player. It is taken in StartAlarm and
        /// released when that alarm's loop ends.
        /// </summary>
        private SemaphoreSlim _semaphoreSignalPlayer = null;

        /// <summary>
        /// Formatted coordinates written by GetLocation and read by every post task at the moment
        /// it posts. A null or empty value means the post carries no location.
        /// </summary>
        private string _gps = null;

        private EmergencyUtility()
        {
            // Starts with one free slot, so the first StartAlarm does not block.
            _semaphoreSignalPlayer = new SemaphoreSlim(1, 1);
        }

        // シングルトン
        public static EmergencyUtility GetEmergency()
        {
            // Creates the instance on first use and hands the same one back afterwards.
            if (_emergencyUtility == null)
            {
                _emergencyUtility = new EmergencyUtility();
            }
            return _emergencyUtility;
        }

        /// <summary>
        /// 切り替え
        /// </summary>
        public void Switch()
        {
            // Toggles on the static flag, using only the locally stored settings. Switching off
            // needs only the message option.
            if (_isEmergency)
            {
                // 解除
                EventLogger.LogDebug("iMESH", "EmergencyUtility.Switch SOS解除");

                SwitchOff(Settings.EmergencyMessageEnable);
            }
            else
            {
                // 移行
                EventLogger.LogDebug("iMESH", "EmergencyUtility.Switch SOS移行");

                SwitchOn(
                    Settings.EmergencyMLocaLinkEnable,
                    Settings.EmergencySoundEnable,
                    Settings.EmergencyIconEnable,
                    Settings.EmergencyMessageEnable,
                    Settings.EmergencyRingingTimer);
            }
        }

        /// <summary>
        /// 受信したメッセージを見て切り替え
        /// </summary>
        /// <remarks>
        /// SOS設定同期メッセージ付き投稿であった場合、SOS設定送信端末のSOS設定値を受信端末に反映させて、SOS開始／解除を行う。
        /// SOS設定同期メッセージ付き投稿でなかった場合は何もせず、呼び出し元に対し何もしなかった旨を返す。
        /// </remarks>
        /// <param name="postProps"></param>
        /// <returns></returns>
        public bool SwitchByMessage(string postProps)
        {
            // Only posts whose properties start with the MLoca# prefix and have at least eight
            // #-separated fields are SOS sync messages. False tells the caller the post was not
            // one.
            if (string.IsNullOrEmpty(postProps))
                return false;
            if (!postProps.StartsWith("MLoca#"))
                return false;

            // Field layout after the split: [2] enabled, [3] sound, [4] icon, [5] MLoca link, [6]
            // message, [7] start time in Unix seconds, and an optional [8] ringing minutes. Fields
            // [0] and [1] are not read here.
            string[] buffer = postProps.Split('#');

            // 8項目に満たない場合は旧仕様のSOS設定同期メッセージ投稿
            if (buffer.Length < 8)
                return false;

            try
            {
                //  - 設定有効
                bool isConfigEnabled = (buffer[2] == "0" ? false : true);
                //  - [はしご]動作
                int mLocalLinkSetting = int.Parse(buffer[5]);
                //  - [サウンド]動作
                int soundSetting = int.Parse(buffer[3]);
                //  - [アイコン]表示
                int iconSetting = int.Parse(buffer[4]);
                //  - [メッセージ]送信
                int messageSetting = int.Parse(buffer[6]);
                //  - [SOS開始時刻 ]
                DateTimeOffset unixTime = new DateTimeOffset(1970, 1, 1, 0, 0, 0, 0, TimeSpan.Zero);
                // Zero skips the start-time check, so the switch goes ahead immediately.
                long startTime = long.Parse(buffer[7]);
                if (startTime != 0)
                {
                    // Seconds are turned into ticks (1 s = 10,000,000 ticks) and added to the
                    // epoch. For example, 60 gives 1970-01-01 00:01:00 UTC.
                    DateTimeOffset dateTimeOffset = new DateTimeOffset((startTime * 10000000) + unixTime.Ticks, TimeSpan.Zero);
                    // A start time already in the past is treated as handled: the method returns
                    // true without changing state. A future time does not delay anything; the
                    // switch happens now.
                    if (dateTimeOffset < DateTimeOffset.Now)
                    {
                        // - [SOS開始日時]が、既に過ぎている
                        // → 受信端末では切り替えない
                        return true;
                    }
                }
                //  - 鳴動時間
                int ringingTimer = 0;
                // Older eight-field messages carry no ringing time, so 0 stays and the local
                // ringing setting is used.
                if (buffer.Length >= 9)
                    ringingTimer = int.Parse(buffer[8]);

                // Each option field is three-way: 0 keeps the receiver's own setting, 1 forces it
                // on, and any other number forces it off. For example, sound "2" turns the alarm
                // off even when the local sound setting is on.
                if (isConfigEnabled)
                {
                    // - [SOS設定有効] は"true"  →  [SOSモード移行]
                    EmergencyUtility.GetEmergency().SwitchOn(
                                        ((mLocalLinkSetting == 0) ? Settings.EmergencyMLocaLinkEnable : (mLocalLinkSetting == 1 ? true : false)),
                                        ((soundSetting == 0) ? Settings.EmergencySoundEnable : (soundSetting == 1 ? true : false)),
                                        ((iconSetting == 0) ? Settings.EmergencyIconEnable : (iconSetting == 1 ? true : false)),
                                        ((messageSetting == 0) ? Settings.EmergencyMessageEnable : (messageSetting == 1 ? true : false)),
                                        ((ringingTimer == 0) ? Settings.EmergencyRingingTimer : ringingTimer));
                }
                else
                {
                    // - [SOS設定有効] は"false"  →  [SOSモード解除]
                    EmergencyUtility.GetEmergency().SwitchOff(
                                        ((messageSetting == 0) ? Settings.EmergencyMessageEnable : (messageSetting == 1 ? true : false)));
                }
            }
            catch (Exception exception)
            {
                // Parse failures from malformed fields end up here. Because the prefix and length
                // checks already passed, the method still returns true.
                EventLogger.LogError("iMESH", "MainViewModel.OnChatPostCreated EmergencyUtility.GetEmergency().Switch Failed.", exception);
            }
            return true;
        }

        /// <summary>
        /// SOS移行
        /// </summary>
        public void SwitchOn(bool mlocaLink, bool emergencySound, bool emergencyIcon, bool sendMessage, int ringingTimer)
        {
            // A second SwitchOn while SOS is on does nothing, so a repeated sync message cannot
            // restart the alarm or post again.
            if (_isEmergency)
                return;

            // mloca連携
            if (mlocaLink)
            {
                // The MLoca flag is set only when both the caller's option and the license allow
                // it.
                if (Settings.MlocaLicensed)
                {
                    Plugin.MLoca.CrossMLoca.Current.SetEmagencyState(true);
                }
            }

            // Must come before StartAlarm and SendSosMessage, since both read _token. Each SOS
            // period gets its own source, so cancelling an earlier one does not stop this one.
            _token = new CancellationTokenSource();

            // 通知音
            if (emergencySound)
            {
                // For example, 999 becomes -1 and rings until SwitchOff, 5 rings for five minutes,
                // and 0 plays nothing.
                StartAlarm(ringingTimer == SOS_RINGING_UNLIMITED_VALUE ? -1 : ringingTimer);
            }

            // 緊急フラグ変更
            _isEmergency = true;

            // 緊急アイコン変更
            if (emergencyIcon)
            {
                // Listeners get the event only when the icon option is on.
                EmergencyOn?.Invoke(this, new EventArgs());
            }

            // 投稿用のSOS文字列作成
            if (sendMessage)
            {
                // Returns at once; the posts are built and sent on a background task tied to the
                // new token.
                SendSosMessage();
            }

            // バイブ
            VivrationUtility.GetVivrator().StartOnce(VivrationUtility.Pattern.Type3);
        }

        /// <summary>
        /// SOS解除
        /// </summary>
        public void SwitchOff(bool sendMessage)
        {
            // Nothing happens unless SOS is on, so a release sync message on an idle device sends
            // no release post.
            if (!_isEmergency)
                return;

            // Cleared whenever the license allows, even if the SOS was started with the MLoca
            // option off.
            if (Settings.MlocaLicensed)
            {
                Plugin.MLoca.CrossMLoca.Current.SetEmagencyState(false);
            }

            // 緊急通信音を止める
            if (_token != null)
            {
                // Cancelling stops the alarm loop and any SOS posts still retrying. Release posts
                // and their location look-up do not use this token, so they are not stopped.
                _token.Cancel();
            }

            // 緊急フラグ
            _isEmergency = false;

            // 緊急アイコン変更
            EmergencyOff?.Invoke(this, new EventArgs());

            // 投稿用のSOS解除文字列作成
            if (sendMessage)
            {
                // Runs after the token is cancelled, so the release post uses no cancellation and
                // is not stopped by this switch-off.
                SendReleaseMessage();
            }

            // バイブ
            VivrationUtility.GetVivrator().StartOnce(VivrationUtility.Pattern.Type4);
        }

        /// <summary>
        /// Length is in minutes. Zero means no alarm, and a negative value means no time limit.
        /// </summary>
        private void StartAlarm(int length)
        {
            // Returning before Wait leaves the semaphore untouched, so the zero case needs no
            // release.
            if (length == 0)
                return;

            EventLogger.LogTrace("iMESH", "EmergencyUtility.StartAlarm() <wait semaphore> CurrentCount=" + _semaphoreSignalPlayer.CurrentCount.ToString());

            // This waits for a previous alarm thread to release the semaphore, so only one player
            // plays at a time. If the token is cancelled while waiting, Wait throws
            // OperationCanceledException and no alarm plays.
            _semaphoreSignalPlayer.Wait(_token.Token);
            // The platform player is looked up again on each alarm, and the static field is
            // overwritten, which is why the task captures its own copy below.
            _signalPlayer = DependencyService.Get<ISignalPlayer>();
            try
            {
                // Minutes to milliseconds. For example, 5 gives 300000, and -1 gives -60000, which
                // the loop treats as no limit.
                var lengthms = length * 60 * 1000;

                try
                {
                    // Clears any earlier load before loading the emergency sound. A failure here
                    // is only logged, so the new sound is still loaded and played.
                    _signalPlayer.UnLoad();
                }
                catch (Exception exception)
                {
                    EventLogger.LogError("iMESH", "_signalPlayer.UnLoad() Failed.", exception);
                }
                _signalPlayer.Load(SignalType.Emergency, null);

                _signalPlayer.Play();
                // Takes the source current at start, so a later SwitchOn that replaces _token does
                // not change which cancellation stops this alarm.
                var alarmToken = _token;
                Task esoundTask = Task.Run(async () =>
                {
                    // Start of the ringing period. It is measured from inside the task, just after
                    // Play has been called.
                    DateTime Time = DateTime.Now;
                    var token = alarmToken;         // 開始時点のトークンを捕まえる
                    var targetPlayer = _signalPlayer;      // 開始時点のプレイヤーを捕まえる
                    EventLogger.LogTrace("iMESH", $"EmergencyUtility.StartAlarm() (thread) start. IsCancelled={token.IsCancellationRequested} equalToken={token.Equals(_token)} equalSignalPlayer={targetPlayer.Equals(_signalPlayer)}");
                    try
                    {
                        while (true)
                        {
                            //ミリ秒取得
                            if (lengthms > 0 && (DateTime.Now - Time).TotalMilliseconds > lengthms)
                            {
                                // The time limit is reached. With lengthms 300000, this happens on
                                // the first 100 ms poll after five minutes.
                                break;
                            }
                            // 止まったか
                            try
                            {
                                // The thrown exception is caught at once and only used to leave
                                // the loop, so cancellation ends up in the finally block like the
                                // time limit does.
                                token.Token.ThrowIfCancellationRequested();
                            }
                            catch
                            {
                                break;
                            }

                            // Poll interval. Both the time limit and cancellation are noticed up
                            // to about 100 ms late.
                            await Task.Delay(100);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        EventLogger.LogTrace("iMESH", $"EmergencyUtility.StartAlarm() (operation cancelled). IsCancelled={_token?.IsCancellationRequested}");
                    }
                    catch (TimeoutException exception)
                    {
                        EventLogger.LogWarn("iMESH", $"EmergencyUtility.StartAlarm() (method timeout). msg={exception.Message}");
                    }
                    catch (Exception exception)
                    {
                        EventLogger.LogError("iMESH", $"EmergencyUtility.StartAlarm() Failed.", exception);
                    }
                    finally
                    {
                        // The semaphore is released here when the loop ends. It stays held
                        // for the whole ringing time.
                        targetPlayer.UnLoad();
                        // Drops the captured references, so the finished task holds neither the
                        // player nor the token source.
                        targetPlayer = null;
                        token = null;
                        // The task is not bound to the token, so its body always runs and the
                        // semaphore is always released here.
                        _semaphoreSignalPlayer.Release();
                        EventLogger.LogTrace("iMESH", $"EmergencyUtility.StartAlarm() (thread) end. <released semaphore> CurrentCount=" + _semaphoreSignalPlayer.CurrentCount);
                    }
                }, CancellationToken.None);
            }
            catch (Exception exception)
            {
                EventLogger.LogError("iMESH", "EmergencyUtility.StartAlarm() Failed.", exception);
                // Reached when loading, playing or starting the task throws. The task's finally
                // block then never runs, so the slot taken by Wait is returned here.
                _semaphoreSignalPlayer.Release();
            }
        }

        /// <summary>
        /// SOS開始時の文章
        /// 一旦「投稿用のSOS文字列作成のメソッド群」とくくる
        /// </summary>
        private void SendSosMessage()
        {
            // Tied to the current token. If the token is cancelled before the task starts, the
            // task does not run and nothing is posted.
            Task.Run(async () =>
            {
                try
                {
                    await SendChatSosMessageAsync();
                }
                catch (OperationCanceledException)
                {
                    EventLogger.LogTrace("iMESH", $"EmergencyUtility.Switch() SendChatSosMessageAsync (operation cancelled). IsCancelled={_token?.IsCancellationRequested}");
                }
                catch (Exception exception)
                {
                    EventLogger.LogError("iMESH", $"EmergencyUtility.Switch() SendChatSosMessageAsync Failed.", exception);
                }
            }, _token.Token);
        }

        /// <summary>
        /// SOS解除時の文章
        /// 一旦「投稿用のSOS文字列作成のメソッド群」とくくる
        /// </summary>
        private void SendReleaseMessage()
        {
            // Not tied to any token, because SwitchOff has just cancelled _token and a tied task
            // could be skipped.
            Task.Run(async () =>
            {
                try
                {
                    await SendChatSosReleaseMessage();
                }
                catch (OperationCanceledException)
                {
                    EventLogger.LogTrace("iMESH", $"EmergencyUtility.Switch() SendChatSosReleaseMessage (operation cancelled). IsCancelled={_token?.IsCancellationRequested}");
                }
                catch (Exception exception)
                {
                    EventLogger.LogError("iMESH", "EmergencyUtility.Switch() SendChatSosReleaseMessage Failed.", exception);
                }
            });
        }

        /// <summary>
        /// チャットにSOS Messageを送る
        /// </summary>
        /// <returns></returns>
        private async Task SendChatSosMessageAsync()
        {
            IWorkspace workspace = Global.ChatWorkspace;
            Team team = workspace.Team;
            string message = "";

            // Recipients are resolved before any location lookup, so the Off mode, or a mode with
            // no recipients, costs nothing more.
            Channel[] channels = GetSosChatSendChannels();
            if (channels == null || channels.Length == 0)
            {
                return;
            }
            // Clears the previous location, so the posts attach only a position found for this
            // SOS. If the lookup fails, they carry none.
            _gps = null;

            // Stops here when SOS was released while the channels were being resolved.
            _token.Token.ThrowIfCancellationRequested();

            if (channels == null)
                return;
            if (channels.Length > 0)
            {
                // Also fills _gps through GetLocation, so the location is known before any channel
                // task reads it.
                message = await GetSosMessageAsync();
            }

            foreach (Channel channel in channels)
            {
                // One fire-and-forget task per channel, so a slow or failing channel does not hold
                // up the others. The method returns once the tasks are started.
                var channnelTask = Task.Run(async () =>
                {
                    // Captured when the task begins, so the SwitchOff of this SOS period stops the
                    // retries even if a new period has replaced _token.
                    var token = _token;
                    Channel targetChannel = channel;
                    int retryCount = 0;
                    do
                    {
                        Task task = null;
                        retryCount++;
                        bool error = false;
                        try
                        {
                            token.Token.ThrowIfCancellationRequested();
                            // _gps is read on each attempt, so every retry uses the value current
                            // at that moment.
                            task = targetChannel.PostAsync(workspace.Me.Id, message, null, string.IsNullOrEmpty(_gps) ? null : _gps);
                            // Waits for the post or 10 s, whichever comes first. No exception from
                            // the post surfaces here; the result is judged from the task state
                            // below.
                            await Task.WhenAny(task, Task.Delay(SOS_API_TIMEOUT_MSEC)).ConfigureAwait(false);
                        }
                        catch (OperationCanceledException)
                        {
                            EventLogger.LogTrace("iMESH", $"EmergencyUtility.SendChatSosMessageAsync()(thread) exit. (operation cancelled). channelId={targetChannel?.Id} IsCancelled={token?.IsCancellationRequested}");
                            return;
                        }
                        catch (Exception exception)
                        {
                            EventLogger.LogWarn("iMESH", $"EmergencyUtility.SendChatSosMessageAsync()(thread) PostAsync API error. ex={exception.Message}");
                            error = true;
                        }
                        // A post still pending after 10 s counts as a failure, just like a faulted
                        // one or a thrown call. Each failed attempt is followed by a 30 s pause,
                        // so one attempt cycle takes up to about 40 s.
                        if (error || task == null || task.IsFaulted || !task.IsCompleted)
                        {
                            EventLogger.LogTrace("iMESH", $"EmergencyUtility.SendChatSosMessageAsync()(thread) PostAsync API: error or timeout. channelId={targetChannel.Id} task.IsFaulted={task?.IsFaulted} retryCount={retryCount}");
                            await Task.Delay(30000).ConfigureAwait(false);
                        }
                        else
                        {
                            break;
                        }
                    } while (retryCount < POST_API_RETRY_COUNT);
                }, _token.Token);
            }
        }

        /// <summary>
        /// Builds the SOS text from three parts: the user's name with number, a reverse-geocoded
        /// address, and a map URL. It checks the token between steps, so a release stops the work
        /// early by throwing OperationCanceledException.
        /// </summary>
        private async Task<string> GetSosMessageAsync()
        {
            string message = "";
            string device = "";
            string address = "";
            string url = "";

            string strSosMessageFormat = AppResources.Sos_ChatMsg_Format;
            // The resource holds literal backslash-n sequences, which are turned into real line
            // breaks. The map URL then sits on its own line, where GetGoogleMapURLFromSosMessage
            // can find it.
            strSosMessageFormat = strSosMessageFormat.Replace("\\n", Environment.NewLine);

            _token.Token.ThrowIfCancellationRequested();

            // May wait up to 10 s for a fix and another 10 s for the last known one. A null result
            // gives the "address uncertain" text and an empty URL.
            Location location = await GetLocation(_token.Token);

            _token.Token.ThrowIfCancellationRequested();

            // device型作成
            device = GetMyDeviceInfo();

            _token.Token.ThrowIfCancellationRequested();

            // address型作成
            address = await GetGpsMessageAsync(location);

            _token.Token.ThrowIfCancellationRequested();

            // url型作成
            url = GetUrlMessage(location);

            // 上記3つのメッセージをマージして、SOSメッセージにする
            message = string.Format(strSosMessageFormat, device, address, url);

            // Removes the trailing whitespace left when the last part is empty, for example the
            // URL when no location was found.
            message = message.TrimEnd();

            //  device: マイプロフィールのユーザー名+プロフィール画面のVPT番号
            //  address: 逆ジオコーディングした住所
            //  url: 現在地の地図URL

            return message;
        }

        /// <summary>
        /// 緊急通信用のLocation
        /// </summary>
        /// <returns></returns>
        private async Task<Location> GetLocation(CancellationToken token)
        {
            // Returns a fresh position if one arrives within 10 s, otherwise the last known
            // position, otherwise null. As a side effect it stores the formatted position in _gps
            // whenever one is found.
            Task<Location> task = null;
            try
            {
                // Medium accuracy is requested for the fix; the 10 s limit is applied by the wait
                // below.
                GeolocationRequest request = new GeolocationRequest(Plugin.XamarinUtil.GeolocationAccuracy.Medium);
                task = Plugin.XamarinUtil.Geolocation.GetLocationAsync(request, token);

                // Exceptions from starting the request are swallowed, and the task's status
                // decides what happens next.
                await Task.WhenAny(task, Task.Delay(SOS_API_TIMEOUT_MSEC)).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
            }

            Location location;
            // Failed, cancelled or still-running requests all fall back to the last known
            // location.
            if (task == null || task.Status != TaskStatus.RanToCompletion)
            {
                Task<Location> last = null;
                try
                {
                    last = Plugin.XamarinUtil.Geolocation.GetLastKnownLocationAsync();
                }
                catch (Exception ex)
                {
                    EventLogger.LogWarn("iMESH", $"EmergencyUtility.GetLocation() GetLastKnownLocationAsync API error. ex={ex.Message}");
                }
                // The last known location is awaited for up to 10 s. If it has not completed
                // successfully by then, null is returned.
                if (last != null)
                    await Task.WhenAny(last, Task.Delay(SOS_API_TIMEOUT_MSEC)).ConfigureAwait(false);
                if (last == null || last.Status != TaskStatus.RanToCompletion)
                {
                    return null;
                }
                else
                {
                    location = last.Result;
                }
            }
            else
            {
                // A completed request may still return null; _gps is then left as it was.
                location = task.Result;
            }
            if (location != null)
            {
                // Overwrites _gps, which posts already running read on their next attempt.
                _gps = ChatUtils.Format(location);
            }
            return location;
        }

        /// <summary>
        /// 緊急通信チャットの開始メッセージ送信先を取得する
        /// </summary>
        /// <returns></returns>
        private Channel[] GetSosChatSendChannels()
        {
            // Returns null when nothing should be sent or a required group or list is missing;
            // otherwise an array that may be empty. Callers treat null and empty the same way.
            List<Channel> channels = new List<Channel>();
            var workspace = Global.ChatWorkspace;
            // Used only by the Vpts mode, to keep the user from sending an SOS to themselves.
            var myGalrinorNo = Global.UserAgent.MyCd.ToString();

            switch (Settings.EmergencyMessageMode)
            {
                case EmergencyMesageMode.Off:                // 送信しない
                    return null;
                case EmergencyMesageMode.All:                // 全体
                    // A single channel shared by all users.
                    channels.Add(ChatUtils.GetGroupChatChannelAllUser());
                    break;
                case EmergencyMesageMode.Joined:             // 参加しているグループ
                    var groupCdList = ChatUtils.GetAllJoinedGroupCd();
                    // Replaces the list with the channels of every joined group.
                    channels = ChatUtils.GetGroupChatChannelList(groupCdList.ToArray(), false);
                    if (channels?.Count <= 0)
                    {
                        EventLogger.LogTrace("iMESH", $"EmergencyUtility.GetSosChatSendChannels() <Joined> <<exit>>: JoinedGroup not exist.");
                        return null;
                    }
                    break;
                case EmergencyMesageMode.Main:              // メイングループ
                    // Only one channel, and only when a main group is set.
                    string groupCd = ChatUtils.GetMainGroupCd();
                    if (groupCd == null)
                    {
                        EventLogger.LogTrace("iMESH", $"EmergencyUtility.GetSosChatSendChannels() <Main> <<exit>>: MainGroup not exist.");
                        return null;
                    }
                    channels.Add(ChatUtils.GetGroupChatChannel(groupCd));
                    break;
                case EmergencyMesageMode.Operator:          // オペレーター一斉送信
                    var opGalrinorNos = ChatUtils.GetOperatorsCd(false);
                    // Personal channels to the operators returned by ChatUtils.
                    channels = ChatUtils.GetGalrinorNosChatChannelList(opGalrinorNos.ToArray());
                    if (channels?.Count <= 0)
                    {
                        EventLogger.LogTrace("iMESH", $"EmergencyUtility.GetSosChatSendChannels() <Operator> <<exit>>: OperatorsList not exist.");
                        return null;
                    }
                    break;
                case EmergencyMesageMode.Groups:            // 個別のグループ  
                    var groups = Settings.EmergencySendGroups;
                    // One channel per configured group id, in the order stored in the settings.
                    foreach (string groupId in groups)
                    {
                        channels.Add(ChatUtils.GetGroupChatChannel(groupId));
                    }
                    if (channels?.Count <= 0)
                    {
                        EventLogger.LogTrace("iMESH", $"EmergencyUtility.GetSosChatSendChannels() <Groups> <<exit>>: GroupsList not exist.");
                        return null;
                    }
                    break;
                case EmergencyMesageMode.Vpts:              // 個別のVPT番号
                    var galrinorNos = Settings.EmergencySendGalrinorNos;
                    foreach (var galrinorNo in galrinorNos)
                    {
                        // Numbers are compared as strings, against the user's own code converted
                        // with ToString.
                        if (myGalrinorNo == galrinorNo)
                            continue;

                        // Numbers that match no other known user are skipped silently, so this
                        // mode can return an empty array.
                        var user = Global.UserAgent.OtherAgents(false)?.FirstOrDefault(p => p.Cd.ToString() == galrinorNo);
                        if (user == null)
                            continue;
                        channels.Add(ChatUtils.GetPersonalChatChannel(user.Id.ToString()));
                    }
                    break;
            }

            // Modes with no case here also end here, with an empty array.
            return channels.ToArray();
        }

        /// <summary>
        /// Turns a location into one address line for the SOS text. Null, failures, timeouts and
        /// exceptions all give the "address uncertain" resource text.
        /// </summary>
        private async Task<string> GetGpsMessageAsync(Location location)
        {
            string message = "";
            try
            {
                if (location == null)
                {
                    message = AppResources.Sos_Address_Uncertain;
                    return message;
                }

                _token.Token.ThrowIfCancellationRequested();

                string address = "";
                string formattedAddress = "";
                string countryName = "";
                // The IM530 layout uses the Maps API with the user's key; other layouts use the
                // platform geocoder and address lines.
                if (ViewSettings.Layout == GalrinorViewLayouts.IM530)
                {
                    var apikey = Global.UserAgent.GetMapsApikey();
                    if (string.IsNullOrEmpty(apikey) == false)
                    {
                        var task = ReverseGeocoding.ReverseGeocodingByMapsApiAsync(location.Latitude, location.Longitude, apikey);
                        // This path allows 100 s, far longer than the 10 s used elsewhere. With no
                        // API key the address stays empty, and the message becomes an empty
                        // string.
                        await Task.WhenAny(task, Task.Delay(100000)).ConfigureAwait(false);
                        if (task.IsCompleted == false || task.IsFaulted == true)
                        {
                            message = AppResources.Sos_Address_Uncertain;
                            return message;
                        }
                        if (task.Result == null || task.Result.results == null || (task.Result.results.Count == 0))
                        {
                            message = AppResources.Sos_Address_Uncertain;
                            return message;
                        }
                        var addrs = task.Result.results.FirstOrDefault();
                        // Only the first result's formatted address is used, and no country name
                        // is taken on this path.
                        formattedAddress = addrs.formatted_address;
                    }
                }
                else
                {
                    var task = Geocoding.GetPlacemarksAsync(location.Latitude, location.Longitude);
                    await Task.WhenAny(task, Task.Delay(SOS_API_TIMEOUT_MSEC)).ConfigureAwait(false);
                    if (task.IsCompleted == false || task.IsFaulted == true)
                    {
                        message = AppResources.Sos_Address_Uncertain;
                        return message;
                    }

                    IEnumerable<Placemark> addrs = task.Result;
                    Placemark addr = addrs.FirstOrDefault();
                    IPlacemarkPlatformSpecific placemarkSpecific = DependencyService.Get<IPlacemarkPlatformSpecific>();
                    // The first platform address line becomes the address. The country name is
                    // kept so that the ja-JP branch can strip it.
                    string[] addresslines = placemarkSpecific?.GetAddressLines(addr);
                    if (addr == null || addresslines == null || addresslines.Length == 0)
                    {
                        message = AppResources.Sos_Address_Uncertain;
                        return message;
                    }
                    formattedAddress = addresslines[0];
                    countryName = addr.CountryName;
                }
                CultureInfo ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
                // Only for a Japanese UI culture; other cultures use the address exactly as
                // returned.
                if (ci.Name == "ja-JP")
                {
                    // 先頭国名を除去
                    var addrline = formattedAddress;
                    if (!string.IsNullOrEmpty(countryName))
                    {
                        if (addrline.IndexOf(countryName) >= 0)
                        {
                            // Removes every occurrence of the country name. For example,
                            // "日本、東京都千代田区" with country "日本" becomes "、東京都千代田区", and the steps
                            // below turn that into "東京都千代田区".
                            addrline = addrline.Replace(countryName, "");
                        }
                    }
                    // "、"は空白にして除去
                    addrline = addrline.Replace("、", " ");
                    // 先頭や末尾の空白を除去
                    addrline = addrline.Trim();
                    address = addrline;
                }
                else
                {
                    address = formattedAddress;
                }
                message = address;
            }
            catch (Exception ex)
            {
                message = AppResources.Sos_Address_Uncertain;
                EventLogger.LogError("iMESH", "逆GEOに失敗しました。", ex);
            }
            return message;
        }

        /// <summary>
        /// unit tetst用のSosMessageのGoogle Map URLを抽出する
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public static string GetGoogleMapURLFromSosMessage(string message)
        {
            // Returns the first line of the message that starts with the Maps URL prefix, trimmed,
            // or null when there is none. The message is split on Environment.NewLine, the same
            // break that GetSosMessageAsync inserts.
            string googleMapURLstr = null;

            string[] sosMessages = message.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
            foreach (string m in sosMessages)
            {
                if (m.IndexOf(GOOGLE_API_URL_TOP) == 0)
                {
                    googleMapURLstr = m.Trim();
                    break;
                }
            }

            return googleMapURLstr;
        }

        private string GetMyDeviceInfo()
        {
            // マイプロフィールのユーザー名+プロフィール画面のVPT番号
            string userAgentname = "";

            // Same name-and-number text for both the SOS and the release message.
            userAgentname = ChatUtils.GetMyChatUserNameWithCode();

            return userAgentname;
        }

        /// <summary>
        /// Gives an empty string when there is no location. For example, latitude 35.5 and
        /// longitude 139.25 end the URL with query=35.5,139.25.
        /// </summary>
        private string GetUrlMessage(Location location)
        {
            string message = "";

            if (location != null)
            {
                // The coordinates are formatted with the invariant culture, so the numbers always
                // use a decimal point.
                message = string.Format(CultureInfo.InvariantCulture, GOOGLE_API_URL_FORMAT, location.Latitude, location.Longitude);
            }

            return message;
        }

        /// <summary>
        /// チャットにSOS Releaseを送る
        /// </summary>
        /// <returns></returns>
        private async Task<bool> SendChatSosReleaseMessage()
        {
            IWorkspace workspace = Global.ChatWorkspace;
            Team team = workspace.Team;
            string message = "";

            // The recipients come from the current settings, so a mode changed during SOS sends
            // the release to the new recipients.
            Channel[] channels = GetSosChatSendChannels();
            if (channels == null || channels.Length == 0)
            {
                return false;
            }
            // Uses no token because _token was just cancelled. _gps is not cleared first, so if
            // this lookup finds nothing the posts still carry the position stored during the SOS,
            // if any.
            Location location = await GetLocation(CancellationToken.None);
            if (location != null)
            {
                _gps = ChatUtils.Format(location);
            }


            message = GetChatSosReleaseMessage();

            foreach (Channel channel in channels)
            {
                // Like the SOS posts, but with no cancellation and only a 100 ms pause after a
                // failure, so a failing channel is retried roughly every 10 s.
                var channnelTask = Task.Run(async () =>
                {
                    Channel targetChannel = channel;
                    int retryCount = 0;
                    do
                    {
                        Task task = null;
                        retryCount++;
                        bool error = false;
                        try
                        {
                            task = targetChannel.PostAsync(workspace.Me.Id, message, null, string.IsNullOrEmpty(_gps) ? null : _gps);
                            await Task.WhenAny(task, Task.Delay(SOS_API_TIMEOUT_MSEC)).ConfigureAwait(false);
                        }
                        catch (Exception exception)
                        {
                            EventLogger.LogWarn("iMESH", $"EmergencyUtility.SendChatSosReleaseMessage()(thread) PostAsync API error. ex={exception.Message}");
                            error = true;
                        }
                        if (error || task == null || task.IsFaulted || !task.IsCompleted)
                        {
                            EventLogger.LogTrace("iMESH", $"EmergencyUtility.SendChatSosReleaseMessage()(thread) PostAsync API: error or timeout. channelId={targetChannel.Id} task.IsFaulted={task?.IsFaulted} retryCount={retryCount}");
                            await Task.Delay(100).ConfigureAwait(false);
                        }
                        else
                        {
                            break;
                        }
                    } while (retryCount < POST_API_RETRY_COUNT);
                });
            }
            // True means the post tasks were started, not that any post has succeeded.
            return true;
        }

        private string GetChatSosReleaseMessage()
        {
            string message = "";
            string device = "";
            string strMessageFormat = AppResources.SosRelease_ChatMsg_Format;
            // The release format has one placeholder, filled with the user's name and number.
            strMessageFormat = strMessageFormat.Replace("\\n", Environment.NewLine);

            device = GetMyDeviceInfo();

            message = string.Format(strMessageFormat, device);
            return message;
        }
    }
}
