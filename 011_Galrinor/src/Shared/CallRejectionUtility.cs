/*
 * Keeps the call rejection list held by Global.UserAgent in step with the stored settings on
 * handy-layout devices. The singleton waits for the session server status to become Equal, then
 * reapplies the stored list in the background. Setting changes, user registrations, user releases
 * and timed releases all end in SetRejectList, which under one lock pushes the list to the user
 * agent, resets the release timer, saves the list to Settings and raises
 * CallRejectionEnabledUpdated. ApplyCallRejection trims a candidate list to the talk modes enabled
 * in CallRejection, and TimerController fires the release on a polling background task.
 */
using Newtonsoft.Json;
using Plugin.Galrinor;
using Plugin.Galrinor.Models;
using Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages;
using Plugin.XamarinUtil.Logging;
using Galrinor.Shared.Data.Local;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Galrinor.Shared
{
    public class CallRejectionUtility
    {
        /// <summary>
        /// Minutes value meaning the list has no release time, so no release timer is started.
        /// </summary>
        public const Int32 TIMER_UNLIMITED = 0;

        private static CallRejectionUtility _instance;
        /// <summary>
        /// Serialises SetRejectList so the cancel check, the plugin call, the timer reset and the
        /// settings write happen as one step.
        /// </summary>
        private object _lock = new object();

        public event EventHandler<EventArgs> CallRejectionEnabledUpdated;

        /// <summary>
        /// 着信拒否機能 起動中フラグ
        /// </summary>
        public bool IsCallRejectionStarting { get; set; } = false;

        /// <summary>
        /// タイマー制御
        /// </summary>
        private TimerController _releaseTimer;

        /// <summary>
        /// On non-handy layouts nothing is subscribed, so Startup never runs and
        /// IsCallRejectionStarting stays false, which makes ApplySetting a no-op.
        /// </summary>
        private CallRejectionUtility()
        {
            if (!CheckDevice())
            {
                return;
            }

            // The handler is declared as null first so the lambda can refer to itself and
            // unsubscribe, making Startup run only on the first Equal status.
            EventHandler<ServerStatusChangedEventArgs> handler = null;
            handler = (sender, e) =>
            {
                if (SessionServerConnectionStatus.Equal
                        .Equals(e?.ServerStatus?.SessionServerConnectionStatus))
                {
                    Startup();
                    Global.UserAgent.ServerStatusChanged -= handler;
                }
            };
            Global.UserAgent.ServerStatusChanged += handler;
        }

        public static CallRejectionUtility Instance
        {
            get
            {
                // Creating the instance is what starts the wait for the server, which is why
                // Initilize only needs Instance to have been read.
                if (_instance == null)
                {
                    _instance = new CallRejectionUtility();
                }
                return _instance;
            }
        }

        public static bool CheckDevice()
        {
            //画面表示設定「ハンディタイプ」のとき
            return ViewSettings.IsHandyViewLayout;
        }

        public void Initilize()
        {
            //インスタンス生成されていること
        }

        private void Startup ()
        {
            // Set before the early return, so ApplySetting is accepted from now on even when
            // nothing is reapplied here.
            IsCallRejectionStarting = true;

            // Nothing to restore when the feature is off and no list is stored; otherwise the
            // stored list is reapplied with force so the user agent matches Settings even when
            // nothing is trimmed.
            if (Settings.CallRejection.UseCallRejection == false && Settings.UserAgentRejectList.RejectList.Count == 0)
            {
                return;
            }

            Task.Run(() =>
            {
                try
                {
                    var list = Settings.UserAgentRejectList;
                    ExecuteApplySetting(Settings.CallRejection, true);
                }
                catch (Exception ex)
                {
                    EventLogger.LogError("iMESH", $"CallRejectionUtility.Startup() Failed.", ex);
                }
            });
        }

        /// <summary>
        /// 画面表示設定「ハンディタイプ」. 内線アカウント変更, 国際電話登録成功後 から Callされるメソッド
        /// </summary>
        /// <param name="callRejection"></param>
        public void ApplySetting(CallRejection callRejection)
        {
            if (!CheckDevice()) return;
            if (!IsCallRejectionStarting) return;

            Task.Run(() =>
            {
                //端末の設定反映直後は反映できない場合があるため、10秒後に着信拒否登録
                Task.Delay(10000).Wait();
                ExecuteApplySetting(callRejection, false);
            });
        }

        private void ExecuteApplySetting(CallRejection callRejection, Boolean isForceApply = false)
        {
            //Mlocaサーバー登録解除後に再登録されることを考慮し、コピー作成
            var userAgentRejectList = Settings.UserAgentRejectList.Copy();

            //着信拒否設定状態取得
            if (!ApplyCallRejection(callRejection, userAgentRejectList, isForceApply)) return;

            // Sent on another task so the caller's thread is not held by the lock or the plugin
            // call.
            Task.Run(() => ChangeRejectList(userAgentRejectList));
        }

        /// <summary>
        /// 着信拒否候補設定を台数制限設定より最大台数制限設定へ
        /// </summary>
        /// <param name="callRejection"></param>
        /// <param name="userAgentRejectList"></param>
        /// <param name="isForceApply"></param>
        /// <returns>着信拒否候補設定と台数制限設定に差があった場合はTrue。それ以外はFalse。</returns>
        public Boolean ApplyCallRejection(CallRejection callRejection, UserAgentRejectList userAgentRejectList, Boolean isForceApply = false)
        {
            Boolean result = false;

            //設定反映直後は反映できない場合があるため、着信拒否の削除はスキップ
            //解除ボタンタップ時の対応で ReleaseRejectListByUser が実行されているので問題なし
            if (isForceApply == false && (userAgentRejectList?.RejectList?.Count ?? 0) == 0) return false;

            List<RejectTsuuwaKbns> rejectList = new List<RejectTsuuwaKbns>();

            // Only types already in the candidate list survive, and only if their talk mode is
            // enabled; OperatorDuring also brings OperatorWaiting with it.
            if (callRejection.UseCallRejection && callRejection.TalkMode != null)
            {
                if (callRejection.TalkMode.UseOperatorTalk && userAgentRejectList.RejectList.Any(x => x.Equals(RejectTsuuwaKbns.OperatorDuring)))
                {
                    rejectList.Add(RejectTsuuwaKbns.OperatorDuring);
                    rejectList.Add(RejectTsuuwaKbns.OperatorWaiting);
                }
                if (callRejection.TalkMode.UseAllTalk && userAgentRejectList.RejectList.Any(x => x.Equals(RejectTsuuwaKbns.AllDuring)))
                {
                    rejectList.Add(RejectTsuuwaKbns.AllDuring);
                }
                if (callRejection.TalkMode.UsePersonalTalk && userAgentRejectList.RejectList.Any(x => x.Equals(RejectTsuuwaKbns.PersonalDuring)))
                {
                    rejectList.Add(RejectTsuuwaKbns.PersonalDuring);
                }
                if (callRejection.TalkMode.UseGroupTalk && userAgentRejectList.RejectList.Any(x => x.Equals(RejectTsuuwaKbns.GroupDuring)))
                {
                    rejectList.Add(RejectTsuuwaKbns.GroupDuring);
                }
                if (callRejection.TalkMode.UseAroundTalk && userAgentRejectList.RejectList.Any(x => x.Equals(RejectTsuuwaKbns.AroundDuring)))
                {
                    rejectList.Add(RejectTsuuwaKbns.AroundDuring);
                }
                if (callRejection.TalkMode.UseChannelTalk && userAgentRejectList.RejectList.Any(x => x.Equals(RejectTsuuwaKbns.ChannelDuring)))
                {
                    rejectList.Add(RejectTsuuwaKbns.ChannelDuring);
                }
            }

            // Only counts are compared. Example: candidates [AllDuring, PersonalDuring] with
            // UseAllTalk on and UsePersonalTalk off give [AllDuring], 2 versus 1, so the result is
            // true; [OperatorDuring] with UseOperatorTalk on gives two entries, also true.
            result = !((userAgentRejectList?.RejectList?.Count ?? 0) == rejectList.Count);

            //結果を反映しておく
            userAgentRejectList.RejectList = rejectList;

            // Forced calls always report a change so the caller re-sends the list.
            return isForceApply || result;
        }

        /// <summary>
        /// 着信拒否設定（着信拒否画面「登録」時に実行）
        /// </summary>
        /// <param name="rejectList"></param>
        public void RegisterRejectListByUser(List<RejectTsuuwaKbns> rejectList, int minutes)
        {
            // 1. Local.Settings.CallRejectionTimerSelected（プラグインにセットするための値）を設定
            Settings.CallRejectionTimerSelected = minutes;

            // 2. プラグインにセットする値を作成、画面表示モードかチェック。
            var userAgentRejectList = new UserAgentRejectList(rejectList, minutes);
            // The return value is ignored; the call is used only to trim userAgentRejectList in
            // place to the enabled talk modes before it is sent.
            ApplyCallRejection(Settings.CallRejection, userAgentRejectList, false);

            EventLogger.LogInfo("iMESH", $"着信拒否登録(ユーザー操作)：{JsonConvert.SerializeObject(userAgentRejectList)}");

            // No cancel check here, so a user registration always replaces whatever is pending.
            SetRejectList(userAgentRejectList);
        }

        /// <summary>
        /// 着信拒否登録
        /// </summary>
        /// <param name="changeList"></param>
        public void ChangeRejectList(UserAgentRejectList changeList)
        {
            try
            {
                EventLogger.LogInfo("iMESH", $"着信拒否登録（起動時／表示設定変更時）：{JsonConvert.SerializeObject(changeList)}");

                SetRejectList(changeList, () =>
                {
                    // Cancels when the stored list is null or has a different CreationTime,
                    // meaning a newer list was saved since this copy was taken, so a stale
                    // background apply does not overwrite it.
                    return !Settings.UserAgentRejectList?.CreationTime.Equals(changeList.CreationTime) ?? true;
                });
            }
            catch (Exception ex)
            {
                // Reached when SetRejectList throws, in practice from the plugin call, since later
                // steps catch their own errors.
                EventLogger.LogError("iMESH", "CallRejectionUtility.ChangeRejectList サーバー登録時エラー（リトライします）", ex);
                //リトライ
                var timer = new TimerController();
                // Retries after 60 seconds, or sooner on a server reconnect since isRetry is true;
                // the retry passes through the same CreationTime check.
                timer.Set((cts) => ChangeRejectList(changeList), DateTime.Now.AddSeconds(60), true);
            }
        }

        /// <summary>
        /// 着信拒否解除（ユーザー操作／登録解除ボタン）
        /// </summary>
        public void ReleaseRejectListByUser()
        {
            EventLogger.LogInfo("iMESH", $"着信拒否解除(ユーザー操作)：{JsonConvert.SerializeObject(Settings.UserAgentRejectList)}");

            // An empty list with no ReleaseTime, so saving it also cancels any running release
            // timer.
            SetRejectList(new UserAgentRejectList());
        }

        /// <summary>
        /// 着信拒否解除（タイマータイムアップ／着信拒否サーバー解除処理した場合）
        /// </summary>
        public void ReleaseRejectList (CancellationTokenSource cts)
        {
            EventLogger.LogInfo("iMESH", $"着信拒否解除：{JsonConvert.SerializeObject(Settings.UserAgentRejectList)}");

            // cts is the token of the timer that fired; SetReleaseTimer cancels it when a newer
            // list is set, so an outdated release is skipped.
            SetRejectList(new UserAgentRejectList(), () => { return cts.IsCancellationRequested; });
        }

        public void SetRejectList(UserAgentRejectList userAgentRejectList, Func<Boolean> checkCancel = null)
        {
            lock (_lock)
            {
                // Checked inside the lock so a list saved by another caller just before this one
                // is seen.
                if (checkCancel != null && checkCancel())
                {
                    EventLogger.LogInfo("iMESH", $"着信拒否登録前にキャンセルされました。");
                    return;
                }

                // Runs before the try, so a failure here leaves Settings and the timer unchanged
                // and propagates to the caller, which decides whether to retry.
                Global.UserAgent.SetCallRejectList(userAgentRejectList.RejectList);

                try
                {
                    //内部で前回設定している予約を削除して新規設定
                    //タイマーリセット
                    SetReleaseTimer(userAgentRejectList?.ReleaseTime);

                    //設定に反映しておく
                    Settings.UserAgentRejectList = userAgentRejectList;

                    // Raised with null EventArgs after Settings is updated, so handlers read the
                    // new list.
                    CallRejectionEnabledUpdated?.Invoke(this, null);
                }
                catch (Exception ex)
                {
                    EventLogger.LogError("iMESH", $"着信拒否登録後の処理でエラー", ex);
                }
            }
        }

        private void SetReleaseTimer(DateTime? releaseTime, Boolean isRetry = false)
        {
            // 着信拒否タイマーをキャンセル
            _releaseTimer?.Cancel();
            // Dropping the reference before the null check means an unlimited list leaves no timer
            // behind.
            _releaseTimer = null;

            if (releaseTime == null) return;

            _releaseTimer = new TimerController();
            _releaseTimer.Set((cts) =>
            {
                try
                {
                    ReleaseRejectList(cts);
                }
                catch (Exception ex)
                {
                    EventLogger.LogError("iMESH", $"CallRejectionUtility.SetReleaseTimer() サーバー登録時エラー", ex);
                    //リトライ
                    SetReleaseTimer(DateTime.Now.AddSeconds(60), true);
                }
                
            }, releaseTime.Value, isRetry);
        }

        public Boolean IsInCallReject()
        {
            try
            {
                // Any exception, such as a missing settings object or list, is treated as not
                // rejecting.
                if (!Settings.CallRejection.UseCallRejection) return false;
                var list = Settings.UserAgentRejectList;
                if (list.RejectList.Count == 0) return false;
            }
            catch
            {
                return false;
            }
            return true;
        }

        #region Models
        /// <summary>
        /// Stored in Settings and copied through JSON, so every state that must survive is kept in
        /// public settable properties.
        /// </summary>
        [Serializable()]
        public class UserAgentRejectList
        {
            /// <summary>
            /// CreationTime identifies each list and is compared in ChangeRejectList to tell a
            /// newer list from a copy.
            /// </summary>
            public UserAgentRejectList()
            {
                RejectList = new List<RejectTsuuwaKbns>();
                CreationTime = DateTime.Now;
            }

            public UserAgentRejectList(List<RejectTsuuwaKbns> rejectList, Int32 minutes) : this()
            {
                // An empty or null list keeps the new empty list and gets no ReleaseTime;
                // otherwise, for example, 30 minutes gives ReleaseTime equal to CreationTime plus
                // 30 minutes, and TIMER_UNLIMITED leaves it null.
                if (rejectList?.Count > 0)
                {
                    RejectList = rejectList;

                    if (minutes != CallRejectionUtility.TIMER_UNLIMITED)
                    {
                        ReleaseTime = CreationTime.AddMinutes(minutes);
                    }
                }
            }

            public List<RejectTsuuwaKbns> RejectList { get; set; }

            public DateTime? ReleaseTime { get; set; }

            public DateTime CreationTime { get; set; }

            /// <summary>
            /// Clone メソッドの実装
            /// </summary>
            /// <returns></returns>
            public UserAgentRejectList Copy()
            {
                // A JSON round trip gives a separate RejectList while keeping ReleaseTime and
                // CreationTime.
                string json = JsonConvert.SerializeObject(this);
                return JsonConvert.DeserializeObject<UserAgentRejectList>(json);
            }
        }

        /// <summary>
        /// 予約タイマー
        /// </summary>
        private class TimerController
        {
            private CancellationTokenSource _cts;

            /// <summary>
            /// Set from the server status handler on another thread so the polling loop stops
            /// waiting at its next check.
            /// </summary>
            private Boolean executeImmediately = false;

            /// <summary>
            /// タイマーセット
            /// </summary>
            /// <param name="postProcess"></param>
            /// <param name="executionTime"></param>
            /// <param name="isRetry"></param>
            public void Set(Action<CancellationTokenSource> postProcess, DateTime executionTime, Boolean isRetry = false)
            {
                // Retry timers also listen for a server reconnect, which makes them fire without
                // waiting for executionTime.
                if (isRetry)
                {
                    Console.WriteLine("CallRejection : Set ServerStatusChanged");
                    Global.UserAgent.ServerStatusChanged += ExcecutePostProcess;
                }

                _cts = new CancellationTokenSource();
                Task.Run(() =>
                {
                    using (_cts)
                    {
                        while (true)
                        {
                            try
                            {
                                // Polls about every 10 seconds, so a release fires up to about 10
                                // seconds late; cancelling the token ends the wait and leaves the
                                // loop through the OperationCanceledException branch.
                                if (!executeImmediately && DateTime.Now.CompareTo(executionTime) < 0)
                                    Task.Delay(10010).Wait(_cts.Token);
                                else
                                {
                                    // The token source is passed in so the callback can check
                                    // whether it was cancelled while it waited for the lock.
                                    postProcess?.Invoke(_cts);
                                    break;
                                }
                            }
                            catch (OperationCanceledException)
                            {
                                break;
                            }
                            catch (Exception ex)
                            {
                                EventLogger.LogError("iMESH", "AlarmController.TimerController タイマー実行時エラー", ex);
                                break;
                            }
                        }
                    }
                    // Runs however the loop ends; removing a handler that was never added has no
                    // effect on the event.
                    Global.UserAgent.ServerStatusChanged -= ExcecutePostProcess;
                });
            }

            private void ExcecutePostProcess(object sender, ServerStatusChangedEventArgs e)
            {
                if (SessionServerConnectionStatus.Equal
                        .Equals(e?.ServerStatus?.SessionServerConnectionStatus))
                {
                    executeImmediately = true;
                }
            }

            /// <summary>
            /// タイマーキャンセル
            /// ロック処理が複雑になるため、キャンセルのロックはしない
            /// </summary>
            public void Cancel()
            {
                // Only signals the token; the polling task itself disposes the source when its
                // loop ends.
                _cts.Cancel();
            }
        }
        #endregion
    }
}
