/*
 * Hosts the MAUI app as its Android activity and turns hardware keys, touches, notification
 * intents and device-policy state into app behaviour. OnCreate sets up logging, MessagingCenter
 * subscriptions, exclusive (lock-task kiosk) mode, update checks and helper singletons, and stores
 * the instance in the static _current that every static helper reads through GetCurrent. Key
 * events pass through DispatchKeyEvent, which can debounce push-to-talk keys, then
 * DispatchKeyEventMain, which routes them to HandleKeyDown, HandleKeyDownHold or HandleKeyUp;
 * these turn keycodes into named events for KeyEventManager. StartupOnPtt either handles a key in
 * place or relaunches the activity with extras that OnNewIntent replays. Static lifecycle counters
 * back IsApplicationInForeground.
 */
using Android;
using Android.App;
using Android.App.Admin;
using Android.Content;
using Android.Content.PM;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Telephony.Data;
using Android.Views;
using KeyEvent = Android.Views.KeyEvent;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Lifecycle;
using Java.Util;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.MLoca;
using Plugin.Galrinor;
using Plugin.Galrinor.Models;
using Plugin.XamarinUtil;
using Plugin.XamarinUtil.Logging;
using System;
using System.Collections.Generic;
using System.Text;
using Encoding = System.Text.Encoding;
using Stream = Android.Media.Stream;
using System.Threading;
using System.Threading.Tasks;
using Galrinor;
using Galrinor.Android.Handy;
using Galrinor.Droid.Devices;
using Galrinor.Droid.Initializing;
using Galrinor.Droid.Logging;
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;
using Galrinor.Shared.MultiProfileSim;
using Galrinor.Shared.Resx;
using XHUD;
using Settings = Galrinor.Shared.Data.Local.Settings;
using Global = Galrinor.Shared.Global;

namespace Galrinor.Droid
{
	/// <summary>
	/// SingleTop makes a relaunch of the activity that is already on top arrive in OnNewIntent
	/// instead of creating a second instance. Listing Orientation and ScreenSize in
	/// ConfigurationChanges keeps rotation from recreating the activity. DirectBootAware lets it
	/// start before the user first unlocks after boot.
	/// </summary>
	[Activity(Label = "iMESH", MainLauncher = false, DirectBootAware = true, Name="jp.renvero.imesh.type.m.MainActivity", LaunchMode = LaunchMode.SingleTop,
		ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Unspecified, Theme = "@style/Theme.Handy")]
	public class MainActivity : MauiAppCompatActivity
	{
		/// <summary>
		/// The market: scheme is tried first; StartGooglePlay falls back to the https address only
		/// when no activity can handle it.
		/// </summary>
		string _googlplayAppBaseUri = "market://details?id=";
		string _googleplayBaseUri = "https://play.google.com/store/apps/details?id=";
		/// <summary>
		/// Both intents target AgingTestService and differ only in their action string; they are
		/// built in OnCreate, so they are null until then.
		/// </summary>
		Intent _agingTestServiceStartIntent = null;
		Intent _agingTestServiceStopIntent = null;
		/// <summary>
		/// Partial wake lock taken only on McProduct devices by WakeLockIfMcProductHandy and
		/// released in OnDestroy.
		/// </summary>
		PowerManager.WakeLock _wakeLock;
		TalkLogPlayer _talkLogPlayer;
		/// <summary>
		/// Set in OnCreate and returned by GetCurrent; static helpers dereference it without a null
		/// check, so they must not run before the first OnCreate.
		/// </summary>
		static MainActivity _current = null;

		/// <summary>
		/// Hold flags written by SecretCommand on every key event; a Down sets a flag and any other
		/// action clears it.
		/// </summary>
		private static bool _isPoundHolding = false;
		private static bool _isVolumeDownHolding = false;
		private static DateTime _permissionReuested = DateTime.MinValue;

		/// <summary>
		/// Non-null while a delayed push-to-talk key down is waiting to be replayed; read and
		/// written only inside a lock on _cancellationKeyDownTokenLock.
		/// </summary>
		private static CancellationTokenSource _cancellationKeyDownTokenSource = null;
		private object _cancellationKeyDownTokenLock = new object();
		/// <summary>
		/// Reset to 0 on every key up in the key-down debounce; a delayed down is scheduled only
		/// while it is 0.
		/// </summary>
		private static int _keyDownRepeat = 0;

		/// <summary>
		/// Same role as the key-down pair, for a delayed push-to-talk key up; guarded by
		/// _cancellationKeyUpTokenLock.
		/// </summary>
		private static CancellationTokenSource _cancellationKeyUpTokenSource = null;
		private object _cancellationKeyUpTokenLock = new object();
		private static int _keyUpRepeat = 0;

		/// <summary>
		/// アクティビティ作成時
		/// </summary>
		/// <param name="bundle"></param>
		protected override void OnCreate(Bundle bundle)
		{
			global::Android.Util.Log.Debug("iMESH", "MainActivity.OnCreate START");
			base.OnCreate(bundle);
			// Set right after base.OnCreate so that later steps in this method, such as
			// SetupExclusiveMode and Startup.Boot, can reach the activity through GetCurrent.
			_current = this;

			Window.SetSoftInputMode(SoftInput.AdjustResize);
			// Registering the code-pages provider makes non-UTF legacy encodings available to
			// Encoding.GetEncoding on .NET; without it such lookups throw.
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

			// 画面制御
			Window.AddFlags(WindowManagerFlags.TurnScreenOn | WindowManagerFlags.ShowWhenLocked | WindowManagerFlags.DismissKeyguard);

			Android.Handy.Services.WakeLockManager.GetWakeLock(60000);

			Settings.DrivingModeOn = false;
			DeviceInfo device = new DeviceInfo();
			// Portrait is forced at runtime even though the manifest attribute leaves orientation
			// unspecified.
			this.RequestedOrientation = ScreenOrientation.Portrait;
			Microsoft.Maui.ApplicationModel.Platform.Init(this, bundle);
			// Kiosk mode is requested only when a user agent code is set (greater than 0) and the
			// setting is on; a false return means the device cannot do exclusive mode or this app
			// is not device owner.
			if (!SetupExclusiveMode(Settings.UserAgentCd > 0 && Settings.ExclusiveMode))
			{
				// LockTask化されてない場合はビジネスモード化を試みておく。
				this.RequestAddDeviceAdmin();
			}

			// ロギング設定はここで初期化しておく
			string packageName = Plugin.XamarinUtil.AppInfo.PackageName;
			// Logs go under DocumentDirectory on McProduct devices or in developer mode and under
			// AppDataDirectory otherwise; the suffix carries the user agent code, so code 12 gives
			// "_msg_U12".
			string savePath = $"{FileSystem.DocumentDirectory}/{packageName}/logs/msg";
			if (!device.IsMcProduct && !Settings.IsDeveloperMode)
			{
				savePath = $"{FileSystem.AppDataDirectory}/{packageName}/logs/msg";
			}
			Logger.SavePath = savePath;
			Logger.LogFileSuffix = $"_msg_U{Settings.UserAgentCd}";
			if (Settings.IsDeveloperMode)
			{
				// In developer mode a separate "pmon" logger gets its own folder and suffix beside
				// the message logs.
				ILogger l = Logger.Get("pmon");
				l.SavePath = $"{FileSystem.DocumentDirectory}/{packageName}/logs/pmon";
				l.LogFileSuffix = $"_Pmon_U{Settings.UserAgentCd}";
			}

			_agingTestServiceStartIntent = new Intent(this, typeof(AgingTestService));
			_agingTestServiceStartIntent.SetAction("AgingTestService.action.START_SERVICE");
			_agingTestServiceStopIntent = new Intent(this, typeof(AgingTestService));
			_agingTestServiceStopIntent.SetAction("AgingTestService.action.STOP_SERVICE");

			// The device ID is rebuilt when it is missing or still holds "IMEI:0"; on any failure
			// it is logged and the stored ID is left as it was.
			if (String.IsNullOrEmpty(Settings.DeviceId) || Settings.DeviceId == "IMEI:0")
			{
				try
				{
					GetGalrinorDeviceId();
				}
				catch (Exception ex)
				{
					EventLogger.LogError("iMESH", "MainActivity.GetGalrinorDeviceId Failed.", ex, false);
				}
			}
			// The third argument to InitEventLogger is true only when the usage region is Japan.
			bool useCriashlytics = Settings.UsageRegion == Galrinor.UsageRegions.Japan;
			AndroidEventLogHelper.InitEventLogger(this, "IM550", useCriashlytics);
			DeviceInfo info = new DeviceInfo();
			AndroidEventLogHelper.WriteStartupLog(info.FirmVersion);
			CrossMedia.Current.Initialize();

			// Removing before adding keeps this instance's handler from being attached to the
			// static events twice.
			Galrinor.Shared.PttHeadsetUtility.PttPressHold -= OnBluetoothPttPressHold;
			Galrinor.Shared.PttHeadsetUtility.PttPressHold += OnBluetoothPttPressHold;
			Galrinor.Shared.PttHeadsetUtility.PttReleaseUp -= OnBluetoothPttReleaseUp;
			Galrinor.Shared.PttHeadsetUtility.PttReleaseUp += OnBluetoothPttReleaseUp;

			StartAutoUpdate();

			_permissionReuested = DateTime.MinValue;

			// The handler resets both communication audio modes to Normal once startup finishes;
			// OnDestroy detaches it.
			Galrinor.Shared.Global.GalrinorStartupCompleted += OnGalrinorStartupCompleted;

			// Subscriptions are keyed by this activity; OnDestroy removes the aging-test, license
			// and update ones.
			MessagingCenter.Subscribe<GalrinorServiceStartMessage>(this, "AgingTestServiceStart", (message) =>
			{
				StartAgingTestService();
			});
			MessagingCenter.Subscribe<GalrinorServiceStopMessage>(this, "AgingTestServiceStop", (message) =>
			{
				StopAgingTestService();
			});

			MessagingCenter.Subscribe<string>(this, "AppUpdateStart", (message) =>
			{
				StartGooglePlay();
			});

			// Activation reapplies kiosk mode from the saved setting; deactivation forces it off,
			// which clears lock-task packages and disables the kiosk home activity.
			MessagingCenter.Subscribe<string>(this, "LicenseActivated", (message) =>
			{
				SetupExclusiveMode(Settings.ExclusiveMode);
			});
			MessagingCenter.Subscribe<string>(this, "LicenseDeactivated", (message) =>
			{
				SetupExclusiveMode(false);
			});
			// int.MinValue in the setting means "not set", so the device's default record effect
			// supplies the source; any other number is cast to AudioSource. Exceptions, such as a
			// missing user agent, are swallowed.
			MessagingCenter.Subscribe<string>(this, "AudioSourceForIPChanged", (message) =>
			{
				try
				{
					var record = Global.UserAgent.AudioEffect.Record;
					if (Settings.AudioSourceForIP == int.MinValue)
					{
						var defaultRecord = device.DefaultRecordEffect;
						record.AudioSourceForIP = defaultRecord.AudioSourceForIP;
					}
					else
					{
						record.AudioSourceForIP = (AudioSource)Settings.AudioSourceForIP;
					}
				}
				catch { }
			});
			// Uses the same int.MinValue "not set" rule as above; any other value turns
			// suppression on when non-zero, so 0 is off and 1 is on.
			MessagingCenter.Subscribe<string>(this, "NoiseSupressionChanged", (message) =>
			{
				try
				{
					var record = Global.UserAgent.AudioEffect.Record;
					if (Settings.NoiseSupression == int.MinValue)
					{
						var defaultRecord = device.DefaultRecordEffect;
						record.NoiseSupression = defaultRecord.NoiseSupression;
					}
					else
					{
						record.NoiseSupression = (Settings.NoiseSupression != 0);
					}
				}
				catch { }
			});

			// The HUD gets the activity before Startup.Boot runs.
			HUD.MyActivity = this;
			var startUp = new Startup();
			startUp.Boot();

			var simManager = DependencyService.Get<ISimManager>();
			simManager.OnSimChanged += (object sender, SimChangedEventArgs e) =>
			{
			};
			SetMultiProfileSIMThema();

			WakeLockIfMcProductHandy(device);

			StartAppMonitor();

			_talkLogPlayer = TalkLogPlayer.GetInstance();

			FirmwareUpdater firmwareUpdater = FirmwareUpdater.GetInstance();

			// The store package is hidden while the automatic update runs and shown again
			// afterwards; both calls do nothing unless this app is device owner.
			AutoAppUpdaterActivity.BeforeAutoAppUpdate += (object sender, EventArgs e) =>
			{
				// iMESH更新処理が走る前に動作
				SetApplicationHiddenStoreApp(true);
			};
			AutoAppUpdaterActivity.AfterAutoAppUpdate += (object sender, EventArgs e) =>
			{
				// iMESH更新処理が走った後に動作
				SetApplicationHiddenStoreApp(false);
			};

			AutoAppUpdater autoAppUpdater = AutoAppUpdater.GetInstance();
			AutoRebooter autoRebooter = AutoRebooter.GetInstance();

			EventLogger.LogEndMedhot("MainActivity.OnCreate");
		}

		private void OnGalrinorStartupCompleted(object sender, EventArgs e)
		{
			// Sets both communication modes, with and without a headset, to Normal once startup
			// has completed.
			Global.UserAgent.AudioEffect.ModeInCommunication = Mode.Normal;
			Global.UserAgent.AudioEffect.ModeInCommunicationInHeadset = Mode.Normal;
		}

		public static Galrinor.IApp GetApp()
		{
			return Galrinor.AppHandy.GetInstance();
		}

		/// <summary>
		/// Builds the startup argument from the current activity's launch intent. channelId takes
		/// priority over incommingNo, and starupmode is read on its own. With no activity or intent
		/// the default argument is returned. The ZoneList fallback applies only when the extra
		/// exists but is not stored as an int.
		/// </summary>
		public static Galrinor.StartupArgument GetStartupArgument()
		{
			var args = new Galrinor.StartupArgument();
			if (MainActivity.GetCurrent() != null && MainActivity.GetCurrent().Intent != null)
			{
				if (MainActivity.GetCurrent().Intent.HasExtra("channelId"))
				{
					args.ChannelId = MainActivity.GetCurrent().Intent.GetStringExtra("channelId");
				}
				else if (MainActivity.GetCurrent().Intent.HasExtra("incommingNo"))
				{
					args.PeerNo = MainActivity.GetCurrent().Intent.GetStringExtra("incommingNo");
					args.PeerMode = MainActivity.GetCurrent().Intent.GetStringExtra("peerMode");
				}
				if (MainActivity.GetCurrent().Intent.HasExtra("starupmode"))
				{
					args.Mode = (StartupModes)MainActivity.GetCurrent().Intent.GetIntExtra("starupmode", (int)StartupModes.ZoneList);
				}
			}
			return args;
		}

		public static void StartAutoUpdate()
		{
			// Needs the build-time flag, the user setting, and AutoAppUpdate equal to 0. It runs
			// from OnCreate and from every OnStart, so each return to the foreground checks again.
			if (Galrinor.AppConfiguration.AutoUpdateEnable == true && Settings.AutoUpdateEnable == true && Settings.AutoAppUpdate == 0)
			{
				AppUpdater.Start(Galrinor.AppConfiguration.GetIntance().GetAutoUpdateUrl(), false, false);
			}
		}

		protected override void OnStart()
		{
			base.OnStart();
			// The four static counters back IsApplicationInForeground; only these overrides change
			// them.
			started++;
			StartAutoUpdate();

			EventLogger.LogStartMedhot("MainActivity.OnStart");
		}

		protected override void OnResume()
		{
			// The GPS prompt is shown only when the location plugin is licensed, and it is raised
			// before base.OnResume.
			if (CrossMLoca.Current.IsLicensed)
			{
				CheckGpsOn();
			}
			base.OnResume();
			resumed++;
			EventLogger.LogStartMedhot("MainActivity.OnResume");
		}

		protected override void OnRestart()
		{
			base.OnRestart();
			EventLogger.LogStartMedhot("MainActivity.OnRestart");
		}

		protected override void OnPause()
		{
			base.OnPause();
			paused++;
			EventLogger.LogStartMedhot("MainActivity.OnPause");
		}

		protected override void OnStop()
		{
			base.OnStop();
			stopped++;
			EventLogger.LogStartMedhot("MainActivity.OnStop");
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			EventLogger.LogEndMedhot("MainActivity.OnDestroy");

			// Aging接続のサービス開始・停止メッセージ受領登録の解除
			MessagingCenter.Unsubscribe<Plugin.Galrinor.GalrinorServiceStartMessage>(this, "AgingTestServiceStart");
			MessagingCenter.Unsubscribe<Plugin.Galrinor.GalrinorServiceStopMessage>(this, "AgingTestServiceStop");
			// ライセンス管理のメッセージ受領登録の解除
			MessagingCenter.Unsubscribe<string>(this, "LicenseActivated");
			MessagingCenter.Unsubscribe<string>(this, "LicenseDeactivated");
			// 自動及びマニュアルアップデートメッセージ受領登録の解除
			MessagingCenter.Unsubscribe<string>(this, "AppUpdateStart");

			Global.GalrinorStartupCompleted -= OnGalrinorStartupCompleted;

			// The wake lock exists only if WakeLockIfMcProductHandy acquired it.
			if (_wakeLock != null)
			{
				_wakeLock.Release();
			}
			_talkLogPlayer.Dispose();

			EventLogger.LogExitApp(string.Empty);
		}

		/// <summary>
		/// Handles relaunch intents that reach the existing SingleTop instance from notifications
		/// or StartupOnPtt. Because each branch clears the same bundle, later ContainsKey checks
		/// fail, so at most one of the channelId, incommingNo and starupmode branches runs, in that
		/// order.
		/// </summary>
		protected override void OnNewIntent(Intent intent)
		{
			if (intent == null)
			{
				return;
			}

			// 通知からの復帰か？

			Bundle bundle = intent.Extras;
			if (bundle != null)
			{
				if (bundle.ContainsKey("channelId"))
				{
					ChatMessage message = new ChatMessage()
					{
						ChannelId = bundle.Get("channelId").ToString(),
					};
					bundle.Clear();
					try
					{
						MessagingCenter.Send<ChatMessage>(message, "Chat");
					}
					catch (Exception ex)
					{
						EventLogger.LogError("iMESH", "MessagingCenter.Send(Chat) Failed.", ex, false);
					}

				}
				if (bundle.ContainsKey("incommingNo"))
				{
					string peerNo = bundle.Get("incommingNo").ToString();
					// peerMode must be present and must name a TsuuwaModes member; otherwise Get,
					// ToString or Enum.Parse throws outside any try block here.
					string peerMode = bundle.Get("peerMode").ToString();
					bundle.Clear();
					Plugin.Galrinor.Models.Peer p = new Plugin.Galrinor.Models.Peer(peerNo)
					{
						Mode = (TsuuwaModes)Enum.Parse(typeof(TsuuwaModes), peerMode),
					};
					try
					{
						MessagingCenter.Send<Plugin.Galrinor.Models.Peer>(p, "CallNotify");
					}
					catch (Exception ex)
					{
						EventLogger.LogError("iMESH", "MessagingCenter.Send(CallNotify) Failed.", ex, false);
					}
					try
					{
						MessagingCenter.Send<string>("Tapped", "NotificationStop");
					}
					catch (Exception ex)
					{
						EventLogger.LogError("iMESH", "MessagingCenter.Send(NotificationStop) Failed.", ex, false);
					}
				}
				if (bundle.ContainsKey("starupmode"))
				{
					// A start on PTT without a key code (a PTT broadcast) replays a PTT press: the defaults 285 and true.
					int starupkeycode = bundle.GetInt("starupkeycode", 285);
					bool starupkeyisdown = bundle.GetBoolean("starupkeyisdown", true);
					bundle.Clear();
					// キーダウン間隔遅延設定が０の場合は即実行、１以上の場合は入出室画面遷移後にMicPressedの処理を行う
					if (Galrinor.Shared.Data.Local.Settings.PttDelaymsec == 0 || (Global.UserAgent != null && Global.UserAgent.TalkStatus == GalrinorTalkStatus.Listening))
					{
						if (starupkeyisdown)
						{
							HandleKeyDown((Keycode)starupkeycode);
						}
						else
						{
							HandleKeyUp((Keycode)starupkeycode);
						}
					}
				}
			}
			// The deleteNotification action is checked apart from the extras, so it is handled
			// even when the bundle is null.
			if (intent.Action == "deleteNotification")
			{
				try
				{
					MessagingCenter.Send<string>("Deleted", "NotificationStop");
				}
				catch (Exception ex)
				{
					EventLogger.LogError("iMESH", "MessagingCenter.Send(NotificationStop) Failed.", ex, false);
				}
			}
		}

		/// <summary>
		/// Touch down and up are offered to KeyEventManager first as "TouchDown" and "TouchUp"; the
		/// touch is consumed only when the manager reports it handled. All other actions, and
		/// unhandled ones, go through normal dispatch.
		/// </summary>
		public override bool DispatchTouchEvent(MotionEvent e)
		{
			if (e != null)
			{
				bool handled = false;
				if (e.Action == MotionEventActions.Down)
				{
					handled = KeyEventManager.GetInstance().Handle("TouchDown");
				}
				else if (e.Action == MotionEventActions.Up)
				{
					handled = KeyEventManager.GetInstance().Handle("TouchUp");
				}
				if (handled)
				{
					return handled;
				}
			}
			return base.DispatchTouchEvent(e);
		}

		/// <summary>
		/// Sends keys straight to DispatchKeyEventMain unless a push-to-talk delay is set, the key
		/// is headset hook, media play/pause or keycode 285, and the PTT type is neither None nor
		/// HandyPtt. Only in that case are the down and up debounces below applied.
		/// </summary>
		public override bool DispatchKeyEvent(KeyEvent e)
		{
			if (e.RepeatCount == 0 && e.Action == KeyEventActions.Down || e.Action == KeyEventActions.Up)
			{
				System.Console.WriteLine($"[PTTPERF] {System.DateTimeOffset.Now.ToString("yyyyMMddhhmmssfff")} MainActivity.DispatchKeyEvent {e.KeyCode}|{e.Action}({e.RepeatCount})");
			}

			// KeyLocker can swallow an event before any other handling runs.
			if (KeyLocker.IsIgnore(e.KeyCode, e.Action, e.RepeatCount, true))
			{
				return true;
			}

			if (Galrinor.Shared.Data.Local.Settings.PttDelaymsec == 0 && Galrinor.Shared.Data.Local.Settings.PttUpDelaymsec == 0)
			{
				return DispatchKeyEventMain(e);
			}
			if (e.KeyCode != Keycode.Headsethook && e.KeyCode != Keycode.MediaPlay && e.KeyCode != Keycode.MediaPause && (int)e.KeyCode != 285)
			{
				return DispatchKeyEventMain(e);
			}
			if (Galrinor.Shared.Data.Local.Settings.PttType == PttHeadsetUtility.PttTypes.None || Galrinor.Shared.Data.Local.Settings.PttType == PttHeadsetUtility.PttTypes.HandyPtt)
			{
				return DispatchKeyEventMain(e);
			}
			try
			{
				// Key-down debounce, active only while the talk status is Idle: the first down is
				// consumed and a worker task polls every millisecond. Once PttDelaymsec has passed
				// it clears the pending source and replays the saved down, for HandyBT only. A key
				// up arriving first cancels it. Example: delay 300, down at 0 ms and up at 120 ms
				// gives no down at all.
				if (Galrinor.Shared.Data.Local.Settings.PttDelaymsec > 0)
				{
					if (e.Action == KeyEventActions.Down)
					{
						#region keydown chattering
						try
						{
							if (Galrinor.Shared.Global.UserAgent != null && Galrinor.Shared.Global.UserAgent.TalkStatus == GalrinorTalkStatus.Idle)
							{
								lock (_cancellationKeyDownTokenLock)
								{
									// While a delayed down is pending, further downs, including
									// auto-repeats, are consumed.
									if (_cancellationKeyDownTokenSource != null)
									{
										return true;
									}
									if (_keyDownRepeat == 0)
									{
										_cancellationKeyDownTokenSource = new CancellationTokenSource();
										var currentTime = System.DateTime.Now;
										Task.Run(async () =>
										{
											try
											{
												while (true)
												{
													lock (_cancellationKeyDownTokenLock)
													{
														try
														{
															// If the key-up path has already cancelled and
															// nulled the source, this read throws as well, and
															// the catch below treats that exactly like a
															// cancellation.
															_cancellationKeyDownTokenSource.Token.ThrowIfCancellationRequested();
														}
														catch
														{
															System.Console.WriteLine("==> DispatchKeyEvent キーダウンをキャンセルしました");
															_cancellationKeyDownTokenSource = null;
															return;
														}
														// Elapsed time is measured from when the down
														// arrived, so the replay happens at the first poll
														// at or after the delay.
														double msec = (System.DateTime.Now - currentTime).TotalMilliseconds;
														if (msec >= Galrinor.Shared.Data.Local.Settings.PttDelaymsec)
														{
															_cancellationKeyDownTokenSource = null;
															if (Galrinor.Shared.Data.Local.Settings.PttType == PttHeadsetUtility.PttTypes.HandyBT)
															{
																System.Console.WriteLine($"==> DispatchKeyEvent キーダウンを実行しました({msec})");
																DispatchKeyEventMain(e);
															}
															return;
														}
													}
													await Task.Delay(1);
												}
											}
											catch (Exception ex)
											{
												_cancellationKeyDownTokenSource = null;
												Plugin.XamarinUtil.Logging.EventLogger.LogError("iMESH", "MainActivity.DispatchKeyEvent Failed (4).", ex, false);
											}
										}, _cancellationKeyDownTokenSource.Token);
										System.Console.WriteLine("==> DispatchKeyEvent キーダウンを一旦無視する");
										return true;
									}
									else
									{
										_keyDownRepeat++;
									}
								}
							}
						}
						catch (Exception ex)
						{
							Plugin.XamarinUtil.Logging.EventLogger.LogError("iMESH", "MainActivity.DispatchKeyEvent Failed (2).", ex, false);
						}
						#endregion
					}
					else
					{
						#region キーアップ時の BT disconnect chattering
						// Any non-down action resets the repeat counter and cancels a pending
						// delayed down. With HandySP the up is consumed too, so a press shorter
						// than the delay produces neither down nor up; other types let the up
						// continue to the key-up debounce below.
						try
						{
							lock (_cancellationKeyDownTokenLock)
							{
								_keyDownRepeat = 0;
								if (_cancellationKeyDownTokenSource != null && !_cancellationKeyDownTokenSource.IsCancellationRequested)
								{
									System.Console.WriteLine("==> DispatchKeyEvent キーダウンのキャンセルをマークしました");
									Plugin.XamarinUtil.Logging.EventLogger.LogTrace("iMESH", "MainActivity.DispatchKeyEvent PTTキーイベントをキャンセルしました。");
									_cancellationKeyDownTokenSource.Cancel();
									_cancellationKeyDownTokenSource = null;
									if (Galrinor.Shared.Data.Local.Settings.PttType == PttHeadsetUtility.PttTypes.HandySP)
									{
										return true;
									}
								}
							}
						}
						catch (Exception ex)
						{
							Plugin.XamarinUtil.Logging.EventLogger.LogError("iMESH", "MainActivity.DispatchKeyEvent Failed (3).", ex, false);
						}
						#endregion
					}
				}

				// Key-up debounce, active only while the talk status is not Idle. It mirrors the
				// down case: the first up is consumed and replayed after PttUpDelaymsec, for
				// HandyBT only, unless a down arrives first and cancels it.
				if (Galrinor.Shared.Data.Local.Settings.PttUpDelaymsec > 0)
				{
					if (e.Action == KeyEventActions.Up)
					{
						#region keyup chattering
						System.Console.WriteLine($"keyupchattering ==> DispatchKeyEvent キーアップを検出しました");
						try
						{
							if (Galrinor.Shared.Global.UserAgent != null && Galrinor.Shared.Global.UserAgent.TalkStatus != GalrinorTalkStatus.Idle)
							{
								lock (_cancellationKeyUpTokenLock)
								{
									if (_cancellationKeyUpTokenSource != null)
									{
										return true;
									}
									if (_keyUpRepeat == 0)
									{
										_cancellationKeyUpTokenSource = new CancellationTokenSource();
										var currentTime = System.DateTime.Now;
										Task.Run(async () =>
										{
											try
											{
												while (true)
												{
													lock (_cancellationKeyUpTokenLock)
													{
														double msec = (System.DateTime.Now - currentTime).TotalMilliseconds;
														try
														{
															_cancellationKeyUpTokenSource.Token.ThrowIfCancellationRequested();
														}
														catch
														{
															System.Console.WriteLine($"keyupchattering ==> DispatchKeyEvent キーアップをキャンセルしました({msec} msec)");
															_cancellationKeyUpTokenSource = null;
															return;
														}
														if (msec >= Galrinor.Shared.Data.Local.Settings.PttUpDelaymsec)
														{
															_cancellationKeyUpTokenSource = null;
															if (Galrinor.Shared.Data.Local.Settings.PttType == PttHeadsetUtility.PttTypes.HandyBT)
															{
																System.Console.WriteLine($"keyupchattering ==> DispatchKeyEvent キーアップを実行しました({msec} msec)");
																DispatchKeyEventMain(e);
															}
															return;
														}
													}
													await Task.Delay(1);
												}
											}
											catch (Exception ex)
											{
												_cancellationKeyUpTokenSource = null;
												Plugin.XamarinUtil.Logging.EventLogger.LogError("iMESH", "MainActivity.DispatchKeyEvent Failed (4).", ex, false);
											}
										}, _cancellationKeyUpTokenSource.Token);
										System.Console.WriteLine("==> DispatchKeyEvent キーアップを一旦無視する");
										return true;
									}
									else
									{
										_keyUpRepeat++;
									}
								}
							}
						}
						catch (Exception ex)
						{
							Plugin.XamarinUtil.Logging.EventLogger.LogError("iMESH", "MainActivity.DispatchKeyEvent Failed (2).", ex, false);
						}
						#endregion
					}
					else
					{
						#region キーダウン時にキーアップのチャタリングを解除する
						// A down that arrives within the up delay cancels the pending up; with
						// HandySP that down is consumed as well, so a brief release and re-press
						// keeps talking without any events.
						try
						{
							lock (_cancellationKeyUpTokenLock)
							{
								_keyUpRepeat = 0;
								if (_cancellationKeyUpTokenSource != null && !_cancellationKeyUpTokenSource.IsCancellationRequested)
								{
									System.Console.WriteLine("==> DispatchKeyEvent キーアップのキャンセルをマークしました");
									Plugin.XamarinUtil.Logging.EventLogger.LogTrace("iMESH", "MainActivity.DispatchKeyEvent PTTキーイベント（アップ）をキャンセルしました。");
									_cancellationKeyUpTokenSource.Cancel();
									_cancellationKeyUpTokenSource = null;
									if (Galrinor.Shared.Data.Local.Settings.PttType == PttHeadsetUtility.PttTypes.HandySP)
									{
										return true;
									}
								}
							}
						}
						catch (Exception ex)
						{
							Plugin.XamarinUtil.Logging.EventLogger.LogError("iMESH", "MainActivity.DispatchKeyEvent Failed (3).", ex, false);
						}
						#endregion
					}
				}
			}
			catch (Exception ex)
			{
				Plugin.XamarinUtil.Logging.EventLogger.LogError("iMESH", "MainActivity.DispatchKeyEvent Failed (1).", ex, false);
			}

			// Reached when neither debounce consumed the event.
			System.Console.WriteLine($"==> DispatchKeyEvent {e.KeyCode}|{e.Action}({e.RepeatCount}) 実行しました");
			return DispatchKeyEventMain(e);
		}

		public bool DispatchKeyEventMain(KeyEvent e)
		{
			// SecretCommand sees every key before the page check below, so its hold flags stay
			// current even when no page is shown.
			SecretCommand(e.KeyCode, e.Action);
			KeyEventActions keyEventAction = e.Action;
			if (e.KeyCode == Keycode.Headsethook || e.KeyCode == Keycode.MediaPlay || e.KeyCode == Keycode.MediaPause)
			{
				// Headset and media keys are mapped through PttHeadsetUtility, which turns a raw
				// press and its repeat count into Down, Up or Ignore. Ignore is consumed here and
				// never reaches the page.
				Galrinor.Shared.PttHeadsetUtility.KeyActions keyActions = PttHeadsetUtility.GetPttKeyAction(keyEventAction == KeyEventActions.Up ? Galrinor.Shared.PttHeadsetUtility.KeyActions.Up : Galrinor.Shared.PttHeadsetUtility.KeyActions.Down, e.RepeatCount);
				if (keyActions == Galrinor.Shared.PttHeadsetUtility.KeyActions.Ignore)
				{
					return true;
				}
				keyEventAction = keyActions == Galrinor.Shared.PttHeadsetUtility.KeyActions.Up ? KeyEventActions.Up : KeyEventActions.Down;
			}
			// While no page is shown, every key, including Back and volume, is consumed here and
			// does nothing.
			if (!AppHandy.GetInstance().IsShownPage)
			{
				return true;
			}
			// A first press goes to HandleKeyDown and auto-repeats go to HandleKeyDownHold;
			// anything the handlers leave unhandled falls through to the base dispatch with the
			// original event.
			if (keyEventAction == KeyEventActions.Down)
			{
				if (e.RepeatCount == 0)
				{
					if (HandleKeyDown(e.KeyCode))
					{
						return true;
					}
				}
				else
				{
					if (HandleKeyDownHold(e.KeyCode, e.RepeatCount))
					{
						return true;
					}
				}
			}
			else if (keyEventAction == KeyEventActions.Up)
			{
				if (HandleKeyUp(e.KeyCode))
				{
					return true;
				}
			}
			return base.DispatchKeyEvent(e);
		}

		/// <summary>
		/// Maps a key press to a named KeyEventManager event and returns whether it was handled;
		/// exceptions are swallowed and give false.
		/// </summary>
		private bool HandleKeyDown(Keycode keyCode)
		{
			try
			{
				bool handled = false;

				if (keyCode >= Keycode.Num0 && keyCode <= Keycode.Num9)
				{
					// 数値にKeycodeが付与されている型のため、
					// int型にして差を求めればよい
					int number = keyCode - Keycode.Num0;
					// Example: Num7 minus Num0 gives 7, which is passed to the manager as a
					// number.
					handled = KeyEventManager.GetInstance().Handle(number);
				}
				else if (keyCode == Keycode.Call)
				{
					// Call ボタン（通話ボタン）が押されたときのイベント
					KeyEventManager.GetInstance().Handle("CallKeyDown");
					// Call is reported handled whatever the manager returns.
					handled = true;
				}
				else if (keyCode == Keycode.Endcall)
				{
					// Endcall ボタン（電話をハングアップするボタン）が押されたときのイベント
					handled = KeyEventManager.GetInstance().Handle("EndcallKeyDown");
				}
				else if ((int)keyCode == 285)
				{
					// テンキーの*がシフト状態でF4と、もう1つのキー送信から285に置き換わっていた。
					if (Global.UserAgent != null && !Global.UserAgent.MicrophoneOn && (!Settings.LongPressToTalk || Global.UserAgent.TalkStatus == GalrinorTalkStatus.Listening))
					{
						KeyEventManager.GetInstance().Handle("MicPressed");
						handled = true;
					}
				}
				else if (keyCode == Keycode.Headsethook || keyCode == Keycode.MediaPlay || keyCode == Keycode.MediaPause)
				{
					if (Settings.PttType != Galrinor.Shared.PttHeadsetUtility.PttTypes.None)
					{
						if (Global.UserAgent != null && !Global.UserAgent.MicrophoneOn)
						{
							KeyEventManager.GetInstance().Handle("MicPressed");
						}
					}
					// Headset and media keys are always consumed, even when PttType is None and no
					// event is sent.
					handled = true;
				}
				else if ((int)keyCode == 286)
				{
					// テンキーの*がシフト状態でF5と、もう1つのキー送信から286に置き換わっていた。
					handled = true;
				}
				else if (keyCode == Keycode.Pound)
				{
					handled = KeyEventManager.GetInstance().Handle("SharpKeyDown");
				}
				else if (keyCode == Keycode.Star)
				{
					handled = KeyEventManager.GetInstance().Handle("AstKeyDown");
				}
				else if (keyCode == Keycode.DpadLeft)
				{
					handled = KeyEventManager.GetInstance().Handle("LeftKeyDown");
				}
				else if (keyCode == Keycode.DpadRight)
				{
					handled = KeyEventManager.GetInstance().Handle("RightKeyDown");
				}
				else if (keyCode == Keycode.DpadUp)
				{
					handled = KeyEventManager.GetInstance().Handle("UpKeyDown");
				}
				else if (keyCode == Keycode.DpadDown)
				{
					handled = KeyEventManager.GetInstance().Handle("DownKeyDown");
				}
				else if (keyCode == Keycode.DpadCenter)
				{
					handled = KeyEventManager.GetInstance().Handle("CenterKeyDown");
				}
				else if (keyCode == Keycode.Back)
				{
					handled = KeyEventManager.GetInstance().Handle("Back");
				}
				else if (keyCode == Keycode.VolumeUp)
				{
					AudioManager a = (AudioManager)GetSystemService(Context.AudioService);
					// Volume up first returns a Silent or Vibrate ringer to Normal, then raises
					// the music stream one step with UI and sound. Because the key is marked
					// handled, the system's own volume handling does not run.
					if (a.RingerMode == RingerMode.Silent || a.RingerMode == RingerMode.Vibrate)
					{
						a.RingerMode = RingerMode.Normal;
					}
					a.AdjustStreamVolume(Stream.Music, Adjust.Raise, VolumeNotificationFlags.ShowUi | VolumeNotificationFlags.PlaySound);

					handled = true;
				}
				else if (keyCode == Keycode.VolumeDown)
				{
					AudioManager a = (AudioManager)GetSystemService(Context.AudioService);
					a.AdjustStreamVolume(Stream.Music, Adjust.Lower, VolumeNotificationFlags.ShowUi | VolumeNotificationFlags.PlaySound);
					handled = true;
				}
				else if (keyCode == Keycode.Menu)
				{
					handled = KeyEventManager.GetInstance().Handle("Menu");
				}
				if (handled)
				{
					return handled;
				}
			}
			catch
			{
			}
			finally
			{
				try
				{
					// The finally block runs on every exit, including handled returns and
					// swallowed exceptions, so each key down sends VivrationStop.
					MessagingCenter.Send<string>("HandleKeyDown", "VivrationStop");
				}
				catch (Exception ex)
				{
					EventLogger.LogError("iMESH", "MessagingCenter.Send(VivrationStop) Failed.", ex, false);
				}
			}
			return false;
		}

		/// <summary>
		/// Handles auto-repeat of a held key. Keycode 285 sends MicPressHold with the repeat count,
		/// and D-pad holds resend the Down events flagged as repeats. OnBluetoothPttPressHold also
		/// calls it, with repeatCount 0.
		/// </summary>
		private bool HandleKeyDownHold(Keycode keyCode, int repeatCount = 0)
		{
			try
			{
				bool handled = false;
				if ((int)keyCode == 285)
				{
					// テンキーの*がシフト状態でF4、長押しでF5と、もう2つキー送信が発生する。＊＊これは間違い。長押しすると、F4だけがくり返し発生する。
					handled = KeyEventManager.GetInstance().Handle(new Galrinor.Shared.KeyEvent("MicPressHold", true, repeatCount));
					// The debug log fires once per hold, on the first repeat, and only when the
					// status is not Listening.
					if (repeatCount == 1 && Global.UserAgent.TalkStatus != GalrinorTalkStatus.Listening)
					{
						EventLogger.LogDebug("iMESH", "PTTボタンの長押し発信を検知しました");
					}
				}
				else if (keyCode == Keycode.DpadDown)
				{
					handled = KeyEventManager.GetInstance().Handle(new Galrinor.Shared.KeyEvent("DownKeyDown", true, 0));
				}
				else if (keyCode == Keycode.DpadUp)
				{
					handled = KeyEventManager.GetInstance().Handle(new Galrinor.Shared.KeyEvent("UpKeyDown", true, 0));
				}
				else if (keyCode == Keycode.DpadLeft)
				{
					handled = KeyEventManager.GetInstance().Handle(new Galrinor.Shared.KeyEvent("LeftKeyDown", true, 0));
				}
				else if (keyCode == Keycode.DpadRight)
				{
					handled = KeyEventManager.GetInstance().Handle(new Galrinor.Shared.KeyEvent("RightKeyDown", true, 0));
				}
				else if (keyCode == Keycode.Headsethook || keyCode == Keycode.MediaPlay || keyCode == Keycode.MediaPause)
				{
					if (Settings.PttType != Galrinor.Shared.PttHeadsetUtility.PttTypes.None)
					{
						handled = KeyEventManager.GetInstance().Handle("MicPressHold");
					}
					// Headset keys are reported handled regardless of the manager's result.
					handled = true;
				}
				if (handled)
				{
					return handled;
				}
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// Maps a key release to named events; keys not listed here return false so base dispatch
		/// sees them.
		/// </summary>
		private bool HandleKeyUp(Keycode keyCode)
		{
			try
			{
				bool handled = false;

				if ((int)keyCode == 285)
				{
					// テンキーの*がシフト状態でF4と、もう1つのキー送信から285に置き換わっていた。
					if (Settings.PttType != Galrinor.Shared.PttHeadsetUtility.PttTypes.None)
					{
						// The headset utility's pressed state is released before MicReleased is
						// sent, so both paths agree that PTT is up.
						if (Galrinor.Shared.PttHeadsetUtility.IsPressing)
						{
							Galrinor.Shared.PttHeadsetUtility.ReleaseUp();
						}
					}
					if (Global.UserAgent != null && Global.UserAgent.MicrophoneOn)
					{
						KeyEventManager.GetInstance().Handle("MicReleased");
						handled = true;
					}
				}
				// This is a new if rather than an else if, but keycode 285 matches none of the
				// following cases, so the result of the 285 branch stands.
				if (keyCode == Keycode.Headsethook || keyCode == Keycode.MediaPlay || keyCode == Keycode.MediaPause)
				{
					handled = true;
					if (Settings.PttType != Galrinor.Shared.PttHeadsetUtility.PttTypes.None)
					{
						if (Global.UserAgent != null && Global.UserAgent.MicrophoneOn)
						{
							KeyEventManager.GetInstance().Handle("MicReleased");
						}
					}
				}
				else if (keyCode == Keycode.DpadDown)
				{
					handled = KeyEventManager.GetInstance().Handle(new Galrinor.Shared.KeyEvent("DownKeyUp", false, 0));
				}
				else if (keyCode == Keycode.DpadUp)
				{
					handled = KeyEventManager.GetInstance().Handle(new Galrinor.Shared.KeyEvent("UpKeyUp", false, 0));
				}
				else if (keyCode == Keycode.Star)
				{
					handled = KeyEventManager.GetInstance().Handle(new Galrinor.Shared.KeyEvent("AstKeyUp", false, 0));
				}
				else if (keyCode == Keycode.DpadCenter)
				{
					handled = KeyEventManager.GetInstance().Handle(new Galrinor.Shared.KeyEvent("CenterKeyUp", false, 0));
				}

				if (handled)
				{
					return handled;
				}
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// Tracks whether # and volume down are held. Releasing keycode 287 while both are held
		/// clears device-owner status, updates the setting and shows a toast posted through the
		/// MAUI dispatcher; any failure shows the failure toast instead. All exceptions are
		/// swallowed.
		/// </summary>
		private void SecretCommand(Keycode keyCode, KeyEventActions keyEventAction)
		{
			try
			{
				if (keyCode == Keycode.Pound)
				{
					if (keyEventAction == KeyEventActions.Down)
					{
						_isPoundHolding = true;
					}
					else
					{
						_isPoundHolding = false;
					}
				}
				if (keyCode == Keycode.VolumeDown)
				{
					if (keyEventAction == KeyEventActions.Down)
					{
						_isVolumeDownHolding = true;
					}
					else
					{
						_isVolumeDownHolding = false;
					}
				}

				if ((int)keyCode == 287 && keyEventAction == KeyEventActions.Up)
				{
					if (_isPoundHolding && _isVolumeDownHolding)
					{
						try
						{
							ClearDeviceOwner();
							Settings.DeviceOwner = false;
							Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(() =>
							{
								try
								{
									Toast.MakeText(this, "DeviceOwner Cleared.", ToastLength.Long).Show();
								}
								catch
								{
								}
							});
						}
						catch
						{
							Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(() =>
							{
								try
								{
									Toast.MakeText(this, "Failed to Clear DeviceOwner.", ToastLength.Long).Show();
								}
								catch
								{
								}
							});
						}
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Turns the first grant result into a PermissionRequestResult and sends it under a message
		/// chosen by request code 1 to 5. For example, code 2 with Denied sends MicPermission with
		/// false. An empty result array counts as not granted, and other codes send nothing. The
		/// plugins and the base class still receive every result afterwards.
		/// </summary>
		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] global::Android.Content.PM.Permission[] grantResults)
		{
			bool result = false;
			if (grantResults.Length > 0 && grantResults[0] == global::Android.Content.PM.Permission.Granted)
			{
				result = true;
			}
			PermissionRequestResult permRequestResult = new PermissionRequestResult(result);
			switch (requestCode)
			{
				case 1:
				{
					try
					{
						MessagingCenter.Send<PermissionRequestResult>(permRequestResult, "GPSPermission");
					}
					catch (Exception ex)
					{
						EventLogger.LogError("iMESH", "MessagingCenter.Send(GPSPermission) Failed.", ex, false);
					}
					break;
				}
				case 2:
				{
					try
					{
						MessagingCenter.Send<PermissionRequestResult>(permRequestResult, "MicPermission");
					}
					catch (Exception ex)
					{
						EventLogger.LogError("iMESH", "MessagingCenter.Send(MicPermission) Failed.", ex, false);
					}
					break;
				}
				case 3:
				{
					try
					{
						MessagingCenter.Send<PermissionRequestResult>(permRequestResult, "CameraPermission");
					}
					catch (Exception ex)
					{
						EventLogger.LogError("iMESH", "MessagingCenter.Send(CameraPermission) Failed.", ex, false);
					}
					break;
				}
				case 4:
				{
					try
					{
						MessagingCenter.Send<PermissionRequestResult>(permRequestResult, "ReadStoragePermission");
					}
					catch (Exception ex)
					{
						EventLogger.LogError("iMESH", "MessagingCenter.Send(ReadStoragePermission) Failed.", ex, false);
					}
					break;
				}
				case 5:
				{
					try
					{
						MessagingCenter.Send<PermissionRequestResult>(permRequestResult, "ReadPhoneStatePermission");
					}
					catch (Exception ex)
					{
						EventLogger.LogError("iMESH", "MessagingCenter.Send(ReadPhoneStatePermission) Failed.", ex, false);
					}
					break;
				}
			}

			Plugin.XamarinUtil.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
			Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
			base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
		}

		private void StartAgingTestService()
		{
			// A running test is stopped first, so a start request always begins a fresh service.
			// From API 26 the service is started as a foreground service.
			if (Plugin.Galrinor.UserAgents.AgingTestRunner.GetInstance().IsRunning)
			{
				StopAgingTestService();
			}
			if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
			{
				StartForegroundService(_agingTestServiceStartIntent);
			}
			else
			{
				StartService(_agingTestServiceStartIntent);
			}
		}

		private void StopAgingTestService()
		{
			// StopService matches the service by component, so the start intent also identifies it
			// here.
			if (Plugin.Galrinor.UserAgents.AgingTestRunner.GetInstance().IsRunning)
			{
				StopService(_agingTestServiceStartIntent);
			}
		}

		private void StartGooglePlay()
		{
			try
			{
				string gpbaseuri = _googlplayAppBaseUri;
				var intent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(gpbaseuri + PackageName));
				// NewTask is added to both store intents.
				intent.AddFlags(ActivityFlags.NewTask);
				StartActivity(intent);
			}
			catch (ActivityNotFoundException)
			{
				var intent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(_googleplayBaseUri + PackageName));
				intent.AddFlags(ActivityFlags.NewTask);
				StartActivity(intent);
			}
		}

		/// <summary>
		/// こちらのメソッドを使ってVptのデバイスIDを取得する
		/// </summary>
		/// <returns></returns>
		public string GetGalrinorDeviceId()
		{
			// If building the ID throws, the exception reaches the caller before the setting is
			// changed or DeviceIdChanged is sent.
			string id = MakeGalrinorDeviceId();
			Settings.DeviceId = id;
			try
			{
				MessagingCenter.Send<string>("DeviceId", "DeviceIdChanged");
			}
			catch
			{
			}
			return id;
		}

		/// <summary>
		/// Returns "IMEI:" followed by the IMEI. A missing telephony service, an empty IMEI or "0"
		/// raises a general exception; a SecurityException is logged and rethrown.
		/// </summary>
		private string MakeGalrinorDeviceId()
		{
			try
			{
				var service = GetSystemService(Context.TelephonyService) as global::Android.Telephony.TelephonyManager;
				if (service != null && !string.IsNullOrEmpty(service.Imei) && service.Imei != "0")
				{
					return "IMEI:" + service.Imei;
				}
				throw new Exception("IMEIの取得に失敗しました。");
			}
			catch (Java.Lang.SecurityException e)
			{
				EventLogger.LogError("iMESH", "パーミッション不足", e, false);
				throw;
			}
		}

		/// <summary>
		/// GPSがオンになっているかチェックして、オフなら設定画面に飛ばす
		/// </summary>
		private void CheckGpsOn()
		{
			// The dialog cannot be dismissed by tapping outside it. The negative handler reads dlg
			// when clicked, after ShowHandy has assigned it.
			if (Galrinor.Shared.Geolocation.IsAvailable && !Galrinor.Shared.Geolocation.IsEnabled)
			{
				AlertDialog dlg = null;
				var builder = new AlertDialog.Builder(this, 16974393);
				builder.SetMessage(AppResources.Msg_Please_Gps_On)
					.SetCancelable(false)
					.SetPositiveButton(AppResources.Btn_Setting, (object s, DialogClickEventArgs e) =>
					{
						Intent intent = new Intent(global::Android.Provider.Settings.ActionLocationSourceSettings);
						StartActivity(intent);
					})
					.SetNegativeButton(AppResources.Btn_Cancel, (object s, DialogClickEventArgs e) =>
					{
						dlg.Cancel();
					});
				dlg = builder.ShowHandy();
			}
		}

		/// <summary>
		/// Entry point for a push-to-talk trigger from outside the activity. If the media semaphore
		/// has no free slot, Global.MediaCts is cancelled first. In kiosk mode, or when the
		/// activity runs in the foreground, the key is handled at once under the same delay and
		/// Listening rule as OnNewIntent; a null keycode means a 285 down. Otherwise the activity
		/// is started with SingleTop and ClearTop and the key is carried in extras for OnNewIntent.
		/// </summary>
		internal static void StartupOnPtt(Keycode? keycode, bool keyDown = true)
		{
			if (Global.MediaSemaphoreSlim.CurrentCount == 0)
			{
				try
				{
					if (Global.MediaCts != null)
					{
						Global.MediaCts.Cancel();
					}
				}
				catch (Exception ex)
				{
					EventLogger.LogError("iMESH", ex.Message, ex, false);
				}
			}
			// When kiosk mode is off, _current is dereferenced, so OnCreate must have run.
			if (Settings.IsExclusiveMode() || (_current.IsRunning() && MainActivity.IsApplicationInForeground()))
			{
				// 端末がロックタスク化されている時の処理。
				if (keycode != null)
				{
					if (Settings.PttDelaymsec == 0 || (Global.UserAgent != null && Global.UserAgent.TalkStatus == GalrinorTalkStatus.Listening))
					{
						if (keyDown)
						{
							_current.HandleKeyDown((Keycode)keycode);
						}
						else
						{
							_current.HandleKeyUp((Keycode)keycode);
						}
					}
				}
				else
				{
					if (Settings.PttDelaymsec == 0 || (Global.UserAgent != null && Global.UserAgent.TalkStatus == GalrinorTalkStatus.Listening))
					{
						MainActivity._current.HandleKeyDown((Keycode)285);
					}
				}
			}
			else
			{
				// 単純起動の場合。
				Context context = global::Android.App.Application.Context;
				var i = new Intent(context, typeof(MainActivity));
				i.AddFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTop);
				i.PutExtra("starupmode", (int)StartupModes.StartupOnPtt);
				if (keycode != null)
				{
					i.PutExtra("starupkeycode", (int)keycode);
					i.PutExtra("starupkeyisdown", keyDown);
				}
				context.StartActivity(i);
			}
		}

		/// <summary>
		/// Bluetooth子機のPTT長押し
		/// </summary>
		internal static void StartupOnBluetoothPtt()
		{
			// When the activity is not running it is brought up through StartupOnPtt as a 285
			// down; otherwise MicPressed is sent directly without the microphone checks that
			// HandleKeyDown makes.
			if (!_current.IsRunning())
			{
				// 画面が表示されていない場合は画面表示
				MainActivity.StartupOnPtt((Keycode)285);
			}
			else
			{
				KeyEventManager.GetInstance().Handle("MicPressed");
			}
		}

		private void WakeLockIfMcProductHandy(DeviceInfo device)
		{
			if (device.IsMcProduct)
			{
				PowerManager pm = GetSystemService(Context.PowerService) as PowerManager;
				string packageName = Plugin.XamarinUtil.AppInfo.PackageName;
				// The lock is taken at most once per instance; a partial wake lock keeps the CPU
				// running while the screen is off.
				if (_wakeLock == null)
				{
					_wakeLock = pm.NewWakeLock(WakeLockFlags.Partial, "iMESH");
					_wakeLock.Acquire();
				}
			}
		}

		/// <summary>
		/// Returns true when any running task's base activity has the given class name; on newer
		/// Android GetRunningTasks returns at least the caller's own tasks.
		/// </summary>
		private bool IsTaskRunning(Java.Lang.Class nService)
		{
			ActivityManager am = global::Android.App.Application.Context.GetSystemService(Context.ActivityService) as ActivityManager;
			foreach (var taskInfo in am.GetRunningTasks(Int32.MaxValue))
			{
				if (nService.Name.Equals(taskInfo.BaseActivity.ClassName)) return true;
			}
			return false;
		}

		private bool IsPackageInstalled(string packageName)
		{
			var pm = PackageManager;
			try
			{
				pm.GetPackageInfo(packageName, PackageInfoFlags.Activities);
				return true;
			}
			catch (PackageManager.NameNotFoundException)
			{
			}
			return false;
		}

		/// <summary>
		/// In kiosk mode with device ownership this reports running without checking tasks.
		/// </summary>
		public bool IsRunning()
		{
			if (Settings.ExclusiveMode == true && Settings.DeviceOwner == true)
			{
				return true;
			}
			return this.IsTaskRunning(this.Class);
		}

		/// <summary>
		/// Applies or removes kiosk mode and returns true only when this app is device owner. A
		/// device that cannot do exclusive mode clears the DeviceOwner setting and returns false.
		/// Otherwise the setting is refreshed from DevicePolicyManager. As owner it unhides one
		/// package, tries to uninstall a fixed list, sets lock-task packages, hides apps, switches
		/// the kiosk home activity, sets the status bar, and shows the store package again.
		/// </summary>
		private static bool SetupExclusiveMode(bool active)
		{
			DeviceInfo device = new DeviceInfo();
			if (!device.EnabledExclusiveMode)
			{
				Settings.DeviceOwner = false;
				return false;
			}

			MainActivity activity = GetCurrent();
			DevicePolicyManager dpm = activity.GetSystemService(Context.DevicePolicyService) as DevicePolicyManager;
			Settings.DeviceOwner = dpm.IsDeviceOwnerApp(activity.PackageName);
			if (Settings.DeviceOwner)
			{
				// ロックタスク化
				ComponentName adminName = new ComponentName(activity.ApplicationContext, Java.Lang.Class.FromType(typeof(AdminReceiver)));
				ComponentName comp = new ComponentName(activity.ApplicationContext, Java.Lang.Class.FromType(typeof(KioskHomeActivity)));

				try
				{
					if (dpm.IsApplicationHidden(adminName, "com.redstone.ota.ui"))
					{
						dpm.SetApplicationHidden(adminName, "com.redstone.ota.ui", false);
					}
				}
				catch (Exception ex)
				{
					EventLogger.LogError("iMESH", "DevicePolicyManager.SetApplicationHidden({app})に失敗しました。", ex, false);
				}

				var packageNameList = new List<string>();
				packageNameList.Add("com.wagd.easenf");
				packageNameList.Add("com.wagd.gem");
				packageNameList.Add("com.wagd.smarter");
				packageNameList.Add("com.wagd.xioan");
				packageNameList.Add("com.yileiya.ayase");
				// Each uninstall runs in its own try, so one failure is printed and the loop
				// continues with the next package.
				foreach(string packageName in packageNameList)
				{
					try
					{
						UninstallPackage(packageName);
					}
					catch (Exception ex)
					{
						System.Console.WriteLine($"MainActivity.UninstallPackage({packageName}) failed. error={ex.Message}");
					}
				}

				// An empty array removes every package from lock-task mode.
				dpm.SetLockTaskPackages(adminName, active ? new string[] { activity.PackageName } : new string[0]);

				// A MAIN intent with the DEFAULT, HOME and LAUNCHER categories makes
				// KioskHomeActivity the persistent home handler while active.
				IntentFilter filter = new IntentFilter(global::Android.Content.Intent.ActionMain);
				filter.AddCategory(Intent.CategoryDefault);
				filter.AddCategory(Intent.CategoryHome);
				filter.AddCategory(Intent.CategoryLauncher);

				// These three apps stay hidden whether kiosk mode is on or off; only
				// ClearDeviceOwnerApp shows them again.
				if (!dpm.IsApplicationHidden(adminName, "com.google.android.googlequicksearchbox"))
				{
					dpm.SetApplicationHidden(adminName, "com.google.android.googlequicksearchbox", true);
				}
				if (!dpm.IsApplicationHidden(adminName, "com.android.music"))
				{
					dpm.SetApplicationHidden(adminName, "com.android.music", true);
				}
				if (!dpm.IsApplicationHidden(adminName, "com.android.sossettings"))
				{
					dpm.SetApplicationHidden(adminName, "com.android.sossettings", true);
				}

				if (active)
				{
					dpm.AddPersistentPreferredActivity(adminName, filter, comp);
					activity.PackageManager.SetComponentEnabledSetting(comp, ComponentEnabledState.Enabled, ComponentEnableOption.DontKillApp);
					try
					{
						// Failure to disable the keyguard is ignored, so the rest of kiosk setup
						// still completes.
						dpm.SetKeyguardDisabled(adminName, true);
					}
					catch
					{
					}
				}
				else
				{
					activity.PackageManager.SetComponentEnabledSetting(comp, ComponentEnabledState.Disabled, ComponentEnableOption.DontKillApp);
					dpm.ClearPackagePersistentPreferredActivities(adminName, activity.PackageName);
				}

				dpm.SetApplicationHidden(adminName, "com.google.android.youtube", active);
				dpm.SetApplicationHidden(adminName, "com.android.dialer", active);

				// ステータスバーを表示するのは開発者モードの時のみ。
				if (!Settings.IsDeveloperMode)
				{
					// In developer mode the status bar is left as it is here.
					dpm.SetStatusBarDisabled(adminName, active);
				}
				SetApplicationHiddenStoreApp(false);

				return true;
			}

			return false;
		}

		/// <summary>
		/// Hides or shows the store package, only as device owner and only when its state differs.
		/// Every exception is swallowed, including a null current activity.
		/// </summary>
		public static void SetApplicationHiddenStoreApp(bool isHidden)
		{
			try
			{
				MainActivity activity = GetCurrent();
				DevicePolicyManager dpm = activity.GetSystemService(Context.DevicePolicyService) as DevicePolicyManager;
				if (dpm.IsDeviceOwnerApp(activity.PackageName))
				{
					ComponentName adminName = new ComponentName(activity.ApplicationContext, Java.Lang.Class.FromType(typeof(AdminReceiver)));
					if (dpm.IsApplicationHidden(adminName, "com.android.vending") != isHidden)
					{
						dpm.SetApplicationHidden(adminName, "com.android.vending", isHidden);
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Steps toward device ownership. It returns when the device cannot do exclusive mode, when
		/// the app is already owner, or when the helper package is not installed. If the admin
		/// receiver is already active it asks the helper for ownership; otherwise it opens the
		/// system add-admin screen, so a later OnCreate can reach the helper step.
		/// </summary>
		private void RequestAddDeviceAdmin()
		{
			DeviceInfo device = new DeviceInfo();
			if (!device.EnabledExclusiveMode)
			{
				Settings.DeviceOwner = false;
				return;
			}

			if (Settings.DeviceOwner == true)
			{
				return;
			}
			if (!this.IsPackageInstalled(Galrinor.AppConfiguration.PackageNameSetDeviceOwner))
			{
				return;
			}

			DevicePolicyManager dpm = this.GetSystemService(Context.DevicePolicyService) as DevicePolicyManager;
			ComponentName adminName = new ComponentName(this, Java.Lang.Class.FromType(typeof(AdminReceiver)));
			if (dpm.IsAdminActive(adminName))
			{
				StartSetDeviceOwnerApp();
				return;
			}

			Intent intent = new Intent(DevicePolicyManager.ActionAddDeviceAdmin);
			intent.PutExtra(DevicePolicyManager.ExtraDeviceAdmin, adminName);
			// The explanation shown on the add-admin screen is just this app's package name.
			intent.PutExtra(DevicePolicyManager.ExtraAddExplanation, this.PackageName);
			this.StartActivity(intent);
		}

		/// <summary>
		/// Like the other Start...App helpers below, starts a fixed component from the current
		/// activity and swallows any failure, such as a missing target.
		/// </summary>
		public static void StartFirmwareUpdateApp()
		{
			try
			{
				MainActivity activity = GetCurrent();
				Intent intent = new Intent();
				intent.SetClassName(Galrinor.AppConfiguration.PackageNameFirmwareUpdater, Galrinor.AppConfiguration.ActivityNameFirmwareUpdater);
				activity.StartActivity(intent);
			}
			catch
			{
			}
		}

		public static void StartWifiSettingApp()
		{
			try
			{
				MainActivity activity = GetCurrent();
				Intent intent = new Intent();
				intent.SetAction(global::Android.Provider.Settings.ActionWifiSettings);
				activity.StartActivity(intent);
			}
			catch
			{
			}
		}

		public static void StartFileManagerApp()
		{
			try
			{
				var activity = GetCurrent();
				var intent = new Intent();
				intent.SetClassName("com.cyanogenmod.filemanager", "com.cyanogenmod.filemanager.activities.NavigationActivity");
				activity.StartActivity(intent);
			}
			catch
			{
			}
		}

		/// <summary>
		/// This helper and the battery and mobile-network ones show the exception message as a
		/// toast instead of failing silently.
		/// </summary>
		public static void StartUsbModeChooser()
		{
			try
			{
				var activity = GetCurrent();
				var intent = new Intent();
				intent.SetClassName("com.android.settings", "com.android.settings.deviceinfo.UsbModeChooserActivity");
				activity.StartActivity(intent);
			}
			catch (Exception ex)
			{
				try
				{
					Toast.MakeText(_current, ex.Message, ToastLength.Long).Show();
				}
				catch
				{
				}
			}
		}

		public static void StartBluetoothSettingApp()
		{
			try
			{
				MainActivity activity = GetCurrent();
				Intent intent = new Intent();
				intent.SetAction(global::Android.Provider.Settings.ActionBluetoothSettings);
				activity.StartActivity(intent);
			}
			catch
			{
			}
		}

		public static void StartBatterySettingApp()
		{
			try
			{
				var activity = GetCurrent();
				var intent = new Intent();
				intent.SetAction(Intent.ActionPowerUsageSummary);
				activity.StartActivity(intent);
			}
			catch (Exception ex)
			{
				try
				{
					Toast.MakeText(_current, ex.Message, ToastLength.Long).Show();
				}
				catch
				{
				}
			}
		}

		public static void StartMobileNetworkSettingApp()
		{
			try
			{
				var activity = GetCurrent();
				var intent = new Intent();
				intent.SetAction(global::Android.Provider.Settings.ActionWirelessSettings);
				activity.StartActivity(intent);
			}
			catch (Exception ex)
			{
				try
				{
					Toast.MakeText(_current, ex.Message, ToastLength.Long).Show();
				}
				catch
				{
				}
			}
		}

		public static void StartKeyBoardSettingApp()
		{
			try
			{
				var activity = GetCurrent();
				var intent = new Intent();
				intent.SetClassName("com.android.settings", "com.android.settings.Settings$AvailableVirtualKeyboardActivity");
				activity.StartActivity(intent);
			}
			catch
			{
			}
		}

		public static void StartDisplaySettingApp()
		{
			try
			{
				var activity = GetCurrent();
				var intent = new Intent();
				intent.SetClassName("com.android.settings", "com.android.settings.Settings$DisplaySettingsActivity");
				activity.StartActivity(intent);
			}
			catch
			{
			}
		}

		/// <summary>
		/// 隠蔽モードに移行させます。
		/// </summary>
		public static void StartSetDeviceOwnerApp()
		{
			if (Settings.DeviceOwner)
			{
				return;
			}

			var activity = GetCurrent();
			ComponentName adminName = new ComponentName(activity, Java.Lang.Class.FromType(typeof(AdminReceiver)));

			var intent = new Intent();
			intent.SetClassName(AppConfiguration.PackageNameSetDeviceOwner, AppConfiguration.ActivityNameSetDeviceOwner);
			var list = new List<string>()
			{
				activity.PackageName,
				adminName.ClassName,
			};
			intent.PutStringArrayListExtra(AppConfiguration.RequestParameterSetDeviceOwner, list);
			activity.StartActivityForResult(intent, REQUEST_SETDEVICEOWNER);
		}


		/// <summary>
		/// Shows the three apps that SetupExclusiveMode hides, each in its own try, then gives up
		/// device-owner status. It does nothing unless this app is still owner.
		/// </summary>
		private static void ClearDeviceOwnerApp()
		{
			MainActivity activity = GetCurrent();
			DevicePolicyManager dpm = activity.GetSystemService(Context.DevicePolicyService) as DevicePolicyManager;
			if (dpm.IsDeviceOwnerApp(activity.PackageName))
			{
				try
				{
					ComponentName adminName = new ComponentName(activity.ApplicationContext, Java.Lang.Class.FromType(typeof(AdminReceiver)));
					try
					{
						if (dpm.IsApplicationHidden(adminName, "com.google.android.googlequicksearchbox"))
						{
							dpm.SetApplicationHidden(adminName, "com.google.android.googlequicksearchbox", false);
						}
					}
					catch
					{
					}
					try
					{
						if (dpm.IsApplicationHidden(adminName, "com.android.music"))
						{
							dpm.SetApplicationHidden(adminName, "com.android.music", false);
						}
					}
					catch
					{
					}
					try
					{
						if (dpm.IsApplicationHidden(adminName, "com.android.sossettings"))
						{
							dpm.SetApplicationHidden(adminName, "com.android.sossettings", false);
						}
					}
					catch
					{
					}
				}
				catch (Exception)
				{
				}
				dpm.ClearDeviceOwnerApp(activity.PackageName);
			}
		}

		public static bool SetExclusiveMode(bool isExclusive)
		{
			return SetupExclusiveMode(isExclusive);
		}

		public static void ClearDeviceOwner()
		{
			// Kiosk mode is undone first, while owner-only policy calls are still allowed;
			// ownership is cleared only if that call confirmed this app is owner.
			if (SetupExclusiveMode(false))
			{
				ClearDeviceOwnerApp();
			}
		}

		/// <summary>
		/// マニュアルアップデートを起動
		/// </summary>
		public static void ExecuteAppManualUpdate()
		{
			// Checks only the build-time flag, not the user settings that StartAutoUpdate
			// requires; its second argument is true where the automatic path passes false.
			if (AppConfiguration.AutoUpdateEnable == true)
			{
				AppUpdater.Start(Galrinor.AppConfiguration.GetIntance().GetAutoUpdateUrl(), true, false);
			}
		}

		/// <summary>
		/// デバッグモードのオン設定を反映させる
		/// </summary>
		/// <param name="enabled"></param>
		public static void SetDeveloperMode(bool enabled)
		{
			// The status bar follows Settings.IsDeveloperMode, not the enabled parameter, so the
			// setting must be saved before this call; it is disabled unless developer mode is on.
			if (Settings.DeviceOwner)
			{
				MainActivity mainactivity = MainActivity.GetCurrent();
				DevicePolicyManager devicepolicymanager = mainactivity.GetSystemService(Context.DevicePolicyService) as DevicePolicyManager;
				ComponentName devicepolicyadminreceiver = new ComponentName(mainactivity.ApplicationContext, Java.Lang.Class.FromType(typeof(AdminReceiver)));
				devicepolicymanager.SetStatusBarDisabled(devicepolicyadminreceiver, !Settings.IsDeveloperMode);
			}
		}

		/// <summary>
		/// Kept apart from the permission request codes 1 to 5 handled in
		/// OnRequestPermissionsResult.
		/// </summary>
		const int REQUEST_SETDEVICEOWNER = 1000;
		protected override void OnActivityResult(int requestCode, Result resultCode, Intent intent)
		{
			base.OnActivityResult(requestCode, resultCode, intent);
			if (requestCode == REQUEST_SETDEVICEOWNER)
			{
				// Success is read from a boolean extra; on success kiosk mode is reapplied under
				// the same condition that OnCreate uses.
				if (intent != null && intent.GetBooleanExtra(AppConfiguration.ResponseParameterSetDeviceOwner, false))
				{
					try
					{
						Toast.MakeText(MainActivity.GetCurrent(), "DeviceOwner setup is Succeeded!!", ToastLength.Long).Show();
					}
					catch
					{
					}
					SetupExclusiveMode(Settings.UserAgentCd > 0 && Settings.ExclusiveMode);
				}
			}
		}

		public static MainActivity GetCurrent()
		{
			return _current;
		}

		private static int resumed;
		private static int paused;
		private static int started;
		private static int stopped;

		/// <summary>
		/// Registers this app with the monitor app as a JSON array holding one entry with both
		/// timers set to 30. It returns false when the monitor is not installed or cannot be
		/// started. OnCreate calls it with suspend false.
		/// </summary>
		public static bool StartAppMonitor(bool suspend = false)
		{
			var activity = MainActivity.GetCurrent();
			if (!activity.IsPackageInstalled(Galrinor.AppConfiguration.PackageNameAppMonitor))
			{
				return false;
			}
			Intent intent = new Intent();
			var list = new AppMonitorSetting[]
			{
				new AppMonitorSetting()
				{
					PackageName = activity.PackageName,
					DisplayName = "iMESH",
					ShowCountDown = true,
					MonitoringTimer = 30,
					CountDownTimer = 30,
					IsSuspended = suspend,
				}
			};
			try
			{
				intent.SetClassName(AppConfiguration.PackageNameAppMonitor, AppConfiguration.ActivityNameAppMonitor);
				intent.PutExtra(AppConfiguration.RequestParameterAppMonitor, JsonConvert.SerializeObject(list));
				activity.StartActivity(intent);
			}
			catch
			{
				return false;
			}
			return true;
		}

		private void OnBluetoothPttPressHold(object sender, EventArgs e)
		{
			// A long Bluetooth PTT press is treated as a held headset hook, which sends
			// MicPressHold unless PttType is None.
			this.HandleKeyDownHold(Keycode.Headsethook);
		}


		private void OnBluetoothPttReleaseUp(object sender, EventArgs e)
		{
			// As in DispatchKeyEventMain, a release is ignored while no page is shown.
			if (!AppHandy.GetInstance().IsShownPage)
			{
				return;
			}
			this.HandleKeyUp(Keycode.Headsethook);
		}

		public static bool Reboot()
		{
			DeviceInfo device = new DeviceInfo();
			if (!device.EnabledExclusiveMode)
			{
				return false;
			}

			MainActivity activity = GetCurrent();
			DevicePolicyManager dpm = activity.GetSystemService(Context.DevicePolicyService) as DevicePolicyManager;
			if (dpm.IsDeviceOwnerApp(activity.PackageName))
			{
				ComponentName adminName = new ComponentName(activity.ApplicationContext, Java.Lang.Class.FromType(typeof(AdminReceiver)));
				try
				{
					// True is returned for a device owner even when the reboot call throws.
					dpm.Reboot(adminName);
				}
				catch
				{
				}
				return true;
			}

			return false;
		}

		public static bool IsApplicationInForeground()
		{
			// Foreground means more resumes than pauses and more starts than stops; for example
			// start, resume, pause gives 1 resume and 1 pause, so false.
			return resumed > paused && started > stopped;
		}

		/// <summary>
		/// Reaches PackageInstaller through Java reflection and uninstalls with a pending intent to
		/// this activity as the result sender. From API 31 a mutability flag is required, so
		/// Immutable is set there.
		/// </summary>
		private static void UninstallPackage(string packagename)
		{
			var intent = new Intent(GetCurrent(), GetCurrent().Class);
			var pendingIntent = PendingIntent.GetActivity(GetCurrent(), 0, intent, Build.VERSION.SdkInt >= BuildVersionCodes.S ? PendingIntentFlags.Immutable : (PendingIntentFlags)0);
			var method = GetCurrent().PackageManager.Class.GetMethod("getPackageInstaller");
			if (method != null)
			{
				var packageInstaller = (PackageInstaller)method.Invoke(GetCurrent().PackageManager);
				if (packageInstaller != null)
				{
					packageInstaller.Uninstall(packagename, pendingIntent.IntentSender);
				}
			}
		}

		/// <summary>
		/// Refreshes the DeviceOwner setting and changes the status bar only when neither developer
		/// nor kiosk mode is on. It returns true for any device owner, even when nothing changed.
		/// </summary>
		public static bool SetStatusBarEnabled(bool enabled)
		{
			MainActivity activity = GetCurrent();
			DevicePolicyManager devicePolicyManager = activity.GetSystemService(Context.DevicePolicyService) as DevicePolicyManager;
			Settings.DeviceOwner = devicePolicyManager.IsDeviceOwnerApp(activity.PackageName);
			if (Settings.DeviceOwner)
			{
				ComponentName adminName = new ComponentName(activity.ApplicationContext, Java.Lang.Class.FromType(typeof(AdminReceiver)));
				if (!(Settings.IsDeveloperMode || Settings.IsExclusiveMode()))
				{
					// 開発者モードかビジネスモードの場合はスターテスバーが無効化できない
					devicePolicyManager.SetStatusBarDisabled(adminName, !enabled);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Only prints the override-APN state and each configured APN to the console; nothing is
		/// changed.
		/// </summary>
		private void AddOverrideApn()
		{
			DevicePolicyManager devicePolicyManager = this.GetSystemService(Context.DevicePolicyService) as DevicePolicyManager;
			ComponentName adminName = new ComponentName(this, Java.Lang.Class.FromType(typeof(AdminReceiver)));
			if (devicePolicyManager.IsDeviceOwnerApp(this.PackageName))
			{
				var isEnabled = devicePolicyManager.IsOverrideApnEnabled(adminName);
				System.Console.WriteLine($"AddOverrideApn.IsOverrideApnEnabled={isEnabled}");
				var list = devicePolicyManager.GetOverrideApns(adminName);
				if (list == null)
				{
					System.Console.WriteLine($"AddOverrideApn.GetOverrideApns is null.");
					return;
				}
				if (list.Count == 0)
				{
					System.Console.WriteLine($"AddOverrideApn.GetOverrideApns return count 0.");
					return;
				}
				foreach (var apn in list)
				{
					System.Console.WriteLine($"AddOverrideApn.apn.EntryName={apn.EntryName}, ApnName={apn.ApnName}, User={apn.User}");
				}
			}
		}

		private void SetMultiProfileSIMThema()
		{
			var simManager = DependencyService.Get<ISimManager>();
			// When a sub-profile is active, four header colours in the app resources are
			// overridden, with both backgrounds at alpha 220 of 255; otherwise the theme is left
			// unchanged.
			if (simManager.IsMultiProfileSimSubProfileEnable)
			{
				Microsoft.Maui.Controls.Application.Current.Resources["Main_View_Header_Text_Color"] = Microsoft.Maui.Graphics.Colors.White;
				Microsoft.Maui.Controls.Application.Current.Resources["Main_View_Header_Line_Color"] = Microsoft.Maui.Graphics.Colors.LightGray;
				Microsoft.Maui.Controls.Application.Current.Resources["Main_View_Header_Background1_Color"] = Microsoft.Maui.Graphics.Color.FromRgba(64, 64, 64, 220);
				Microsoft.Maui.Controls.Application.Current.Resources["Main_View_Header_Background2_Color"] = Microsoft.Maui.Graphics.Color.FromRgba(80, 80, 80, 220);
			}
		}
	}
}
