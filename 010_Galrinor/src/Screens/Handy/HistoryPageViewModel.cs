/*
 * Builds the call-history list for the handheld history screen and turns a chosen row into
 * playback or a redial. RefleshLayout reads Global.UserAgent.TalkLogs and converts up to 100 logs
 * into TalkLogItem rows with labels, icons, dates and durations. It publishes them through
 * TalkLogData, whose setter selects the first row. SelectedTalkLog keeps at most one row
 * highlighted by swapping background colours. Taps arrive through ItemSelectedCommand and hardware
 * keys through OnKeyEvent, and both end in Select. Select builds a Peer from the row and opens
 * either the log player or the dial page, using _pageShowBlocking to ignore further selections
 * until the opened page reports back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Plugin.Chat;

using Microsoft.Maui.Controls;
using Plugin.Galrinor.Models;
using Plugin.Galrinor;

using Galrinor.Shared;
using Galrinor.Shared.Data;
using Galrinor.Shared.Resx;
using Microsoft.Maui;
using Microsoft.Maui.Graphics.Platform;
using Microsoft.Maui.Graphics;
using Plugin.XamarinUtil.Logging;
using Settings = Galrinor.Shared.Data.Local.Settings;

namespace Galrinor.Screens.Handy
{
    public class HistoryPageViewModel : ViewModelBase, IKeyEventHandler
    {
        /// <summary>
        /// Holds the first entry of TalkLogs from the last rebuild; RefleshLayout compares its
        /// TimePoint with the current first entry to skip rebuilding when nothing new has arrived,
        /// and sets it to null when the log list is empty.
        /// </summary>
        private TalkLog _lastTalkLog = null;
        private ObservableCollection<TalkLogItem> _talkLogData;
        private TalkLogItem _selectedTalkLog;

        /// <summary>
        /// Static, so loaded ImageSource objects are shared by every instance of this view model
        /// and each resource path is created only once.
        /// </summary>
        private static Dictionary<string, ImageSource> _icons = new Dictionary<string, ImageSource>();
        /// <summary>
        /// Returns the cached image for an embedded resource path, creating it on the first
        /// request, so icons repeated across many rows reuse one object.
        /// </summary>
        private static ImageSource GetIcon(string resource)
        {
            if (!_icons.ContainsKey(resource))
            {
                _icons[resource] = ImageSource.FromResource(resource);
            }
            return _icons[resource];
        }

        #region Initializer

        public HistoryPageViewModel()
        {
            SetupCommands();
        }

        #endregion
        #region Icon

        /// <summary>
        /// Set by Select before it opens a page, and cleared by the page-closed callbacks or by the
        /// error path; while it is true Select returns at once, so double taps or repeated keys
        /// cannot open a second page.
        /// </summary>
        private bool _pageShowBlocking = false;

        #endregion Button style commands

        #region Button Title

        public string NavigationBarTitle
        {
            get { return AppResources.TopMenu_History; }
        }

        #endregion Button titles

        #region Sample data section

        /// <summary>
        /// Updates the contents from the talk logs.
        /// </summary>
        public void RefleshLayout()
        {
            //画面押下時不要な再取得を抑制するため
            if (_lastTalkLog != null && Global.UserAgent.TalkLogs.Count() > 0 && _lastTalkLog.TimePoint == Global.UserAgent.TalkLogs.First().TimePoint)
            {
                // No new log has arrived since the last build, so the existing rows and selection
                // are kept.
                return;
            }

            if (Global.UserAgent.TalkLogs.Count() > 0)
            {
                _lastTalkLog = Global.UserAgent.TalkLogs.First();
            }
            else
            {
                _lastTalkLog = null;
            }

            string path;
            // Icons come from separate phone and tablet resource folders; every icon name below is
            // appended to this prefix, for example path + "talk_success.png".
            if (Device.Idiom == TargetIdiom.Phone)
            {
                path = "Galrinor.Images.phone.";
            }
            else
            {
                path = "Galrinor.Images.tablet.";
            }

            ObservableCollection<TalkLogItem> result = new ObservableCollection<TalkLogItem>();
            // Collects missed calls that are not yet confirmed while the rows are built; after the
            // loop they are passed to SetConfirmTalkLog in one call.
            List<TalkLog> toConfirm = new List<TalkLog>();

            Group[] groups;
            try
            {
                // Groups are fetched once before the loop so each row can look up its group name
                // without another call.
                groups = Global.UserAgent.GetAllGroups().ToArray();
            }
            catch
            {
                throw;
            }

            foreach (TalkLog talkLog in Global.UserAgent.TalkLogs)
            {

                var item = new TalkLogItem();

                string s = "";
                if (talkLog.HacchakuKbn == HacchakuKbns.Outgoing) { s = AppResources.HistoryPage_Label_Call; }
                else { s = AppResources.HistoryPage_Label_Incoming; }

                // Only unanswered calls get the missed suffix. The unconfirmed icon appears only
                // for a missed call that has not been confirmed; every other row shows the
                // confirmed icon.
                if (!talkLog.Responded)
                {
                    s += string.Format("：{0}", AppResources.HistoryPage_Label_Missed);

                    if (!talkLog.Confirmed)
                    {
                        item.ConfirmIcon = GetIcon(path + "talk_unconfirmed.png");
                        toConfirm.Add(talkLog);
                    }
                    else
                    {
                        item.ConfirmIcon = GetIcon(path + "talk_confirmed.png");
                    }
                }
                else
                {
                    item.ConfirmIcon = GetIcon(path + "talk_confirmed.png");
                }


                string f = "";
                if (talkLog.IsCompulsion)
                {
                    f = string.Format(" ( {0} )", AppResources.HistoryPage_Label_Forced);
                }

                string i = "";
                string mode = "";
                item.Mode = talkLog.Mode;
                item.No = talkLog.No;

                // Chooses the mode icon and label. Forced calls use the _f variant of the icon,
                // except Tel, which always uses personal.png. In Group mode, No "0" marks a
                // simultaneous call rather than a numbered group. A mode not listed leaves i
                // empty, so the icon path is only the folder prefix.
                switch (talkLog.Mode)
                {
                    case TsuuwaModes.Operator:
                        i = talkLog.IsCompulsion ? "operator_f.png" : "operator.png";
                        mode = AppResources.HistoryPage_Label_Operator;
                        break;
                    case TsuuwaModes.OperatorAll:
                        i = talkLog.IsCompulsion ? "operator_f.png" : "operator.png";
                        mode = AppResources.HistoryPage_Label_OperatorAll;
                        break;
                    case TsuuwaModes.Around:
                        i = talkLog.IsCompulsion ? "around_f.png" : "around.png";
                        mode = AppResources.HistoryPage_Label_Around;
                        break;
                    case TsuuwaModes.Group:
                        if (talkLog.No == "0")
                        {
                            i = talkLog.IsCompulsion ? "simultaneous_f.png" : "simultaneous.png";
                            mode = AppResources.HistoryPage_Label_Simultaneous;
                        }
                        else
                        {
                            i = talkLog.IsCompulsion ? "group_f.png" : "group.png";
                            mode = AppResources.HistoryPage_Label_Group;
                        }
                        break;
                    case TsuuwaModes.Channel:
                    case TsuuwaModes.IMGCChannel:
                        i = talkLog.IsCompulsion ? "channel_f.png" : "channel.png";
                        mode = AppResources.HistoryPage_Label_Channel;
                        break;
                    case TsuuwaModes.Personal:
                        i = talkLog.IsCompulsion ? "personal_f.png" : "personal.png";
                        mode = AppResources.HistoryPage_Label_Personal;
                        break;
                    case TsuuwaModes.Tel:
                        i = "personal.png";
                        mode = AppResources.HistoryPage_Label_Tel;
                        break;
                    case TsuuwaModes.Monitoring:
                        i = talkLog.IsCompulsion ? "monitoring_f.png" : "monitoring.png";
                        mode = AppResources.HistoryPage_Label_Monitoring;
                        break;
                }
                item.ModeIcon = GetIcon(path + i);

                // Example: an outgoing, unanswered, forced group call reads 【Call：Missed】Group (
                // Forced ) in the localized labels.
                item.InfoTop = string.Format("【{0}】{1}{2}", s, mode, f);

                // Failed calls are dimmed and show dashes instead of a duration. For successful
                // calls Duration is split into minutes and seconds; for example, 125 gives 02 and
                // 05.
                if (talkLog.IsSuccess)
                {
                    item.StatusIcon = GetIcon(path + "talk_success.png");
                    item.TextOpacity = 1;
                    item.IconOpacity = 1;
                    item.TalkTime = (talkLog.Duration / 60).ToString("D2") + AppResources.HistoryPage_Lable_Minute + " " + (talkLog.Duration % 60).ToString("D2") + AppResources.HistoryPage_Label_Second;
                }
                else
                {
                    item.StatusIcon = GetIcon(path + "talk_ng.png");
                    item.TextOpacity = 0.6;
                    item.IconOpacity = 0.5;
                    item.TalkTime = "- - " + AppResources.HistoryPage_Lable_Minute + " - - " + AppResources.HistoryPage_Label_Second;
                }
                // Secondary line that names the other party. It stays empty for modes not handled
                // below, which hides the line through InfoBottomIsVisible.
                string n = "";

                if (talkLog.Mode == TsuuwaModes.Group)
                {
                    if (talkLog.No != "0")
                    {
                        // When the group is unknown or its name equals its code, the generic group
                        // label and the number are shown instead of the code twice.
                        Group group = groups.FirstOrDefault(p => p.Cd == talkLog.No);
                        if (group != null && group.Cd != group.Name)
                        {
                            n += "  " + group.Cd + AppResources.Colon + group.Name;
                        }
                        else
                        {
                            n += "  " + AppResources.HistoryPage_Label_Group + AppResources.Colon + talkLog.No;
                        }
                    }
                    else
                    {
                        n += "  " + talkLog.FromNo;
                    }
                }
                else if (talkLog.Mode == TsuuwaModes.Channel || talkLog.Mode == TsuuwaModes.IMGCChannel)
                {
                    n += "  " + talkLog.No;
                }
                else if (talkLog.Mode == TsuuwaModes.Personal || talkLog.Mode == TsuuwaModes.Tel)
                {
                    // Agents are matched by comparing their code, as a string, with the log
                    // number; the name is added only when it differs from the code.
                    UserAgent agent = Global.UserAgent.OtherAgents().FirstOrDefault(p => p.Cd.ToString() == talkLog.No);
                    if (agent != null && agent.Cd.ToString() != agent.Name)
                    {
                        n += "  " + "[" + talkLog.No + "]" + agent.Name;
                    }
                    else
                    {
                        n += "  " + talkLog.No;
                    }
                }
                else if (talkLog.Mode == TsuuwaModes.Operator || talkLog.Mode == TsuuwaModes.OperatorAll ||
                        talkLog.Mode == TsuuwaModes.Around)
                {
                    n += "  " + talkLog.FromNo;
                }
                else if (talkLog.Mode == TsuuwaModes.Monitoring)
                {
                    n += "  " + talkLog.No;
                }

                item.InfoBottom = n;
                item.InfoBottomIsVisible = !string.IsNullOrEmpty(n);

                // Dates are compared as formatted text. Today shows only the time, the current
                // year drops the year, and older entries show the full date.
                if (talkLog.TimePoint.ToString("yyyy/MM/dd") == DateTime.Now.ToString("yyyy/MM/dd"))
                {
                    item.TalkDate = talkLog.TimePoint.ToString("HH:mm");
                }
                else if (talkLog.TimePoint.ToString("yyyy") == DateTime.Now.ToString("yyyy"))
                {
                    item.TalkDate = talkLog.TimePoint.ToString("MM/dd HH:mm");
                }
                else
                {
                    item.TalkDate = talkLog.TimePoint.ToString("yyyy/MM/dd HH:mm");
                }

                item.TalkLog = talkLog;

                result.Add(item);

                // The list is capped at 100 rows; logs beyond that are neither displayed nor
                // collected for confirmation.
                if (result.Count == 100)
                {
                    break;
                }
            }

            // This assignment raises the change notification and selects the first row. The
            // missed-call selection below must come after it, or the setter would overwrite that
            // choice.
            TalkLogData = result;

            if (toConfirm.Count > 0)
            {
                if(Settings.NotificationMissedCallBackEnable)
                {
                    // With missed-call callback enabled, the selection moves to the first row that
                    // is an unanswered and unconfirmed call.
                    SelectedTalkLog = _talkLogData.FirstOrDefault(p => !p.TalkLog.Responded && !p.TalkLog.Confirmed);
                }
                Global.UserAgent.SetConfirmTalkLog(toConfirm);

                try
                {
                    // Notifies subscribers that the talk logs changed; a failure is only logged,
                    // so the rebuilt list stays in place.
                    MessagingCenter.Send("ShowHistoryPage", "UpdateTalkLog");
                }
                catch (Exception e)
                {
                    EventLogger.LogError("iMESH", "MessagingCenter.Send(UpdateTalkLog) Failed.", e);
                }
            }
        }

        public ObservableCollection<TalkLogItem> TalkLogData
        {
            get { return _talkLogData; }
            // Replacing the collection resets the selection: the first row when there are rows,
            // otherwise null.
            set
            {
                _talkLogData = value;
                OnPropertyChanged("TalkLogData");
                if (_talkLogData != null && _talkLogData.Count > 0)
                {
                    SelectedTalkLog = _talkLogData.FirstOrDefault();
                }
                else
                {
                    SelectedTalkLog = null;
                }
            }
        }

        public TalkLogItem SelectedTalkLog
        {
            get { return _selectedTalkLog; }
            set
            {
                // Assigning the same item does nothing. Otherwise the new row gets the highlight
                // colour from the application resources and the previous row is reset to
                // transparent.
                if (_selectedTalkLog != value)
                {
                    if (value != null)
                    {
                        value.BackgroundColor = (Color)Application.Current.Resources["BackgroundColor_HeighLight"];
                    }
                    if (_selectedTalkLog != null)
                    {
                        _selectedTalkLog.BackgroundColor = Colors.Transparent;
                    }
                    _selectedTalkLog = value;
                    OnPropertyChanged("SelectedTalkLog");
                }
            }
        }

        // ItemSelectedCommand
        public ICommand ItemSelectedCommand { get; protected set; }

        #endregion Sample data section
        #region Initializer helpers

        private void SetupCommands()
        {
            // Tapping a row plays its log (isPlay true), the same action as the centre key.
            ItemSelectedCommand = new Command<TalkLogItem>(
                item =>
                {
                    Select(item, true);
                });
        }

        #endregion Initializer helpers

        #region KeyEvent

        /// <summary>
        /// Handles hardware keys. It returns true for every key it recognises, even when nothing
        /// changes, and false for the rest so other handlers can take them. With no row selected,
        /// IndexOf gives -1, so Down or Right selects row 0 and Up or Left does nothing.
        /// </summary>
        public bool OnKeyEvent(string keyEvent)
        {
            int index = 0;
            switch (keyEvent)
            {
                case "DownKeyDown":
                case "RightKeyDown":
                    index = TalkLogData.IndexOf(SelectedTalkLog);
                    if (TalkLogData.Count > index + 1)
                    {
                        SelectedTalkLog = TalkLogData[index + 1];
                    }
                    return true;
                case "UpKeyDown":
                case "LeftKeyDown":
                    index = TalkLogData.IndexOf(SelectedTalkLog);
                    if (TalkLogData.Count > index - 1 && index - 1 >= 0)
                    {
                        SelectedTalkLog = TalkLogData[index - 1];
                    }
                    return true;
                case "CenterKeyDown":
                    if (SelectedTalkLog != null)
                    {
                        Select(SelectedTalkLog, true);
                    }
                    return true;
                case "MicPressed":
                case "MicPressHold":
                case "CallKeyDown":
                    if (SelectedTalkLog != null)
                    {
                        // With long-press-to-talk enabled the call key is consumed without
                        // dialling; the mic events still dial.
                        if (keyEvent == "CallKeyDown" && Settings.LongPressToTalk)
                        {
                            return true;
                        }
                        Select(SelectedTalkLog, false);
                    }
                    return true;
                default:
                    return false;
            }
        }

        #endregion

        /// <summary>
        /// Maps the row's mode to a Peer, then opens either the talk-log player (isPlay) or the
        /// dial page for that peer.
        /// </summary>
        private void Select(TalkLogItem log, bool isPlay = false)
        {
            if (_pageShowBlocking)
            {
                return;
            }
            _pageShowBlocking = true;
            try
            {
                Peer peer = null;
                switch (log.Mode)
                {
                    case TsuuwaModes.Operator:
                        // An incoming operator call is returned as a personal call to its sender;
                        // an outgoing one repeats the operator mode with an empty id.
                        if (log.TalkLog.HacchakuKbn == HacchakuKbns.Incoming)
                        {
                            peer = new Peer(log.TalkLog.FromNo) { Mode = TsuuwaModes.Personal };
                        }
                        else
                        {
                            peer = new Peer(string.Empty) { Mode = TsuuwaModes.Operator };
                        }
                        break;
                    case TsuuwaModes.OperatorAll:
                        if (log.TalkLog.HacchakuKbn == HacchakuKbns.Incoming)
                        {
                            peer = new Peer(log.TalkLog.FromNo) { Mode = TsuuwaModes.Personal };
                        }
                        else
                        {
                            peer = new Peer(string.Empty) { Mode = TsuuwaModes.OperatorAll };
                        }
                        break;
                    case TsuuwaModes.Around:
                        peer = new Peer(string.Empty) { Mode = TsuuwaModes.Around };
                        break;
                    case TsuuwaModes.Group:
                        peer = new Peer(log.No) { Mode = TsuuwaModes.Group };
                        break;
                    case TsuuwaModes.Channel:
                        peer = new Peer(log.No) { Mode = TsuuwaModes.Channel };
                        break;
                    case TsuuwaModes.IMGCChannel:
                        // No holds the group code and the channel number joined by '#'; for
                        // example, "12#3" gives GroupCd "12" and ChannelNo "3". A value without
                        // '#' throws, and the catch below turns that into an error toast.
                        peer = new Peer(log.No) { Mode = TsuuwaModes.IMGCChannel, Channel = new Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages.Channel() { GroupCd = log.No.Split('#')[0], ChannelNo = log.No.Split('#')[1] } };
                        break;
                    case TsuuwaModes.Personal:
                        peer = new Peer(log.No) { Mode = TsuuwaModes.Personal };
                        break;
                    case TsuuwaModes.Tel:
                        peer = new Peer(log.No) { Mode = TsuuwaModes.Tel };
                        break;
                    case TsuuwaModes.Monitoring:
                        peer = new Peer(log.No) { Mode = TsuuwaModes.Monitoring };
                        break;
                }

                if (peer != null)
                {
                    if (isPlay)
                    {
                        // The first delegate runs when the page flow finishes and clears the
                        // block; the second creates the player page for this row and peer.
                        DialPageUtility.ShowModalPageAsync(
                            () =>
                            {
                                _pageShowBlocking = false;
                            },
                            () =>
                            {
                                return new TalkLogPlayerPage(log, peer);
                            }, "通話履歴");
                    }
                    else
                    {
                        DialPageUtility.ShowDialPageByPeer(
                            () =>
                            {
                                _pageShowBlocking = false;
                            },
                            peer);
                    }
                }
            }
            catch
            {
                // The blocking flag is cleared on this path, so further selections are accepted.
                _pageShowBlocking = false;
                DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Msg_Call_Error);
            }
        }

        /// <summary>
        /// Row model bound by the list. Only BackgroundColor raises change notifications, so
        /// RefleshLayout fills every other property before the item is added.
        /// </summary>
        public class TalkLogItem : ViewModelBase
        {
            public string InfoTop { get; set; }
            public string InfoBottom { get; set; }
            public bool InfoBottomIsVisible { get; set; }
            public TsuuwaModes Mode { get; set; }
            public ImageSource ModeIcon { get; set; }
            public string No { get; set; }
            public double IconOpacity { get; set; }
            public double TextOpacity { get; set; }
            public ImageSource StatusIcon { get; set; }
            public string TalkDate { get; set; }
            public string TalkTime { get; set; }
            public TalkLog TalkLog { get; set; }

            public ImageSource ConfirmIcon { get; set; }


            private Color _backgroundColor;
            public Color BackgroundColor
            {
                get { return _backgroundColor; }
                set { _backgroundColor = value; OnPropertyChanged("BackgroundColor"); }
            }
        }
    }
}
