/*
 * Drives the in-call screen for the handheld layout. It turns the current peer, talk state and
 * server connection into labels, icons and a running call timer, and keeps a shared list of
 * speech-to-text lines for the current talk. The constructor subscribes to the user agent's call
 * events and to the global speech-to-text event. Each handler marshals work onto the UI dispatcher
 * and calls one of the TransTo methods, which set Peer and TalkState; their setters then raise
 * change notifications for every derived property. Push-to-talk press and release, plus the end
 * and exit commands, go back to the agent through the same session accessor.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Plugin.Galrinor;
using Plugin.Galrinor.Models;
using Plugin.XamarinUtil.Logging;
using Galrinor.Shared;
using Galrinor.Shared.Resx;

namespace Galrinor.Views.Handy
{
	/// <summary>
	/// 通話中画面(Handy用) ViewModel。
	/// </summary>
	public class TalkingViewModel : Shared.TalkingViewModelBase
	{
		// ---------------------------------------------------------------
		// 静的フィールド / プロパティ
		// ---------------------------------------------------------------

		private static ObservableCollection<SpeechListItemViewModel> _items =
			new ObservableCollection<SpeechListItemViewModel>();

		/// <summary>
		/// Guards the static speech list; every read, replacement and add of _items takes it, so
		/// all instances share it.
		/// </summary>
		private static object _speechItemsLock = new object();

		/// <summary>
		/// Returns the current collection reference under the lock. The transition methods swap in
		/// a new collection and then raise Items, so a binding has to re-read this property to
		/// follow the swap.
		/// </summary>
		public ObservableCollection<SpeechListItemViewModel> Items
		{
			get
			{
				lock (_speechItemsLock)
				{
					return _items;
				}
			}
		}

		/// <summary>
		/// True once at least one speech line has arrived; the list is emptied again whenever a
		/// talk starts or ends.
		/// </summary>
		public bool IsSpeechToTextVisible
		{
			get
			{
				lock (_speechItemsLock)
				{
					if (_items == null || _items.Count == 0)
					{
						return false;
					}
					return true;
				}
			}
		}

		// ---------------------------------------------------------------
		// Inner class
		// ---------------------------------------------------------------

		public class SpeechListItemViewModel : Shared.ViewModelBase
		{
			/// <summary>
			/// Null until the speech handler assigns a received item.
			/// </summary>
			private SpeechToText? _speechToText = null;

			public SpeechToText? SpeechToText
			{
				get { return _speechToText; }
				// Only DisplayText is announced, because bindings read the text through
				// DisplayText rather than this property.
				set
				{
					_speechToText = value;
					this.OnPropertyChanged(nameof(DisplayText));
				}
			}

			/// <summary>
			/// Built as "speaker : text", with the speaker name looked up through SpeechManager
			/// from the item's SpeakerId; empty while no item is set.
			/// </summary>
			public string DisplayText
			{
				get
				{
					if (_speechToText == null)
					{
						return string.Empty;
					}
					else
					{
						var speakerName = SpeechManager.GetSpeakerName(_speechToText.SpeakerId);
						return speakerName + " : " + _speechToText.Text;
					}
				}
			}

			/// <summary>
			/// Starts transparent; nothing in this class changes it.
			/// </summary>
			private Color _backgroundColor = Colors.Transparent;

			public Color BackgroundColor
			{
				get { return _backgroundColor; }
				set
				{
					_backgroundColor = value;
					this.OnPropertyChanged(nameof(BackgroundColor));
				}
			}
		}

		// ---------------------------------------------------------------
		// フィールド
		// ---------------------------------------------------------------

		private GalrinorViewLayouts _layout = GalrinorViewLayouts.Phone;
		/// <summary>
		/// DateTime.MinValue means no talk is running: TalkingTime then shows nothing, and the
		/// one-second timer stops on its next tick.
		/// </summary>
		private DateTime _talkStartTime = DateTime.MinValue;
		/// <summary>
		/// Number of the party currently speaking, as delivered by the SpeakerChanged event;
		/// cleared whenever a new non-null peer is assigned.
		/// </summary>
		private string _speakerNo = string.Empty;
		/// <summary>
		/// Set by TransToCalling and cleared by incoming and end transitions; ExitCallCommand
		/// refuses to leave while it is true.
		/// </summary>
		private bool _isCalling = false;

		/// <summary>
		/// Icon tables are static, so every instance shares them, and LoadImages overwrites them in
		/// full on each call.
		/// </summary>
		private static Dictionary<TsuuwaModes, ImageSource> _tsuuwaModeImages = new Dictionary<TsuuwaModes, ImageSource>();
		/// <summary>
		/// Variants used when Peer.IsCompulsion is set; they have the same keys as the normal
		/// table.
		/// </summary>
		private static Dictionary<TsuuwaModes, ImageSource> _tsuuwaModeForceImages = new Dictionary<TsuuwaModes, ImageSource>();
		/// <summary>
		/// Keyed by every value DisplayState can return, so TalkStateImage never misses.
		/// </summary>
		private static Dictionary<DisplayStatus, ImageSource> _talkStateImages = new Dictionary<DisplayStatus, ImageSource>();
		/// <summary>
		/// Keyed by each TalkStatus value this class assigns: Wait, Calling, Incoming, TalkStart,
		/// Talking and TalkStartFromPhone.
		/// </summary>
		private static Dictionary<TalkStatus, ImageSource> _timeStateImages = new Dictionary<TalkStatus, ImageSource>();

		// ---------------------------------------------------------------
		// プロパティ
		// ---------------------------------------------------------------

		public GalrinorViewLayouts Layout
		{
			get { return _layout; }
			// Images are reloaded only when the layout actually changes; assigning the same value
			// does nothing.
			set
			{
				if (_layout != value)
				{
					_layout = value;
					this.OnPropertyChanged(nameof(Layout));
					LoadImages(value);
				}
			}
		}

		/// <summary>
		/// Picks the mode icon, using the forced table when the peer is a compulsory call.
		/// </summary>
		public ImageSource TsuuwaModeImage
		{
			get
			{
				// With no peer, the personal icon stands in as the idle icon.
				if (Peer == null)
				{
					return _tsuuwaModeImages[TsuuwaModes.Personal];
				}
				else if (Peer.Mode == TsuuwaModes.Simultaneous && Peer.No != "0")
				{
					// 一斉通話でグループ指定の場合はGroupアイコンを返す
					return Peer.IsCompulsion ? _tsuuwaModeForceImages[TsuuwaModes.Group] : _tsuuwaModeImages[TsuuwaModes.Group];
				}
				else
				{
					// Looks the mode up directly, so it relies on LoadImages having filled an
					// entry for each mode a peer can carry.
					return Peer.IsCompulsion ? _tsuuwaModeForceImages[Peer.Mode] : _tsuuwaModeImages[Peer.Mode];
				}
			}
		}

		/// <summary>
		/// Builds the title line from the peer's mode and number. For example, a Personal peer with
		/// No "5" gives the personal label followed by "【 5 】".
		/// </summary>
		public string TsuuwaModeName
		{
			get
			{
				var peer = this.Peer;
				if (peer == null)
				{
					return string.Empty;
				}
				else
				{
					// A mode outside the cases below falls through to an empty string.
					switch (Peer!.Mode)
					{
						case TsuuwaModes.Personal:
							return AppResources.Label_TalkMode_Personal + string.Format("【 {0} 】", peer.No);

						case TsuuwaModes.SpecialPersonal:
							return Peer.No;

						// A group talk as the agent reports it (an all-call is group 0).
						case TsuuwaModes.Group:
						case TsuuwaModes.Simultaneous:
							// Group "0" is shown with the simultaneous label in either mode.
							if (peer.No == "0")
							{
								return AppResources.Label_TalkMode_Simultaneous;
							}
							else
							{
								// Group names come from the agent's group list, matched on Cd; for
								// example, group "3" named Sales gives "GR 3" + colon + "Sales",
								// and an unknown group falls back to the bracketed number.
								var group = Global.UserAgent.GetAllGroups(false).FirstOrDefault(p => p.Cd == peer.No);
								if (group == null)
								{
									return AppResources.Label_TalkMode_Group + string.Format("【 {0} 】", peer.No);
								}
								else
								{
									return string.Format("GR {0}{1}{2}", peer.No, AppResources.Colon, group.Name);
								}
							}

						case TsuuwaModes.Monitoring:
							return AppResources.Label_TalkMode_Monitoring + string.Format("【 {0} 】", peer.No);

						case TsuuwaModes.Channel:
							return AppResources.Label_TalkMode_Channel + string.Format("【 {0} 】", peer.No);

						case TsuuwaModes.ChannelForce:
							// Channel-force talks are labelled from the peer's Channel, using its
							// group code for the name lookup and its channel number for the text.
							var group2 = Global.UserAgent.GetAllGroups(false).FirstOrDefault(p => p.Cd == peer!.Channel!.GroupCd);
							if (group2 == null)
							{
								return AppResources.Label_TalkMode_Channel + string.Format("【 {0}#{1} 】", peer!.Channel!.GroupCd, peer!.Channel!.ChannelNo);
							}
							else
							{
								return string.Format("CH {0}{1}{2}", peer!.Channel!.ChannelNo, AppResources.Colon, group2.Name);
							}

						case TsuuwaModes.Operator:
							return AppResources.Label_TalkMode_Operator;

						case TsuuwaModes.OperatorAll:
							return AppResources.Label_TalkMode_OperatorAll;

						case TsuuwaModes.Around:
							return AppResources.Label_TalkMode_Around;
					}
					return string.Empty;
				}
			}
		}

		/// <summary>
		/// The server connection takes priority: Connecting and Disconnected get their own labels,
		/// any other non-Connected status yields an empty string, and only a Connected session is
		/// labelled from TalkState.
		/// </summary>
		public string TalkStateName
		{
			get
			{
				var session = _userAgent();
				if (session == null) return string.Empty;
				var status = session.GetServerStatus();
				// Reads a fresh status from the session on every get; nothing is cached.
				switch (status.SessionServerConnectionStatus)
				{
					case SessionServerConnectionStatus.Connecting:
						return AppResources.Label_State_Connecting;
					case SessionServerConnectionStatus.Disconnected:
						return AppResources.Label_State_Preparation;
					default:
						break;
				}

				if (status.SessionServerConnectionStatus != SessionServerConnectionStatus.Connected)
				{
					return string.Empty;
				}

				// Calling and Incoming share the preparation label, and TalkStartFromPhone
				// deliberately shows no text.
				switch (TalkState)
				{
					case TalkStatus.Wait:
						return AppResources.Label_State_Waiting;
					case TalkStatus.Calling:
						return AppResources.Label_State_TalkPreparation;
					case TalkStatus.Incoming:
						return AppResources.Label_State_TalkPreparation;
					case TalkStatus.TalkStart:
						return AppResources.Label_State_Listening;
					case TalkStatus.Talking:
						return AppResources.Label_State_Speaking;
					case TalkStatus.TalkStartFromPhone:
						return string.Empty;
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// The key comes from DisplayState, which already folds the connection status in.
		/// </summary>
		public ImageSource TalkStateImage
		{
			get { return _talkStateImages[this.DisplayState]; }
		}

		/// <summary>
		/// Chooses between the own-sender and other-sender icons by comparing the peer's FromNo
		/// with this agent's MyCd.
		/// </summary>
		public ImageSource SenderImage
		{
			get
			{
				try
				{
					if (Peer != null && !string.IsNullOrEmpty(Peer.FromNo)
						&& (Peer.Mode == TsuuwaModes.SpecialPersonal))
					{
						ushort fromNo;
						// In SpecialPersonal mode a FromNo that is not a valid ushort falls
						// through to the plain sender icon.
						if (ushort.TryParse(Peer.FromNo, out fromNo))
						{
							if (Global.UserAgent.MyCd == fromNo)
							{
								return ImageSource.FromResource("Galrinor.Images.phone.sender_own.png", (System.Reflection.Assembly)null);
							}
						}
						// SpecialPersonal never reaches the else-if below, even when the number
						// does not match.
						return ImageSource.FromResource("Galrinor.Images.phone.sender.png", (System.Reflection.Assembly)null);
					}
					else if (Peer != null && !string.IsNullOrEmpty(Peer.FromNo)
						&& Global.UserAgent.MyCd == ushort.Parse(Peer.FromNo))
					{
						return ImageSource.FromResource("Galrinor.Images.phone.sender_own.png", (System.Reflection.Assembly)null);
					}
				}
				catch
				{
				}
				// Also reached when no peer or FromNo is set, or when ushort.Parse throws on a
				// non-numeric FromNo inside the try.
				return ImageSource.FromResource("Galrinor.Images.phone.sender.png", (System.Reflection.Assembly)null);
			}
		}

		/// <summary>
		/// Grey clock for Wait, Calling and Incoming; normal clock once talking.
		/// </summary>
		public ImageSource TimeStateImage
		{
			get { return _timeStateImages[this.TalkState]; }
		}

		/// <summary>
		/// Elapsed call time as mm:ss, refreshed by the one-second timer started in
		/// TransToTalkingStarted.
		/// </summary>
		public string TalkingTime
		{
			get
			{
				if (_talkStartTime == DateTime.MinValue)
				{
					return string.Empty;
				}
				else
				{
					var span = DateTime.Now - _talkStartTime;
					// Uses only the Minutes and Seconds components; 75 seconds elapsed gives
					// "01:15".
					return span.Minutes.ToString("00") + ":" + span.Seconds.ToString("00");
				}
			}
		}

		public string SpeakerNo
		{
			get { return _speakerNo; }
			// Raises no notification itself; ChangeSpeaker and the Peer setter announce SpeakerNo
			// after assigning it.
			private set
			{
				if (_speakerNo != value)
				{
					_speakerNo = value;
				}
			}
		}

		/// <summary>
		/// Name of the call's originator as shown on screen; any parse or lookup failure is caught
		/// and shown as empty.
		/// </summary>
		public string SenderName
		{
			get
			{
				try
				{
					// Without a FromNo there is nothing to resolve.
					if (Peer == null || string.IsNullOrEmpty(Peer.FromNo))
					{
						return string.Empty;
					}
					// SpecialPersonal → 番号表示
					if (Peer.Mode == TsuuwaModes.SpecialPersonal)
					{
						return string.Format("[{0}]", Peer.No);
					}
					// RX者が自分（SSP ushort比較）→ 宛先名表示
					if (Global.UserAgent.MyCd == ushort.Parse(Peer.FromNo))
					{
						// When this agent originated the call, Personal and Monitoring calls show
						// the callee instead. For example, FromNo "12" equal to MyCd 12 and
						// Peer.No "34" with no known agent 34 gives "[34]".
						if (Peer.Mode == TsuuwaModes.Monitoring || Peer.Mode == TsuuwaModes.Personal)
						{
							// ushort.Parse runs inside the lambda, so a non-numeric Peer.No throws
							// during the lookup and the catch returns an empty string.
							var user = Global.UserAgent.OtherAgents(false)
								.FirstOrDefault(p => p.Cd == ushort.Parse(Peer.No));
							if (user == null)
							{
								return string.Format("[{0}]", Peer.No);
							}
							else
							{
								return string.Format("{0}", user.DisplayName);
							}
						}
						else
						{
							// Own-originated group-style talks have no single counterpart, so a
							// placeholder is shown.
							return string.Format("{0}", "---");
						}
					}
					else if (Peer.Mode == (TsuuwaModes.ChannelForce))
					{
						// Channel-force talks show the placeholder regardless of sender.
						return string.Format("{0}", "---");
					}
					else if (Peer.Mode == (TsuuwaModes.SpecialPersonal))
					{
						return string.Format("[{0}]", Peer.No);
					}
					else
					{
						// Someone else sent the call: show their display name when they are in the
						// agent list, or the bracketed FromNo when they are not.
						var user = Global.UserAgent.OtherAgents(false)
							.FirstOrDefault(p => p.Cd == ushort.Parse(Peer.FromNo));
						if (user == null)
						{
							return string.Format("[{0}]", Peer.FromNo);
						}
						else
						{
							return string.Format("{0}", user.DisplayName);
						}
					}
				}
				catch
				{
					return string.Empty;
				}
			}
		}

		/// <summary>
		/// Status line beside the speaker. It shows the talk state when nobody else is speaking,
		/// and otherwise the speaker's name or bracketed number.
		/// </summary>
		public string SpeakerStateName
		{
			get
			{
				var session = _userAgent();
				string name = string.Empty;
				// No session or no speaker yet falls back to the talk-state wording.
				if (session == null || string.IsNullOrEmpty(SpeakerNo))
				{
					name = TalkStateName;
				}
				else if (session != null && session.MyCd.ToString() == SpeakerNo)
				{
					// This agent is the speaker, so the state label ("speaking" and so on) is
					// shown instead of its own name.
					name = TalkStateName;
				}
				else if (Peer != null && Peer.Mode == TsuuwaModes.SpecialPersonal)
				{
					// SpecialPersonal: 相手番号固定表示
					name = SpeakerNo;
				}
				else
				{
					ushort speakerno;
					// A number that is not a ushort cannot be looked up, so it is shown bracketed
					// as received.
					if (ushort.TryParse(SpeakerNo, out speakerno))
					{
						var user = Global.UserAgent.OtherAgents(false)
							.FirstOrDefault(p => p.Cd == speakerno);
						if (user == null)
						{
							name = string.Format("[{0}]", SpeakerNo);
						}
						else
						{
							name = string.Format("{0}", user.DisplayName);
						}
					}
					else
					{
						name = string.Format("[{0}]", SpeakerNo);
					}
				}
				// Pads to at least 20 characters so the line keeps a steady width; longer names
				// are left untouched.
				return name.PadRight(20);
			}
		}

		/// <summary>
		/// Non-empty only for a compulsory call.
		/// </summary>
		public string ForcedCallLabel
		{
			get
			{
				if (Peer == null)
				{
					return string.Empty;
				}
				return Peer.IsCompulsion ? string.Format("【{0}】", AppResources.Label_ForcedCall) : string.Empty;
			}
		}

		/// <summary>
		/// True only in Talking, which DoPress sets when the microphone actually ended up on.
		/// </summary>
		public bool IsSpeaking
		{
			get
			{
				if (TalkState == TalkStatus.Talking)
				{
					return true;
				}
				return false;
			}
		}

		// ---------------------------------------------------------------
		// イベント
		// ---------------------------------------------------------------

		public event EventHandler<EventArgs>? TalkStarted;
		/// <summary>
		/// Raised on the UI thread with the newly added SpeechListItemViewModel as the sender,
		/// after the list has been notified.
		/// </summary>
		public event EventHandler<EventArgs>? SpeechToTextReceived;

		// ---------------------------------------------------------------
		// Peer プロパティ override
		// ---------------------------------------------------------------

		protected override Peer? Peer
		{
			// Backed by the base class's _peer field.
			get { return _peer; }
			set
			{
				// Only a real change triggers notifications; assigning the same reference is
				// ignored.
				if (_peer != value)
				{
					_peer = value;
					if (_peer != null)
					{
						// A new peer starts with no known speaker, so the speaker name does not
						// carry over from the previous talk.
						this.SpeakerNo = string.Empty;
					}
					// Notifications are dispatched to the UI thread because the setter can run on
					// the agent's event threads; every property derived from Peer is listed.
					Microsoft.Maui.Controls.Application.Current!.Dispatcher.Dispatch(() =>
					{
						this.OnPropertyChanged(nameof(TsuuwaModeImage));
						this.OnPropertyChanged(nameof(TsuuwaModeName));
						this.OnPropertyChanged(nameof(ForcedCallLabel));
						this.OnPropertyChanged(nameof(SpeakerNo));
						this.OnPropertyChanged(nameof(SpeakerStateName));
						this.OnPropertyChanged(nameof(SenderImage));
						this.OnPropertyChanged(nameof(SenderName));
					});
				}
			}
		}

		/// <summary>
		/// Overrides the base state; _talkState is the base class's backing field.
		/// </summary>
		public override TalkStatus TalkState
		{
			get { return _talkState; }
			protected set
			{
				if (_talkState != value)
				{
					_talkState = value;
					// Raises every property that reads TalkState, including the images and
					// IsSpeaking, on the UI thread.
					Microsoft.Maui.Controls.Application.Current!.Dispatcher.Dispatch(() =>
					{
						this.OnPropertyChanged(nameof(TalkState));
						this.OnPropertyChanged(nameof(TalkStateName));
						this.OnPropertyChanged(nameof(TalkStateImage));
						this.OnPropertyChanged(nameof(TimeStateImage));
						this.OnPropertyChanged(nameof(SpeakerStateName));
						this.OnPropertyChanged(nameof(IsSpeaking));
					});
				}
			}
		}

		/// <summary>
		/// Collapses connection status and talk state into one icon key. For example, a Connected
		/// session in TalkStartFromPhone gives WaitTalk, and a Connecting session gives Conning
		/// whatever the talk state.
		/// </summary>
		private DisplayStatus DisplayState
		{
			get
			{
				var session = _userAgent();
				// With no session the idle connected icon is used.
				if (session == null) return DisplayStatus.GalrinorConnStatusOn;

				var status = session.GetServerStatus();
				switch (status.SessionServerConnectionStatus)
				{
					case SessionServerConnectionStatus.Connecting:
						return DisplayStatus.Conning;
					case SessionServerConnectionStatus.Disconnected:
						return DisplayStatus.GalrinorConnStatusOff;
					default:
						break;
				}

				if (status.SessionServerConnectionStatus != SessionServerConnectionStatus.Connected)
				{
					return DisplayStatus.GalrinorConnStatusOn;
				}

				// TalkStart and Talking map to the two talking keys, which LoadImages points at
				// the same picture.
				switch (TalkState)
				{
					case TalkStatus.Wait: return DisplayStatus.GalrinorConnStatusOn;
					case TalkStatus.Calling: return DisplayStatus.Preparation;
					case TalkStatus.Incoming: return DisplayStatus.Preparation;
					case TalkStatus.TalkStart: return DisplayStatus.Talking;
					case TalkStatus.Talking: return DisplayStatus.Speaing;
					case TalkStatus.TalkStartFromPhone: return DisplayStatus.WaitTalk;
				}
				return DisplayStatus.GalrinorConnStatusOn;
			}
		}

		// ---------------------------------------------------------------
		// コンストラクタ
		// ---------------------------------------------------------------

		public TalkingViewModel(Func<Plugin.Galrinor.IUserAgent?> ua)
			: base(ua)
		{
			// Commands are created first so the bindings find them when the view attaches.
			SetupCommands();
			// Fills the static icon tables before any image getter can be read.
			LoadImages(_layout);
			// Must run before InitializeState so that events arriving after the catch-up are not
			// missed.
			SubscribeUserAgentEvents();
			// Catches up with a call that was already in progress when this view model was
			// created.
			var session = ua();
			if (session != null)
			{
				InitializeState(session);
			}
		}

		// ---------------------------------------------------------------
		// State machine
		// ---------------------------------------------------------------

		protected override void InitializeState(IUserAgent ua)
		{
			// Only Talking, Calling and Incoming leave the initial state; any other status keeps
			// the defaults. CurrentPeer is assumed non-null in those states.
			switch (ua.TalkStatus)
			{
				case GalrinorTalkStatus.Talking:
					this.TransToTalkingStarted(ua.CurrentPeer!);
					break;
				case GalrinorTalkStatus.Calling:
					this.TransToCalling(ua.CurrentPeer!);
					break;
				case GalrinorTalkStatus.Incoming:
					this.TransToIncomming(ua.CurrentPeer!);
					break;
			}
		}

		/// <summary>
		/// _userAgent の実インスタンスにイベントを購読する。
		/// </summary>
		protected override void SubscribeUserAgentEvents()
		{
			// Reads the current agent from the accessor, which can return a different instance
			// than the last subscription.
			var ua = this._userAgent();
			// Detaching from the previously subscribed agent first keeps handlers from being
			// attached twice on re-subscription.
			this.UnSubscribeUserAgentEvents();
			if (ua == null) return;
			ua.CallIncoming += this.Ua_CallIncoming;
			ua.Calling += this.Ua_Calling;
			ua.TalkingStarted += this.Ua_TalkingStarted;
			ua.TalkingEnded += this.Ua_TalkingEnded;
			ua.SpeakerChanged += this.Ua_SpeakerChanged;
			ua.ServerStatusChanged += this.Ua_ServerStatusChanged;
			ua.Batting += Ua_Batting;
			Global.SpeechToTextReceived += Global_SpeechToTextReceived;
			// Remembered so UnSubscribeUserAgentEvents detaches from exactly the instance attached
			// here, even if the accessor later returns another.
			_subscribeUserAgent = ua;
		}

		protected override void UnSubscribeUserAgentEvents()
		{
			// Does nothing when no subscription is active, so repeated calls are harmless.
			var ua = this._subscribeUserAgent;
			if (ua == null) return;
			ua.CallIncoming -= this.Ua_CallIncoming;
			ua.Calling -= this.Ua_Calling;
			ua.TalkingStarted -= this.Ua_TalkingStarted;
			ua.TalkingEnded -= this.Ua_TalkingEnded;
			ua.SpeakerChanged -= this.Ua_SpeakerChanged;
			ua.ServerStatusChanged -= this.Ua_ServerStatusChanged;
			ua.Batting -= Ua_Batting;
			Global.SpeechToTextReceived -= Global_SpeechToTextReceived;
			_subscribeUserAgent = null;
		}

		/// <summary>
		/// Connection changes only affect the state icon and the status line; the TalkStateName
		/// text is announced through TalkState changes.
		/// </summary>
		private void Ua_ServerStatusChanged(object? sender, ServerStatusChangedEventArgs e)
		{
			Microsoft.Maui.Controls.Application.Current!.Dispatcher.Dispatch(() =>
			{
				this.OnPropertyChanged(nameof(TalkStateImage));
				this.OnPropertyChanged(nameof(SpeakerStateName));
			});
		}

		/// <summary>
		/// Each agent handler below hops onto the UI dispatcher before touching view-model state.
		/// </summary>
		private void Ua_SpeakerChanged(object? sender, SpeakerChangedEventArgs e)
		{
			Microsoft.Maui.Controls.Application.Current!.Dispatcher.Dispatch(() =>
			{
				ChangeSpeaker(e.No);
			});
		}

		/// <summary>
		/// Ends the talk and resets the screen.
		/// </summary>
		private void Ua_TalkingEnded(object? sender, TalkEndEventArgs e)
		{
			Microsoft.Maui.Controls.Application.Current!.Dispatcher.Dispatch(() =>
			{
				TransToTalkingEnded();
			});
		}

		private void Ua_TalkingStarted(object? sender, TalkStartedEventArgs e)
		{
			Microsoft.Maui.Controls.Application.Current!.Dispatcher.Dispatch(() =>
			{
				TransToTalkingStarted(e.Peer);
			});
		}

		private void Ua_Calling(object? sender, CallingEventArgs e)
		{
			Microsoft.Maui.Controls.Application.Current!.Dispatcher.Dispatch(() =>
			{
				TransToCalling(e.Peer);
			});
		}

		private void Ua_CallIncoming(object? sender, CallIncomingEventArgs e)
		{
			Microsoft.Maui.Controls.Application.Current!.Dispatcher.Dispatch(() =>
			{
				TransToIncomming(e.Peer);
			});
		}

		/// <summary>
		/// Runs on the raising thread without dispatching: it turns the microphone off and sets
		/// TalkStart. The session is assumed to exist.
		/// </summary>
		private void Ua_Batting(object? sender, EventArgs e)
		{
			var session = _userAgent();
			if (session!.MicrophoneOn)
			{
				session.MicrophoneOn = false;
			}
			// Goes through the TalkState setter, which dispatches its own notifications.
			TalkState = TalkStatus.TalkStart;
		}

		/// <summary>
		/// Appends a speech-to-text line to the shared list for display.
		/// </summary>
		private void Global_SpeechToTextReceived(object? sender, SpeechToTextReceivedEventArgs e)
		{
			// An item missing its text, speaker id or session id is dropped without notice.
			if (!string.IsNullOrEmpty(e.SpeechToText.Text)
				&& !string.IsNullOrEmpty(e.SpeechToText.SpeakerId)
				&& !string.IsNullOrEmpty(e.SpeechToText.SessionId))
			{
				Microsoft.Maui.Controls.Application.Current!.Dispatcher.Dispatch(() =>
				{
					// The add runs on the UI thread and under the lock, so it cannot interleave
					// with the list being cleared and replaced.
					lock (_speechItemsLock)
					{
						try
						{
							// The item's SpeechToText setter raises DisplayText before the item
							// reaches the list.
							_items.Add(new SpeechListItemViewModel() { SpeechToText = e.SpeechToText });
							this.OnPropertyChanged(nameof(Items));
							this.OnPropertyChanged(nameof(IsSpeechToTextVisible));
						}
						catch { return; }
						// If the add or its notifications threw, the return above skips this, so
						// listeners hear only of items that were added.
						SpeechToTextReceived?.Invoke(_items.Last(), new EventArgs());
					}
				});
			}
		}

		// ---------------------------------------------------------------
		// State機械: 状態遷移
		// ---------------------------------------------------------------

		private void TransToCalling(Peer peer)
		{
			this.TalkState = TalkStatus.Incoming;
			Peer = peer;
			_isCalling = true;
		}

		private void TransToIncomming(Peer peer)
		{
			Microsoft.Maui.Controls.Application.Current!.Dispatcher.Dispatch(() =>
			{
				this.TalkStarted?.Invoke(this, new EventArgs());
			});
			Peer = peer;
			this.TalkState = TalkStatus.Wait;
			_isCalling = false;
		}

		/// <summary>
		/// Moves into an active talk: it clears old speech lines, starts the call timer, sets the
		/// peer, and chooses the talking sub-state.
		/// </summary>
		private void TransToTalkingStarted(Peer peer)
		{
			try
			{
				// Exceptions while clearing are swallowed so the transition always continues.
				lock (_speechItemsLock)
				{
					if (_items.Count > 0)
					{
						_items.Clear();
						// The collection is replaced, not just cleared, and Items is raised so
						// bindings pick up the new instance.
						_items = new ObservableCollection<SpeechListItemViewModel>();
						this.OnPropertyChanged(nameof(Items));
						this.OnPropertyChanged(nameof(IsSpeechToTextVisible));
					}
				}
			}
			catch { }
			// 通話開始を通知
			Microsoft.Maui.Controls.Application.Current!.Dispatcher.Dispatch(() =>
			{
				// Raised on the UI thread, before Peer and TalkState are updated below.
				this.TalkStarted?.Invoke(this, new EventArgs());
			});
			// Must be set before the timer starts, because the timer callback returns false and
			// stops as soon as this is MinValue.
			_talkStartTime = DateTime.Now;
			// Ticks every second and refreshes TalkingTime until TransToTalkingEnded resets the
			// start time.
			Microsoft.Maui.Controls.Device.StartTimer(TimeSpan.FromSeconds(1), () =>
			{
				this.OnPropertyChanged(nameof(TalkingTime));
				return _talkStartTime != DateTime.MinValue;
			});
			// Set after the timer starts and before TalkState, so SpeakerNo is cleared before the
			// state notifications run.
			Peer = peer;
			var session = _userAgent();
			// SpecialPersonal talks skip the push-to-talk states; DoPress and DoRelease ignore
			// them.
			if (peer.Mode == TsuuwaModes.SpecialPersonal)
			{
				this.TalkState = TalkStatus.TalkStartFromPhone;
			}
			else 
			{
				// Otherwise the state follows the live microphone: on gives Talking (speaking),
				// off gives TalkStart (listening). The session is assumed non-null here.
				if (session!.MicrophoneOn)
				{
					this.TalkState = TalkStatus.Talking;
				}
				else
				{
					this.TalkState = TalkStatus.TalkStart;      // マイクOFF
				}
			}
			this.OnPropertyChanged(nameof(SenderName));
		}

		/// <summary>
		/// Returns the screen to idle after a talk ends.
		/// </summary>
		private void TransToTalkingEnded()
		{
			// Reset first so the running timer stops on its next tick.
			_talkStartTime = DateTime.MinValue;
			try
			{
				lock (_speechItemsLock)
				{
					if (_items.Count > 0)
					{
						_items.Clear();
						// As on talk start, a fresh collection replaces the old one so the next
						// talk starts empty.
						_items = new ObservableCollection<SpeechListItemViewModel>();
						this.OnPropertyChanged(nameof(Items));
						this.OnPropertyChanged(nameof(IsSpeechToTextVisible));
					}
				}
			}
			catch { }
			// State goes to Wait before Peer is cleared; both setters dispatch their own
			// notifications.
			this.TalkState = TalkStatus.Wait;
			// Clearing the peer blanks the mode, name and forced-call labels through the Peer
			// setter.
			Peer = null;
			_isCalling = false;
			// One final refresh so the timer text becomes empty even though the timer has already
			// stopped.
			Microsoft.Maui.Controls.Application.Current!.Dispatcher.Dispatch(() =>
			{
				this.OnPropertyChanged(nameof(TalkingTime));
			});
		}

		/// <summary>
		/// Records who holds the floor and refreshes the speaker display.
		/// </summary>
		private void ChangeSpeaker(string no)
		{
			// The private setter does not notify, so the announcements are made in the dispatched
			// block below.
			this.SpeakerNo = no;
			Microsoft.Maui.Controls.Application.Current!.Dispatcher.Dispatch(() =>
			{
				// TalkStarted is reused here so listeners redraw when the speaker changes.
				this.TalkStarted?.Invoke(this, new EventArgs());  // 再描画トリガー
				this.OnPropertyChanged(nameof(SpeakerNo));
				this.OnPropertyChanged(nameof(SpeakerStateName));
			});
		}

		/// <summary>
		/// Rebuilds all four static icon tables from embedded resources; several keys share one
		/// ImageSource instance.
		/// </summary>
		private void LoadImages(GalrinorViewLayouts layout)
		{
			_tsuuwaModeImages[TsuuwaModes.Channel] = ImageSource.FromResource("Galrinor.Images.phone.channel.png", (System.Reflection.Assembly)null);
			// ChannelForce reuses the Channel icon, and SpecialPersonal below reuses the Personal
			// icon.
			_tsuuwaModeImages[TsuuwaModes.ChannelForce] = _tsuuwaModeImages[TsuuwaModes.Channel];
			_tsuuwaModeImages[TsuuwaModes.Simultaneous] = ImageSource.FromResource("Galrinor.Images.phone.simultaneous.png", (System.Reflection.Assembly)null);
			_tsuuwaModeImages[TsuuwaModes.Group] = ImageSource.FromResource("Galrinor.Images.phone.group.png", (System.Reflection.Assembly)null);
			_tsuuwaModeImages[TsuuwaModes.Personal] = ImageSource.FromResource("Galrinor.Images.phone.personal.png", (System.Reflection.Assembly)null);
			_tsuuwaModeImages[TsuuwaModes.SpecialPersonal] = _tsuuwaModeImages[TsuuwaModes.Personal];
			_tsuuwaModeImages[TsuuwaModes.Operator] = ImageSource.FromResource("Galrinor.Images.phone.operator.png", (System.Reflection.Assembly)null);
			_tsuuwaModeImages[TsuuwaModes.OperatorAll] = ImageSource.FromResource("Galrinor.Images.phone.operator.png", (System.Reflection.Assembly)null);
			_tsuuwaModeImages[TsuuwaModes.Around] = ImageSource.FromResource("Galrinor.Images.phone.around.png", (System.Reflection.Assembly)null);
			_tsuuwaModeImages[TsuuwaModes.Monitoring] = ImageSource.FromResource("Galrinor.Images.phone.monitoring.png", (System.Reflection.Assembly)null);

			_tsuuwaModeForceImages[TsuuwaModes.Channel] = ImageSource.FromResource("Galrinor.Images.phone.channel_f.png", (System.Reflection.Assembly)null);
			_tsuuwaModeForceImages[TsuuwaModes.ChannelForce] = _tsuuwaModeForceImages[TsuuwaModes.Channel];
			_tsuuwaModeForceImages[TsuuwaModes.Simultaneous] = ImageSource.FromResource("Galrinor.Images.phone.simultaneous_f.png", (System.Reflection.Assembly)null);
			_tsuuwaModeForceImages[TsuuwaModes.Group] = ImageSource.FromResource("Galrinor.Images.phone.group_f.png", (System.Reflection.Assembly)null);
			_tsuuwaModeForceImages[TsuuwaModes.Personal] = ImageSource.FromResource("Galrinor.Images.phone.personal_f.png", (System.Reflection.Assembly)null);
			_tsuuwaModeForceImages[TsuuwaModes.SpecialPersonal] = _tsuuwaModeForceImages[TsuuwaModes.Personal];
			_tsuuwaModeForceImages[TsuuwaModes.Operator] = ImageSource.FromResource("Galrinor.Images.phone.operator_f.png", (System.Reflection.Assembly)null);
			_tsuuwaModeForceImages[TsuuwaModes.OperatorAll] = ImageSource.FromResource("Galrinor.Images.phone.operator_f.png", (System.Reflection.Assembly)null);
			_tsuuwaModeForceImages[TsuuwaModes.Around] = ImageSource.FromResource("Galrinor.Images.phone.around_f.png", (System.Reflection.Assembly)null);
			_tsuuwaModeForceImages[TsuuwaModes.Monitoring] = ImageSource.FromResource("Galrinor.Images.phone.monitoring_f.png", (System.Reflection.Assembly)null);

			// Connecting and Preparation both use the wait picture; Talking, Speaing and WaitTalk
			// all share the talking picture.
			_talkStateImages[DisplayStatus.GalrinorConnStatusOff] = ImageSource.FromResource("Galrinor.Images.phone.disconnsts.png", (System.Reflection.Assembly)null);
			_talkStateImages[DisplayStatus.Conning] = ImageSource.FromResource("Galrinor.Images.phone.wait.png", (System.Reflection.Assembly)null);
			_talkStateImages[DisplayStatus.GalrinorConnStatusOn] = ImageSource.FromResource("Galrinor.Images.phone.top.png", (System.Reflection.Assembly)null);
			_talkStateImages[DisplayStatus.Preparation] = ImageSource.FromResource("Galrinor.Images.phone.wait.png", (System.Reflection.Assembly)null);
			_talkStateImages[DisplayStatus.Speaing] = ImageSource.FromResource("Galrinor.Images.phone.talking.png", (System.Reflection.Assembly)null);
			_talkStateImages[DisplayStatus.Talking] = _talkStateImages[DisplayStatus.Speaing];
			_talkStateImages[DisplayStatus.WaitTalk] = _talkStateImages[DisplayStatus.Speaing];

			// Calling and Incoming reuse the grey clock from Wait.
			_timeStateImages[TalkStatus.Wait] = ImageSource.FromResource("Galrinor.Images.phone.timegray.png", (System.Reflection.Assembly)null);
			_timeStateImages[TalkStatus.Calling] = _timeStateImages[TalkStatus.Wait];
			_timeStateImages[TalkStatus.Incoming] = _timeStateImages[TalkStatus.Wait];
			_timeStateImages[TalkStatus.TalkStart] = ImageSource.FromResource("Galrinor.Images.phone.time.png", (System.Reflection.Assembly)null);
			_timeStateImages[TalkStatus.Talking] = _timeStateImages[TalkStatus.TalkStart];
			_timeStateImages[TalkStatus.TalkStartFromPhone] = _timeStateImages[TalkStatus.TalkStart];
		}

		// ---------------------------------------------------------------
		// Commands
		// ---------------------------------------------------------------

		public ICommand EndCallCommand { get; protected set; } = null!;
		/// <summary>
		/// Like EndCallCommand, these are assigned in SetupCommands and are null until it runs.
		/// </summary>
		public ICommand ExitCallCommand { get; protected set; } = null!;
		public ICommand VolumeUpCommand { get; protected set; } = null!;
		public ICommand VolumeDownCommand { get; protected set; } = null!;

		/// <summary>
		/// Wires the push-to-talk commands from the base class and the call-ending commands; the
		/// key argument is ignored by all of them.
		/// </summary>
		protected override void SetupCommands()
		{
			// Press and release go straight to DoPress and DoRelease, which decide from TalkState.
			this.PressCommand = new Command<string>((key) =>
			{
				DoPress();
			});
			this.ReleaseCommand = new Command<string>((key) =>
			{
				DoRelease();
			});
			// Hangs up with EndTalk(false), unlike ExitCallCommand's EndTalk(true); any exception
			// is swallowed.
			EndCallCommand = new Command<string>((key) =>
			{
				try
				{
					EventLogger.LogDebug("iMESH", $"通話切断 TalkingViewModel.EndCallCommand TalkDisconnect={Shared.Data.Local.Settings.AdminSettings.FunctionRestrictions.TalkDisconnect}");
					// The admin function-restriction setting must allow disconnect; otherwise the
					// command only logs.
					if (Shared.Data.Local.Settings.AdminSettings.FunctionRestrictions.TalkDisconnect)
					{
						var session = _userAgent();
						session!.EndTalk(false);
					}
				}
				catch { }
			}, (key) =>
			{
				// The enabled state needs a session and any state other than Wait.
				var session = _userAgent();
				if (session == null) return false;
				return TalkState != TalkStatus.Wait;
			});
			// Leaves a shared talk with EndTalk(true), after checking the mode, the calling flag
			// and the admin TalkExit setting in that order.
			ExitCallCommand = new Command<string>((key) =>
			{
				try
				{
					// グループ・チャンネル・一斉・周囲通話のみ通話退出可能
					switch (this.Peer!.Mode)
					{
						case TsuuwaModes.Group:
						case TsuuwaModes.Channel:
						case TsuuwaModes.ChannelForce:
						case TsuuwaModes.Simultaneous:
						case TsuuwaModes.Around:
							break; // OK
						default:
							DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Msg_TalkExit_TalkMode_Error);
							return;
					}

					// 発呼中はキャンセル不可
					if (_isCalling)
					{
						// A call this agent is still placing cannot be exited; _isCalling is set
						// by TransToCalling.
						DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Msg_TalkExit_Calling_Error);
						return;
					}

					EventLogger.LogDebug("iMESH", $"通話退出 TalkingViewModel.ExitCallCommand TalkExit={Shared.Data.Local.Settings.AdminSettings.FunctionRestrictions.TalkExit}");
					// When TalkExit is false the command only logs.
					if (Shared.Data.Local.Settings.AdminSettings.FunctionRestrictions.TalkExit)
					{
						var session = _userAgent();
						session!.EndTalk(true);
					}
				}
				catch { }
			}, (key) =>
			{
				// Same enablement rule as EndCallCommand.
				var session = _userAgent();
				if (session == null) return false;
				return TalkState != TalkStatus.Wait;
			});
		}

		/// <summary>
		/// Push-to-talk press. In Wait it places a call with the current peer; in TalkStart or
		/// Talking it keys the microphone.
		/// </summary>
		private void DoPress()
		{
			// 相手なし、または SpecialPersonal モードでは PTT 無効
			if (Peer == null || Peer.Mode == TsuuwaModes.SpecialPersonal) return;

			// CurrentPeer is read from the session, which can differ from this view model's Peer;
			// it drives the monitoring check below.
			var session = _userAgent();
			var currentPeer = session?.CurrentPeer;
			switch (this.TalkState)
			{
				// Moves to Calling before Call so the state already reflects the attempt;
				// DoRelease turns Calling back into Wait.
				case TalkStatus.Wait:
					{
						this.TalkState = TalkStatus.Calling;
						try { session!.Call(this.Peer!); }
						catch (CallingFailureException ex)
						{
							// Every failure path releases the headset first and then shows a
							// toast; the second toast argument passes whether the layout is the
							// phone layout.
							PttHeadsetUtility.ReleaseOnCallingFailure();
							if (ex.FailReason == CallingFailureException.FailReasons.NotAllowed)
							{
								DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Msg_CallFailure_NotAllowed,
									ViewSettings.Layout == GalrinorViewLayouts.Phone);
							}
							else if (ex.FailReason == CallingFailureException.FailReasons.NowMonitored)
							{
								DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Msg_CallFailure_NowMonitored,
									ViewSettings.Layout == GalrinorViewLayouts.Phone);
							}
							else if (ex.FailReason == CallingFailureException.FailReasons.OnVoiceCall)
							{
								DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Msg_CallFailure_OnVoiceCall,
									ViewSettings.Layout == GalrinorViewLayouts.Phone);
							}
						}
						catch
						{
							PttHeadsetUtility.ReleaseOnCallingFailure();
							// Any exception other than CallingFailureException is reported with
							// the antenna-level message.
							DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Msg_CallFailure_AntenaLevel,
								ViewSettings.Layout == GalrinorViewLayouts.Phone);
						}
						// When the session's current peer is a monitoring call, the microphone is
						// turned on only when the local MonitoringMode setting is 1; all other
						// peers always get it turned on.
						if (currentPeer != null && currentPeer.Mode == TsuuwaModes.Monitoring)
						{
							if (Shared.Data.Local.Settings.MonitoringMode == 1)
							{
								session!.MicrophoneOn = true;
							}
						}
						else
						{
							session!.MicrophoneOn = true;
						}
						break;
					}
				case TalkStatus.TalkStart:
				case TalkStatus.Talking:
					{
						// Same monitoring rule as the Wait case.
						if (currentPeer != null && currentPeer.Mode == TsuuwaModes.Monitoring)
						{
							if (Shared.Data.Local.Settings.MonitoringMode == 1)
							{
								session!.MicrophoneOn = true;
							}
						}
						else
						{
							session!.MicrophoneOn = true;
						}
						// The state follows the microphone as read back. For example, a monitoring
						// call with MonitoringMode 0 leaves the mic off, so the state stays
						// TalkStart.
						if (session!.MicrophoneOn)
						{
							this.TalkState = TalkStatus.Talking;
						}
						else
						{
							this.TalkState = TalkStatus.TalkStart;
						}
						break;
					}
			}
		}

		/// <summary>
		/// Push-to-talk release. Unlike DoPress, it still runs with no peer, so the microphone is
		/// switched off even then.
		/// </summary>
		private void DoRelease()
		{
			// SpecialPersonal モードでは PTT 無効
			if (Peer != null && Peer.Mode == TsuuwaModes.SpecialPersonal) return;

			var session = _userAgent();
			// Releasing during Calling cancels back to Wait, and releasing during Talking returns
			// to listening; other states are unchanged.
			switch (this.TalkState)
			{
				case TalkStatus.Calling:
					this.TalkState = TalkStatus.Wait;
					break;
				case TalkStatus.Talking:
					// 離したら TalkStart に戻る
					this.TalkState = TalkStatus.TalkStart;
					break;
			}
			// Runs for every state that passes the check above, so release always leaves the
			// microphone off; the session is assumed non-null.
			session!.MicrophoneOn = false;
		}
	}
}
