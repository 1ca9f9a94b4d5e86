/*
 * Opens the dial screen preset for a chosen talk mode, or places a call at once, and records each
 * menu choice in analytics. Every Show method hands ShowModalPageAsync a factory that builds a
 * DialPage and fills its DialInputViewModel with a mode, a sub-type and a peer number or label.
 * The peer number comes from the peer being called back, or else from the last talk log.
 * ShowDialPageByPeer picks one of these pages from the peer's mode, or, on newer UI versions,
 * skips the page and calls through CallAsync, which checks the idle state, reports failures as
 * toasts and always invokes the done callback.
 */
using Microsoft.Maui.Controls;
using System;
using System.Threading.Tasks;
using Galrinor.Screens;
using Galrinor.Screens.Handy;
using Galrinor.Shared;
using Galrinor.Shared.Resx;
using Galrinor.Shared.Data.Local;
using Galrinor.Shared.Data;
using Plugin.Galrinor;
using System.Collections.Generic;
using Plugin.XamarinUtil.Logging;
using Microsoft.AppCenter.Analytics;
using Plugin.Galrinor.Models;

namespace Galrinor
{
    /// <summary>
    /// Holds no state of its own; every page preset is built inside the factory lambda, so nothing
    /// is read or set until the modal helper invokes it.
    /// </summary>
    public static class DialPageUtility
    {
        /// <summary>
        /// Presets an operator dial page; with a peer the label follows the peer's mode, otherwise
        /// it follows the last talk log, and with no log it falls back to the contact list.
        /// </summary>
        public static void ShowOperatorDialPage(Action done, bool pttPress = true, Peer peer = null)
        {
            ShowModalPageAsync(
                done,
                () => {
                    var page = new DialPage();
                    
                    // A peer means a callback from an incoming call, so the talk log is not
                    // consulted and the page returns early.
                    if (peer != null)
                    {
                        if (peer.Mode == TsuuwaModes.OperatorAll)
                        {
                            page.ViewModel.DialViewModel.DialInputViewModel.Mode = DialModes.Operator;
                            page.ViewModel.DialViewModel.DialInputViewModel.PeerNo = AppResources.Label_TalkMode_OperatorAll;
                        }
                        else
                        {
                            page.ViewModel.DialViewModel.DialInputViewModel.Mode = DialModes.Operator;
                            page.ViewModel.DialViewModel.DialInputViewModel.PeerNo = AppResources.Label_TalkMode_Operator;
                        }
                        return page;
                    }
                    // With pttPress true the filter is null, so the latest log of any mode is
                    // used; with false only Operator logs are searched. A Personal log found under
                    // pttPress true still yields the Operator label, since only OperatorAll picks
                    // the other label.
                    var lastTalkLog = EndCallUtility.GetLastTalkLog(pttPress ? (TsuuwaModes?)null : TsuuwaModes.Operator);
                    if (lastTalkLog != null)
                    {
                        page.ViewModel.DialViewModel.DialInputViewModel.Mode = DialModes.Operator;
                        if (lastTalkLog.Mode == TsuuwaModes.OperatorAll)
                        {
                            page.ViewModel.DialViewModel.DialInputViewModel.PeerNo = AppResources.Label_TalkMode_OperatorAll;
                        }
                        else
                        {
                            page.ViewModel.DialViewModel.DialInputViewModel.PeerNo = AppResources.Label_TalkMode_Operator;
                        }
                    }
                    else
                    {
                        page.ViewModel.DialViewModel.DialInputViewModel.Mode = DialModes.Operator;
                        // With no log at all, the peer field shows the display name of the first
                        // entry in the contact list.
                        page.ViewModel.DialViewModel.DialInputViewModel.PeerNo = page.ViewModel.DialViewModel.ContactListViewModel.ListItems[0].DisplayName;

                    }
                    return page;
                },
                "指令局"
            );
        }

        /// <summary>
        /// Always presets the operator-all label. It needs no peer or log, so ShowDialPageByPeer
        /// passes only the callback.
        /// </summary>
        public static void ShowOperatorAllDialPage(Action done)
        {
            ShowModalPageAsync(
                done,
                () => {
                    var page = new DialPage();
                    page.ViewModel.DialViewModel.DialInputViewModel.Mode = DialModes.Operator;
                    page.ViewModel.DialViewModel.DialInputViewModel.PeerNo = AppResources.Label_TalkMode_OperatorAll;
                    return page;
                },
                "指令局"
            );
        }

        /// <summary>
        /// Presets simultaneous mode. ShowDialPageByPeer routes here for a group peer whose number
        /// is "0".
        /// </summary>
        public static void ShowAllDialPage(Action done)
        {
            ShowModalPageAsync(
                done,
                () => {
                    var page = new DialPage();
                        page.ViewModel.DialViewModel.DialInputViewModel.Mode = DialModes.Simultaneous;
                        page.ViewModel.DialViewModel.DialInputViewModel.PeerNo = AppResources.Label_TalkMode_Simultaneous;
                        return page;
                },
                "一斉"
            );
        }

        /// <summary>
        /// Presets around mode with its fixed label. A peer's number is never used here.
        /// </summary>
        public static void ShowAroundDialPage(Action done)
        {
            ShowModalPageAsync(
                done,
                () => {
                    var page = new DialPage();
                        page.ViewModel.DialViewModel.DialInputViewModel.Mode = DialModes.Around;
                        page.ViewModel.DialViewModel.DialInputViewModel.PeerNo = AppResources.Label_TalkMode_Around;
                        return page;
                },
                "周辺通話"
            );
        }

        /// <summary>
        /// Presets a personal call as caller, filled from the callback peer, else from the last
        /// matching talk log, else left empty for the user to type.
        /// </summary>
        public static void ShowPersonalDialPage(Action done, bool pttPress = true, Peer peer = null)
        {
            ShowModalPageAsync(
                done,
                () => {
                    var page = new DialPage();
                    
                    if (peer != null)
                    {
                        // 着信からの掛け直しの場合
                        page.ViewModel.DialViewModel.DialInputViewModel.Mode = DialModes.Personal;
                        page.ViewModel.DialViewModel.DialInputViewModel.PersonalType = PersonalTypes.Caller;
                        page.ViewModel.DialViewModel.DialInputViewModel.PeerNo = peer.No;
                        return page;
                    }
                    // pttPress true searches logs of every mode, so the number of, say, a group
                    // log can be copied into this personal page. False limits the search to
                    // Personal logs.
                    var lastTalkLog = EndCallUtility.GetLastTalkLog(pttPress ? (TsuuwaModes?)null : TsuuwaModes.Personal);
                    if (lastTalkLog != null)
                    {
                        // 送信または着信履歴がある場合
                        page.ViewModel.DialViewModel.DialInputViewModel.PeerNo = lastTalkLog.No;
                    }
                    else
                    {
                        // 送信も着信もない場合
                        page.ViewModel.DialViewModel.DialInputViewModel.PeerNo = string.Empty;
                    }
                    // Mode and PersonalType are set after PeerNo on this path, while the peer path
                    // sets them first. Both paths end with the same two values.
                    page.ViewModel.DialViewModel.DialInputViewModel.Mode = DialModes.Personal;
                    page.ViewModel.DialViewModel.DialInputViewModel.PersonalType = PersonalTypes.Caller;

                    return page;
                },
                "個別"
            );
        }

        /// <summary>
        /// Presets a fixed-type group call. The talk log number "-1" counts as no history, so a log
        /// with No "-1" leaves the field empty instead of showing -1.
        /// </summary>
        public static void ShowGroupDialPage(Action done, bool pttPress = true, Peer peer = null)
        {
            ShowModalPageAsync(
                done,
                () => {
                    var page = new DialPage();
                    
                    if (peer != null)
                    {
                        // 着信からの掛け直しの場合
                        page.ViewModel.DialViewModel.DialInputViewModel.Mode = DialModes.Group;
                        page.ViewModel.DialViewModel.DialInputViewModel.GroupType = GroupTypes.Fixed;
                        page.ViewModel.DialViewModel.DialInputViewModel.PeerNo = peer.No;
                        return page;
                    }

                    // Mode and GroupType are set before the log lookup, so they hold even when no
                    // log is found.
                    page.ViewModel.DialViewModel.DialInputViewModel.Mode = DialModes.Group;
                    page.ViewModel.DialViewModel.DialInputViewModel.GroupType = GroupTypes.Fixed;
                    var lastTalkLog = EndCallUtility.GetLastTalkLog(pttPress ? (TsuuwaModes?)null : TsuuwaModes.Group);
                    if (lastTalkLog != null && lastTalkLog.No != "-1")
                    {
                        // 送信または着信履歴がある場合
                        page.ViewModel.DialViewModel.DialInputViewModel.PeerNo = lastTalkLog.No;
                    }
                    else
                    {
                        // 送信も着信もない場合
                        page.ViewModel.DialViewModel.DialInputViewModel.PeerNo = string.Empty;
                    }
                    return page;
                },
                "グループ"
            );
        }

        /// <summary>
        /// Presets a group-mode page with the Channel group type, filled from the peer, the last
        /// Channel log, or left empty. Unlike the group page, a log number of "-1" is copied as is.
        /// </summary>
        public static void ShowChannelDialPage(Action done, bool pttPress = true, Peer peer = null)
        {
            ShowModalPageAsync(
                done,
                () => {
                    var page = new DialPage();
                    
                    if (peer != null)
                    {
                        // 着信からの掛け直しの場合
                        page.ViewModel.DialViewModel.DialInputViewModel.Mode = DialModes.Group;
                        page.ViewModel.DialViewModel.DialInputViewModel.GroupType = GroupTypes.Channel;
                        page.ViewModel.DialViewModel.DialInputViewModel.PeerNo = peer.No;
                        return page;
                    }
                    
                    page.ViewModel.DialViewModel.DialInputViewModel.Mode = DialModes.Group;
                    page.ViewModel.DialViewModel.DialInputViewModel.GroupType = GroupTypes.Channel;
                    var lastTalkLog = EndCallUtility.GetLastTalkLog(pttPress ? (TsuuwaModes?)null : TsuuwaModes.Channel);
                    if (lastTalkLog != null)
                    {
                        // 送信または着信履歴がある場合
                        page.ViewModel.DialViewModel.DialInputViewModel.PeerNo = lastTalkLog.No;
                    }
                    else
                    {
                        // 送信も着信もない場合
                        page.ViewModel.DialViewModel.DialInputViewModel.PeerNo = string.Empty;
                    }
                    return page;
                },
                "チャンネル"
            );
        }

        /// <summary>
        /// Filters logs by ExtChannel, yet presets the same Group mode and Fixed group type as the
        /// group page. It records the same menu name as the channel page.
        /// </summary>
        public static void ShowExtChannelDialPage(Action done, bool pttPress = true, Peer peer = null)
        {
            ShowModalPageAsync(
                done,
                () => {
                    var page = new DialPage();
                    
                    if (peer != null)
                    {
                        // 着信からの掛け直しの場合
                        page.ViewModel.DialViewModel.DialInputViewModel.Mode = DialModes.Group;
                        page.ViewModel.DialViewModel.DialInputViewModel.GroupType = GroupTypes.Fixed;
                        page.ViewModel.DialViewModel.DialInputViewModel.PeerNo = peer.No;
                        return page;
                    }
                    page.ViewModel.DialViewModel.DialInputViewModel.Mode = DialModes.Group;
                    page.ViewModel.DialViewModel.DialInputViewModel.GroupType = GroupTypes.Fixed;
                    var lastTalkLog = EndCallUtility.GetLastTalkLog(pttPress ? (TsuuwaModes?)null : TsuuwaModes.ExtChannel);
                    if (lastTalkLog != null)
                    {
                        // 送信または着信履歴がある場合
                        page.ViewModel.DialViewModel.DialInputViewModel.PeerNo = lastTalkLog.No;
                    }
                    else
                    {
                        // 送信も着信もない場合
                        page.ViewModel.DialViewModel.DialInputViewModel.PeerNo = string.Empty;
                    }
                    return page;
                },
                "チャンネル"
            );
        }

        /// <summary>
        /// Presets monitoring mode with the caller personal type, filled from the callback peer or
        /// the last Monitoring log.
        /// </summary>
        public static void ShowMonitoringDialPage(Action done, bool pttPress = true, Peer peer = null)
        {
            ShowModalPageAsync(
                done,
                () => {
                    var page = new DialPage();
                    
                    if (peer != null)
                    {
                        // 着信からの掛け直しの場合
                        page.ViewModel.DialViewModel.DialInputViewModel.Mode = DialModes.Monitoring;
                        page.ViewModel.DialViewModel.DialInputViewModel.PersonalType = PersonalTypes.Caller;
                        page.ViewModel.DialViewModel.DialInputViewModel.PeerNo = peer.No;
                        return page;
                    }
                    
                    page.ViewModel.DialViewModel.DialInputViewModel.Mode = DialModes.Monitoring;
                    page.ViewModel.DialViewModel.DialInputViewModel.PersonalType = PersonalTypes.Caller;
                    var lastTalkLog = EndCallUtility.GetLastTalkLog(pttPress ? (TsuuwaModes?)null : TsuuwaModes.Monitoring);
                    if (lastTalkLog != null)
                    {
                        // 送信または着信履歴がある場合
                        page.ViewModel.DialViewModel.DialInputViewModel.PeerNo = lastTalkLog.No;
                    }
                    else
                    {
                        // 送信も着信もない場合
                        page.ViewModel.DialViewModel.DialInputViewModel.PeerNo = string.Empty;
                    }
                    return page;
                },
                "モニタリング"
            );
        }

        /// <summary>
        /// Dispatches a callback on a peer. When the UiVersion setting is empty or "1", a dial page
        /// matching peer.Mode opens for the user to confirm. Any other version calls the peer
        /// directly without a page.
        /// </summary>
        public static void ShowDialPageByPeer(Action done, Peer peer = null)
        {
            if (string.IsNullOrEmpty(Settings.UiVersion) || Settings.UiVersion == "1")
            {
                // peer.Mode is read without a null check. A mode with no case here opens nothing,
                // and done is not invoked by this method.
                switch (peer.Mode)
                {
                    case TsuuwaModes.Personal:
                    // DTMF personal peers share the personal page, and below, DTMF group peers
                    // share the group handling.
                    case TsuuwaModes.DtmfPersonal:
                        ShowPersonalDialPage(done, peer: peer);
                        break;
                    case TsuuwaModes.Around:
                        ShowAroundDialPage(done);
                        break;
                    case TsuuwaModes.Operator:
                        ShowOperatorDialPage(done, peer: peer);
                        break;
                    case TsuuwaModes.OperatorAll:
                        ShowOperatorAllDialPage(done);
                        break;
                    case TsuuwaModes.Group:
                    case TsuuwaModes.DtmfGroup:
                        // Group number "0" stands for the simultaneous call, so it opens that page
                        // instead of a group page preset to "0".
                        if (peer.No == "0")
                        {
                            ShowAllDialPage(done);
                        }
                        else
                        {
                            ShowGroupDialPage(done, peer: peer);
                        }
                        break;
                    case TsuuwaModes.Channel:
                        ShowChannelDialPage(done, peer: peer);
                        break;
                    case TsuuwaModes.ExtChannel:
                        ShowExtChannelDialPage(done, peer: peer);
                        break;
                    case TsuuwaModes.Monitoring:
                        ShowMonitoringDialPage(done, peer: peer);
                        break;
                }
            }
            else
            {
                // The call result is not awaited. CallAsync invokes done itself when the attempt
                // ends, whether it succeeded, failed or was skipped.
                CallAsync(done, peer);
            }
        }

        /// <summary>
        /// Passes the page factory and error message to ScreenTranslation with false as its last
        /// argument, then records the menu event. A failure in tracking is swallowed, so analytics
        /// can never stop a page from opening. Tracking runs as soon as the call returns and does
        /// not wait for the page.
        /// </summary>
        public static void ShowModalPageAsync(Action done, Func<Page> createPage, string trackEventName, string errorMsg = null)
        {
            ScreenTranslation.ShowModalPageAsync(done, createPage, errorMsg, false);
            try
            {
                TrackMenuEvent(trackEventName);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sends a MenuSelected event tagged with the customer code and menu name. It is skipped
        /// when no user agent exists yet, for example before sign-in completes.
        /// </summary>
        private static void TrackMenuEvent(string menu)
        {
            if (Global.UserAgent != null)
            {
                Analytics.TrackEvent(
                    "MenuSelected",
                    new Dictionary<string, string>
                    {
                        { "CustomerCode", Global.UserAgent.MyCustomerCd },
                        { "Menu", menu },
                    }
                );
            }
        }

        /// <summary>
        /// Places a call straight away without a dial page. Because it is async void, exceptions
        /// cannot reach the caller, so every failure is handled here and turned into a log entry
        /// and a toast.
        /// </summary>
        private static async void CallAsync(Action done, Peer peer)
        {
            try
            {
                // Returning here still runs the finally block, so done fires even when the agent
                // is busy.
                if (!CanCall())
                {
                    return;
                }
                if (Global.UserAgent != null && peer != null)
                {
                    // Runs the agent's Call on a thread-pool thread. Any exception it throws is
                    // rethrown at the await and lands in the catch below.
                    await Task.Run(() =>
                    {
                        Global.UserAgent.Call(peer);
                    });
                }
                
            }
            catch (Exception ex)
            {
                // PTTヘッドセットのボタン無効化を解除
                PttHeadsetUtility.ReleaseOnCallingFailure();

                // CallingFailureException reasons map to specific messages: NotAllowed,
                // NowMonitored and OnVoiceCall each get their own text. Any other reason keeps the
                // generic call error.
                if (ex is CallingFailureException)
                {
                    var fe = ex as CallingFailureException;
                    var msg = AppResources.Msg_Error_Call;
                    if (fe.FailReason == CallingFailureException.FailReasons.NotAllowed)
                    {
                        msg = AppResources.Msg_CallFailure_NotAllowed;
                    }
                    else if (fe.FailReason == CallingFailureException.FailReasons.NowMonitored)
                    {
                        msg = AppResources.Msg_CallFailure_NowMonitored;
                    }
                    else if (fe.FailReason == CallingFailureException.FailReasons.OnVoiceCall)
                    {
                        msg = AppResources.Msg_CallFailure_OnVoiceCall;
                    }
                    EventLogger.LogError(
                        "GalrinorXamarinSDK",
                        msg,
                        fe
                    );
                    // The second ShowToast argument is true only for the Handy layout, so the
                    // toast is shown differently on that layout.
                    DependencyService.Get<IEntryAlertService>().ShowToast(
                        msg,
                        ViewSettings.Layout == GalrinorViewLayouts.Handy);
                }
                else
                {
                    // Any exception other than CallingFailureException is reported with the
                    // antenna-level message.
                    var msg = AppResources.Msg_CallFailure_AntenaLevel;
                    EventLogger.LogError(
                        "GalrinorXamarinSDK",
                        msg,
                        ex
                    );
                    DependencyService.Get<IEntryAlertService>().ShowToast(
                        msg,
                        ViewSettings.Layout == GalrinorViewLayouts.Handy);
                }
            }
            finally
            {
                // Invoked after success, failure or an early return, so the caller's completion
                // step always runs once per call attempt.
                done();
            }
        }

        /// <summary>
        /// Allows a call only while a user agent exists and its talk status is Idle. During any
        /// other status, or before the agent exists, it returns false.
        /// </summary>
        private static bool CanCall()
        {
            if (Global.UserAgent != null && Global.UserAgent.TalkStatus == GalrinorTalkStatus.Idle)
            {
                return true;
            }

            return false;
        }
    }
}
