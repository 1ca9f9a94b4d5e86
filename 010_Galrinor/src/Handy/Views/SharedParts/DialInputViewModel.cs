/*
 * Holds the state of a dial pad and turns it into a call: the dialed number, the dial mode and its
 * sub-types, and a forced-call flag. Key presses go through CanPressNumKey and then PressNumKey,
 * which append the normalized key to PeerNo. A gap of more than 3000 ms since the last accepted
 * press or clear starts a new entry. PeerName and ModeName are labels derived from PeerNo, mode
 * and type, and the setters raise change notifications for them. CallAsync checks CanCall, builds
 * a Peer for the current mode and sends it through the user agent from the factory given at
 * construction, then reports a failure as a toast or an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;
using Galrinor.Shared.ViewHelpers;
using Microsoft.Maui.Controls;
using Plugin.Galrinor;
using Plugin.Galrinor.Models;
using Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages;
using Galrinor.Shared.Resx;
using System.Text.RegularExpressions;
using Channel = Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages.Channel;
using Group = Plugin.Galrinor.Models.Group;

namespace Galrinor.Handy.Views.SharedParts
{
    /// <summary>
    /// Relies on ViewModelBase's OnPropertyChanged to update bound views; the setters pass property
    /// names as string literals, so renaming a property means updating those strings too.
    /// </summary>
    public class DialInputViewModel : ViewModelBase, IDisposable
    {
        /// <summary>
        /// Selects the input rules: v1 infers PersonalType from the length of the number as it is
        /// typed, while v2 leaves PersonalType as set and uses it to choose the length limit.
        /// </summary>
        public enum ViewVersion
        {
            v1 = 0,
            v2 = 1
        };

        /// <summary>
        /// Invoked each time a user agent is needed rather than stored once, so each call site
        /// checks the result for null.
        /// </summary>
        private Func<IUserAgent> _userAgent;
        /// <summary>
        /// Time of the last accepted key press or clear; because it starts at MinValue, the first
        /// press always counts as a fresh entry.
        /// </summary>
        private DateTime _lastPressTime = DateTime.MinValue;
        private ViewVersion _viewVersion { get; set; } = ViewVersion.v1;

        /// <summary>
        /// Mode is assigned through the property, but its backing field already holds Personal, so
        /// the setter raises no notifications here.
        /// </summary>
        public DialInputViewModel(Func<IUserAgent> ua, ViewVersion viewVersion = ViewVersion.v1)
        {
            _userAgent = ua;
            _viewVersion = viewVersion;
            Mode = DialModes.Personal;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Length is read without a null check in several methods, so this must stay non-null.
        /// </summary>
        private string _peerNo = "";

        /// <summary>
        /// Always notifies PeerName as well, because that label is looked up from the number.
        /// </summary>
        public string PeerNo
        {
            get { return _peerNo; }
            set
            {
                _peerNo = value;
                OnPropertyChanged("PeerNo");
                OnPropertyChanged("PeerName");
            }
        }

        /// <summary>
        /// Resolves the number through GetCurrentUaOrGroup and shows the match's name. In
        /// Dispatcher, Simultaneous and Around the lookup returns PeerNo itself, so the name equals
        /// PeerNo and the label comes out empty. It is also empty when nothing matches.
        /// </summary>
        public string PeerName
        {
            get
            {
                var ugp = GetCurrentUaOrGroup();
                var name = string.Empty;

                if (ugp != null)
                {
                    if (ugp is UserAgent ua)
                    {
                        name = ua.Name;
                    }
                    else if (ugp is Group gp)
                    {
                        name = gp.Name;
                    }
                    else
                    {
                        name = ugp.ToString();
                    }
                }

                // Hides a name that only repeats the number, for example a Name of "101" while
                // PeerNo is "101".
                if (name.Equals(PeerNo)) return string.Empty;

                return name;
            }
        }

        private DialModes _mode = DialModes.Personal;

        /// <summary>
        /// Also notifies CanGroupTalk and PeerName, since both depend on the mode; PeerNo is left
        /// unchanged.
        /// </summary>
        public DialModes Mode
        {
            get { return _mode; }
            set
            {
                if (_mode != value)
                {
                    _mode = value;
                    OnPropertyChanged("Mode");
                    OnPropertyChanged("ModeName");
                    OnPropertyChanged("CanGroupTalk");
                    OnPropertyChanged("PeerName");
                }
            }
        }

        /// <summary>
        /// Builds the header label from the mode plus its sub-type; in Wide mode, a GroupType other
        /// than Group or Channel falls through to the combined label.
        /// </summary>
        public string ModeName
        {
            get
            {
                var modeName = "";

                switch (_mode)
                {
                    case DialModes.Personal:
                        if (PersonalType == PersonalTypes.Phone)
                        {
                            modeName = AppResources.Label_DialMode_Tel;
                        }
                        else
                            modeName = AppResources.Label_DialMode_Personal;
                        break;
                    case DialModes.Wide:
                        if (GroupType == GroupTypes.Group)
                        {
                            modeName = AppResources.Label_DialMode_Group;
                        }
                        else if (GroupType == GroupTypes.Channel)
                        {
                            modeName = AppResources.Label_DialMode_Channel;
                        }
                        else
                        {
                            modeName = AppResources.Label_DialMode_GroupChannel;
                        }

                        break;
                    case DialModes.Simultaneous:
                        modeName = AppResources.TopMenu_Simultaneous;
                        break;
                    case DialModes.Dispatcher:
                        modeName = AppResources.TopMenu_Operator;
                        // In Dispatcher mode PeerNo holds a label text rather than digits, so the
                        // all-operators choice is recognized by comparing it with that resource
                        // string.
                        if(PeerNo == AppResources.Label_TalkMode_OperatorAll){
                            modeName = AppResources.TopMenu_OperatorAll;
                        }
                        break;
                    case DialModes.Around:
                        modeName = AppResources.TopMenu_Around;
                        break;
                    case DialModes.Monitoring:
                        modeName = AppResources.TopMenu_Monitoring;
                        break;
                    default:
                        modeName = string.Empty;
                        break;
                }

                // When IsForce is set, the short forced-call label is appended in parentheses to
                // whichever name was picked.
                return IsForce ? modeName + " (" + AppResources.Label_ForcedCall_Short + ")" : modeName;
            }
        }

        private PersonalTypes _personalType = PersonalTypes.Personal;

        /// <summary>
        /// Phone makes CallAsync send the text as a telephone number (TelPersonal) instead of a
        /// numeric personal code; a change notifies ModeName only.
        /// </summary>
        public PersonalTypes PersonalType
        {
            get { return _personalType; }
            set
            {
                if (_personalType != value)
                {
                    _personalType = value;
                    OnPropertyChanged("ModeName");
                }
            }
        }

        private GroupTypes _groupType = GroupTypes.Group;

        /// <summary>
        /// Switching type clears PeerNo because the formats differ: a group is 0–255 with an
        /// optional #channel part, a channel is up to 999.
        /// </summary>
        public GroupTypes GroupType
        {
            get { return _groupType; }
            set
            {
                if (_groupType != value)
                {
                    _groupType = value;
                    PeerNo = "";
                    OnPropertyChanged("GroupType");
                    OnPropertyChanged("ModeName");
                }
            }
        }

        public bool _isForce = false;

        /// <summary>
        /// Only affects the ModeName suffix; CallAsync takes its forced flag as a parameter instead
        /// of reading this.
        /// </summary>
        public bool IsForce
        {
            get { return _isForce; }
            set
            {
                if (_isForce != value)
                {
                    _isForce = value;
                    OnPropertyChanged("IsForce");
                    OnPropertyChanged("ModeName");
                }
            }
        }

        public bool CanGroupTalk
        {
            get { return Mode == DialModes.Wide; }
        }

        /// <summary>
        /// Phone dialing is only available in the Japan usage region; in v1 this decides whether a
        /// long number becomes a phone number.
        /// </summary>
        public bool CanTelTalk
        {
            get { return Settings.UsageRegion == UsageRegions.Japan; }
        }

        /// <summary>
        /// Dispatcher, Around and Simultaneous need no numeric target, though Dispatcher needs some
        /// label in PeerNo. Every other mode needs PeerNo to parse through GetPeerNoAsShort, where
        /// a negative result means invalid. In every case the global user agent must be in Standby.
        /// </summary>
        internal bool CanCall()
        {
            if (Mode == DialModes.Dispatcher || Mode == DialModes.Around || Mode == DialModes.Simultaneous)
            {
                if (Mode == DialModes.Dispatcher && PeerNo.Length == 0)
                {
                    return false;
                }
            }
            else
            {
                // GetPeerNoAsShort already returns -1 for an empty PeerNo, so an empty string
                // fails here before the length check.
                if (GetPeerNoAsShort() < 0)
                {
                    return false;
                }

                if (PeerNo.Length == 0)
                {
                    return false;
                }
            }

            if (Global.UserAgent != null
                && Global.UserAgent.TalkStatus == GalrinorTalkStatus.Standby)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Maps each mode to its admin force-call permission; Wide is allowed if either group or
        /// channel forcing is permitted, and Monitoring never allows it.
        /// </summary>
        internal bool CanForce()
        {
            switch (Mode)
            {
                case DialModes.Personal:
                    return Settings.AdminSettings.FunctionRestrictions.ForceCallIndividual;

                case DialModes.Wide:
                    return Settings.AdminSettings.FunctionRestrictions.ForceCallGroup ||
                           Settings.AdminSettings.FunctionRestrictions.ForceCallChannel;

                case DialModes.Simultaneous:
                    return Settings.AdminSettings.FunctionRestrictions.ForceCallAll;

                case DialModes.Dispatcher:
                    return Settings.AdminSettings.FunctionRestrictions.ForceCallDispatcher;

                case DialModes.Around:
                    return Settings.AdminSettings.FunctionRestrictions.ForceCallAround;

                case DialModes.Monitoring:
                    return false;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Decides whether key may be appended. A press more than 3000 ms after the previous one
        /// starts a new number (PressNumKey clears PeerNo first), so length limits only apply
        /// within that window.
        /// </summary>
        internal bool CanPressNumKey(string key)
        {
            var now = DateTime.Now;
            const int INPUT_FIXED_INTERVAL = 3000; //ms
            // Same timeout rule as in PressNumKey and Clear: more than 3000 ms since the last
            // press means this key begins a new entry.
            bool elapsedLimitTime = (now - _lastPressTime).TotalMilliseconds > INPUT_FIXED_INTERVAL;

            if (Mode == DialModes.Dispatcher || Mode == DialModes.Around || Mode == DialModes.Simultaneous)
            {
                // These modes accept no digit input at all.
                return false;
            }

            // if key is "0"
            if ((key == "0" || key == "０"))
            {
                // if mode wide and (empty string or Elapsed Limit of time)
                if ((Mode == DialModes.Wide) &&
                    (string.IsNullOrEmpty(PeerNo) || elapsedLimitTime))
                {
                    // A Wide number cannot start with 0, whether the field is empty or the key
                    // starts a new entry after the timeout.
                    return false;
                }
            }

            // if key is "#"
            if ((key == "#" || key == "＃"))
            {
                // The # separates group and channel, so it is only allowed in Wide mode with Group
                // type, never as the first character of an entry, and only once.
                if(Mode != DialModes.Wide || GroupType != GroupTypes.Group){
                    return false;
                }

                if (string.IsNullOrEmpty(PeerNo) || elapsedLimitTime)
                {
                    return false;
                }

                if (ToNarrowNumber(PeerNo).Contains("#"))
                {
                    return false;
                }
            }

            // Any other key that starts a new entry is accepted, because PeerNo is cleared before
            // the key is appended.
            if (elapsedLimitTime)
            {
                return true;
            }

            if (Mode == DialModes.Personal)
            {
                // v1 picks the limit by region because PersonalType is still being inferred, and
                // v2 picks it by the chosen PersonalType. A phone number allows up to 12
                // characters and a personal code up to 4.
                if (_viewVersion == ViewVersion.v1)
                {
                    if (CanTelTalk)
                    {
                        return PeerNo.Length < 12;
                    }
                    else
                    {
                        return PeerNo.Length < 4;
                    }
                } else
                {
                    if (PersonalType == PersonalTypes.Phone)
                    {
                        return PeerNo.Length < 12;
                    }
                    else
                    {
                        return PeerNo.Length < 4;
                    }
                }
            } else if (Mode == DialModes.Monitoring) {
                // Monitoring targets are personal codes of up to 4 characters.
                return PeerNo.Length < 4;
            } else
            if (GroupType == GroupTypes.Group)
            {
                // Highest group code a key may produce; stays at 50 when there is no user agent or
                // no group list.
                int @group = 50;
                {

                    var ua = _userAgent.Invoke();

                    if (ua != null)
                    {
                        var lists = _userAgent.Invoke().GetGroupList();
                        if(lists != null){
                            @group = lists.MaxAvailableGroupCd;
                        }
                    }
                }

                bool check = false;
                // Checks the number as it would be after this key. For example, PeerNo "1" plus
                // key "2" gives "12", which is accepted only if 12 does not exceed the maximum
                // group code.
                string tmpNo = ToNarrowNumber(PeerNo + key);
                var t = tmpNo.IndexOf('#');
                if (t >= 0)
                {
                    // Form gg#ccc: PeerNo shorter than 6 keeps the result at most 6 characters (2
                    // digits, #, 3 digits). For example, "12#" plus "5" splits into "12" and "5"
                    // and passes if 12 is within the limit.
                    if (PeerNo.Length < 6)
                    {
                        string[] dataArray = tmpNo.Split('#');
                        if (dataArray.Length == 2 && dataArray[0].Length <= 2 && Convert.ToInt32(dataArray[0]) <= @group &&
                            dataArray[1].Length <= 3)
                            check = true;
                    }
                }
                else
                {
                    // Without a #, the group code has at most 2 digits, so a key is only accepted
                    // while PeerNo has fewer than 2 characters.
                    if (PeerNo.Length < 2)
                    {
                        if (int.TryParse(tmpNo, out int groupNo) && groupNo <= @group)
                            check = true;
                    }
                }
                return check;
            }
            else
            {
                // Channel numbers have up to 3 digits.
                return PeerNo.Length < 3;
            }
        }

        /// <summary>
        /// Repeats CanPressNumKey so it is safe to call directly, then applies the same timeout
        /// test against _lastPressTime: a press after the timeout replaces the number instead of
        /// extending it.
        /// </summary>
        internal void PressNumKey(string key)
        {
            if (!CanPressNumKey(key))
            {
                return;
            }

            var now = DateTime.Now;
            const int INPUT_FIXED_INTERVAL = 3000; //ms
            if ((now - _lastPressTime).TotalMilliseconds > INPUT_FIXED_INTERVAL)
            {
                PeerNo = string.Empty;
                if (_viewVersion == ViewVersion.v1)
                {
                    // v1 resets to Personal on a fresh entry, so the first digits are treated as a
                    // personal code.
                    PersonalType = PersonalTypes.Personal;
                }
            } else
            {
                // V1 and mode is personal
                if (_viewVersion == ViewVersion.v1)
                {
                    // PeerNo is still the text before this key, so Length > 3 means the result
                    // will have 5 or more characters. In that case a user in the Japan region is
                    // switched to Phone; for example, "1234" plus "5" becomes Phone.
                    if (Mode == DialModes.Personal && PeerNo.Length > 3 && CanTelTalk)
                    {
                        PersonalType = PersonalTypes.Phone;
                    }
                    else
                    {
                        PersonalType = PersonalTypes.Personal;
                    }
                }
            }

            // Updated before the append, so the next press or Clear measures its window from this
            // moment.
            _lastPressTime = now;

            // Normalizes fullwidth input so the stored number is always in the ASCII form the
            // parsers expect.
            string tmpStr = PeerNo + key;
            tmpStr = ToNarrowNumber(tmpStr);
            PeerNo = tmpStr;
        }

        /// <summary>
        /// Applies the v1 inference to the whole current number: Phone once PeerNo has 5 or more
        /// characters and phone dialing is available. Does nothing in v2 or outside Personal mode.
        /// </summary>
        public void RecalcPersonalType()
        {
            if (Mode == DialModes.Personal)
            {
                if (_viewVersion == ViewVersion.v1)
                {
                    if (PeerNo.Length > 4 && CanTelTalk)
                    {
                        PersonalType = PersonalTypes.Phone;
                    }
                    else
                    {
                        PersonalType = PersonalTypes.Personal;
                    }
                }
            }
        }

        internal bool CanClear()
        {
            return !string.IsNullOrEmpty(PeerNo);
        }

        /// <summary>
        /// In the label modes it wipes PeerNo. In digit modes it deletes one character within the
        /// 3000 ms window, but clears the whole number after it because tmpStr stays empty. It also
        /// restarts the window.
        /// </summary>
        internal void Clear()
        {
            if (!CanClear())
            {
                return;
            }

            if (Mode == DialModes.Dispatcher || Mode == DialModes.Around || Mode == DialModes.Simultaneous)
            {
                PeerNo = string.Empty;
            } else
            {
                var now = DateTime.Now;
                string tmpStr = string.Empty;
                const int INPUT_FIXED_INTERVAL = 3000; //ms
                if ((now - _lastPressTime).TotalMilliseconds > INPUT_FIXED_INTERVAL)
                {
                    if (_viewVersion == ViewVersion.v1)
                    {
                        PersonalType = PersonalTypes.Personal;
                    }
                } else
                {
                    // V1 and mode is personal
                    if (_viewVersion == ViewVersion.v1)
                    {
                        // PeerNo still includes the character being removed, so Length > 5 means
                        // at least 5 remain, matching the 5-character Phone threshold in
                        // PressNumKey and RecalcPersonalType.
                        if (Mode == DialModes.Personal && PeerNo.Length > 5 && CanTelTalk)
                        {
                            PersonalType = PersonalTypes.Phone;
                        }
                        else
                        {
                            PersonalType = PersonalTypes.Personal;
                        }
                    }

                    tmpStr = PeerNo.Remove(PeerNo.Length - 1);
                }

                _lastPressTime = now;
                tmpStr = ToNarrowNumber(tmpStr);
                PeerNo = tmpStr;
            }
        }

        /// <summary>
        /// Builds a Peer from the mode and number, copies isForce into its compulsion flag, and
        /// runs the user agent's call on a thread-pool task. Returns quietly if CanCall fails, and
        /// done runs in every case through the finally block, including early return and rethrow.
        /// </summary>
        internal async Task CallAsync(Action done, bool isForce = false, bool showToast = false)
        {
            try
            {
                if (!CanCall())
                {
                    return;
                }

                Peer peer;
                // A phone number is sent as typed; Simultaneous always uses "0"; Around and
                // Dispatcher send an empty number and let the mode carry the meaning.
                if (Mode == DialModes.Personal && PersonalType == PersonalTypes.Phone)
                {
                    peer = new Peer(PeerNo)
                    {
                        Mode = TsuuwaModes.TelPersonal
                    };
                }
                else if (Mode == DialModes.Simultaneous)
                {
                    peer = new Peer("0")
                    {
                        Mode = TsuuwaModes.Simultaneous
                    };
                }
                else if (Mode == DialModes.Around)
                {
                    peer = new Peer("")
                    {
                        Mode = TsuuwaModes.Around
                    };
                }
                else if (Mode == DialModes.Dispatcher)
                {
                    // Any PeerNo other than the single-operator label is treated as all operators.
                    peer = new Peer("")
                    {
                        Mode = PeerNo == AppResources.Label_TalkMode_Operator ? TsuuwaModes.Operator : TsuuwaModes.OperatorAll
                    };
                }
                else if (Mode == DialModes.Monitoring)
                {
                    peer = new Peer(GetPeerNoAsShort().ToString())
                    {
                        Mode = TsuuwaModes.Monitoring,
                        MonitoringSec = Settings.MonitoringSec
                    };
                }
                else
                {
                    // For the gg#ccc form, the full text becomes the peer number and a Channel is
                    // filled from the two parts; for example, "12#5" gives GroupCd "12" and
                    // ChannelNo "5".
                    if (Mode == DialModes.Wide && GroupType == GroupTypes.Group && ToNarrowNumber(PeerNo).Contains("#"))
                    {
                        peer = new Peer(ToNarrowNumber(PeerNo))
                        {
                            Mode = TsuuwaModes.Group,
                        };

                        String[] exts = ToNarrowNumber(PeerNo).Split('#');
                        peer.Channel = new Channel()
                        {
                            GroupCd = exts[0],
                            ChannelNo = exts[1]
                        };
                    }
                    else
                    {
                        // A plain number goes through GetPeerNoAsShort, which drops leading zeros,
                        // so "05" is sent as "5". In Wide mode, Group type maps to Simultaneous
                        // and Channel type to SpecifiedChannel.
                        peer = new Peer(GetPeerNoAsShort().ToString());
                        if (Mode == DialModes.Personal)
                        {
                            peer.Mode = TsuuwaModes.Personal;
                        }
                        else if (Mode == DialModes.Wide)
                        {
                            if (GroupType == GroupTypes.Group)
                            {
                                peer.Mode = TsuuwaModes.Simultaneous;
                            }
                            else
                            {
                                peer.Mode = TsuuwaModes.SpecifiedChannel;
                            }
                        }
                    }
                }

                peer.IsCompulsion = isForce;

                try
                {
                    var ua = _userAgent.Invoke();

                    if (ua != null)
                    {
                        // Moves the synchronous ua.Call off the calling thread; its exceptions
                        // surface at the await and reach the catch below.
                        await Task.Run(() =>
                        {
                            ua.Call(peer);
                        });
                    }

                }
                catch (Exception ex)
                {
                    // On any failure the headset state is released first, before the message is
                    // chosen.
                    PttHeadsetUtility.ReleaseOnCallingFailure();

                    // Known failure reasons get their own message and any other failure gets the
                    // generic call error. After logging, the message is shown as a toast when
                    // showToast is set, otherwise it is rethrown as DialInputViewModelException.
                    if (ex is CallingFailureException)
                    {
                        CallingFailureException fe = (CallingFailureException)ex;
                        String msg = AppResources.Msg_Error_Call;
                        if (fe.FailReason == CallingFailureException.FailReasons.CanNotCompelTalk)
                        {
                            msg = AppResources.Msg_CallFailure_NotAllowed;
                        } else if(fe.FailReason == CallingFailureException.FailReasons.NowMonitored) {
                            msg = AppResources.Msg_CallFailure_NowMonitored;
                        }else if(fe.FailReason == CallingFailureException.FailReasons.OnVoiceCall) {
                            msg = AppResources.Msg_CallFailure_OnVoiceCall;
                        }
                        Plugin.XamarinUtil.Logging.EventLogger.LogError("GalrinorXamarinSDK", msg, fe);

                        if (showToast)
                        {
                            DependencyService.Get<IEntryAlertService>().ShowToast(msg);
                        }
                        else
                        {
                            throw new DialInputViewModelException(msg);
                        }
                    }
                    else
                    {
                        String msg = AppResources.Msg_Error_Call;
                        Plugin.XamarinUtil.Logging.EventLogger.LogError("GalrinorXamarinSDK", msg, ex);

                        if (showToast)
                        {
                            DependencyService.Get<IEntryAlertService>().ShowToast(msg);
                        }
                        else
                        {
                            throw new DialInputViewModelException(msg);
                        }
                    }



                }
            }
            finally
            {
                done();
            }
        }


        /// <summary>
        /// Returns a UserAgent in Personal and Monitoring, a Group in Wide with Group type, and the
        /// PeerNo string itself in the label modes. It returns null for channel numbers, gg#ccc
        /// input, or when the factory gives no agent. Matching compares each Cd's string form with
        /// PeerNo, so "07" does not match Cd 7. A KittingFmtVersion above 1 switches the source to
        /// the contact list.
        /// </summary>
        internal object GetCurrentUaOrGroup()
        {
            var ua = _userAgent.Invoke();

            if (ua == null)
                return null;

            if (Mode == DialModes.Personal || Mode == DialModes.Monitoring)
            {
                IEnumerable<UserAgent> agents = Settings.KittingFmtVersion > 1 ? ContactListUtility.GetUserAgents() : ua.OtherAgents();
                return agents?.FirstOrDefault(p => p.Cd.ToString() == PeerNo);
            }
            else if (Mode == DialModes.Wide && GroupType == GroupTypes.Group)
            {
                var groupCd = PeerNo;
                if (ToNarrowNumber(PeerNo).Contains("#"))
                {
                    return null;
                }

                IEnumerable<Group> groups = Settings.KittingFmtVersion > 1 ? ContactListUtility.GetGroups() : ua.GetAllGroups();
                return groups?.FirstOrDefault(p => p.Cd.ToString() == groupCd);
            } else if (Mode == DialModes.Dispatcher || Mode == DialModes.Simultaneous || Mode == DialModes.Around) {
                return PeerNo;
            }
            else
            {
                return null;
            }

        }

        /// <summary>
        /// Parses PeerNo within mode-specific ranges. A negative result marks an error: -1 empty,
        /// -2 invalid Wide number, -3 unparseable personal code. CanCall only checks for a negative
        /// value.
        /// </summary>
        private int GetPeerNoAsShort()
        {
            if (string.IsNullOrEmpty(PeerNo))
            {
                return -1;
            }
            else if (Mode == DialModes.Wide)
            {
                // A valid gg#ccc (group 0–255, channel 1–999) returns 0, since the call uses the
                // text itself; for example, "12#0" fails the channel range and returns -2.
                if (GroupType == GroupTypes.Group && ToNarrowNumber(PeerNo).Contains("#"))
                {
                    string[] dataArray = ToNarrowNumber(PeerNo).Split('#');
                    ushort grpCd = 0;
                    ushort chnNo = 0;
                    if (dataArray.Length == 2 && UInt16.TryParse(dataArray[0], out grpCd) && grpCd <= 255 && UInt16.TryParse(dataArray[1], out chnNo) && chnNo >= 1 && chnNo <= 999)
                        return 0;
                }
                else if (GroupType == GroupTypes.Group)
                {
                    string tmpNo = ToNarrowNumber(PeerNo);
                    ushort wideNo = 0;
                    // Group codes run from 0 to 255; for example, "300" returns -2.
                    if (UInt16.TryParse(tmpNo, out wideNo) && wideNo <= 255)
                    {
                        return wideNo;
                    }
                }
                else if (GroupType == GroupTypes.Channel)
                {
                    string tmpNo = ToNarrowNumber(PeerNo);
                    ushort wideNo = 0;
                    if (UInt16.TryParse(tmpNo, out wideNo) && wideNo <= 999)
                    {
                        return wideNo;
                    }
                }

                return -2;
            }
            else if (Mode == DialModes.Personal && PersonalType == PersonalTypes.Phone)
            {
                
                // Phone numbers are not parsed, so any non-empty text counts as valid here.
                return 0;
            }
            else
            {
                // Covers Personal and Monitoring; any value from 0 to 65535 parses, while "70000"
                // returns -3.
                string tmpNo = ToNarrowNumber(PeerNo);
                if (ushort.TryParse(tmpNo, out ushort personalNo))
                {
                    return personalNo;
                }
                return -3;
            }
        }

        #region Util

        /// <summary>
        /// Replaces fullwidth digits, asterisk and number sign with their ASCII forms; other
        /// characters pass through unchanged.
        /// </summary>
        private static string ToNarrowNumber(string no)
        {
            no = no.Replace("０", "0");
            no = no.Replace("１", "1");
            no = no.Replace("２", "2");
            no = no.Replace("３", "3");
            no = no.Replace("４", "4");
            no = no.Replace("５", "5");
            no = no.Replace("６", "6");
            no = no.Replace("７", "7");
            no = no.Replace("８", "8");
            no = no.Replace("９", "9");
            no = no.Replace("＊", "*");
            no = no.Replace("＃", "#");
            return no;
        }

        /// <summary>
        /// Reverse mapping of ToNarrowNumber, from ASCII to fullwidth forms.
        /// </summary>
        private static string ToWideNumber(string no)
        {
            no = no.Replace("0", "０");
            no = no.Replace("1", "１");
            no = no.Replace("2", "２");
            no = no.Replace("3", "３");
            no = no.Replace("4", "４");
            no = no.Replace("5", "５");
            no = no.Replace("6", "６");
            no = no.Replace("7", "７");
            no = no.Replace("8", "８");
            no = no.Replace("9", "９");
            no = no.Replace("*", "＊");
            no = no.Replace("#", "＃");
            return no;
        }

        #endregion
    }
}
