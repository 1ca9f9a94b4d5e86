/*
 * Collects structured log events on Android and hands them in batches to the loggers made by
 * registered adapters. Init sets the source, creates the adapter list and hooks the
 * unhandled-exception events, and AddAdapter must come after it. Each Log method wraps a payload
 * in an EventLog stamped with time, level, source and tag, then passes it to Write. Write either
 * appends to a locked in-memory buffer or, with buffering off, sends the event to each logger at
 * once. The buffer is emptied by Flush, by Write once the threshold is passed, and by the exit and
 * crash logs. Device, SIM, network and signal details come from the Android telephony services,
 * and most of these helpers return null or empty on failure.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Plugin.XamarinUtil.Logging.Events;
using Android.Telephony;
using System.Diagnostics;
using static Android.Provider.Settings;

namespace Plugin.XamarinUtil.Logging
{
	public static partial class EventLogger
	{
		/// <summary>
		/// Guards _eventLogBuffer across threads; it is held only to add, count or swap the list,
		/// never while loggers write.
		/// </summary>
		static object _syncObj = new object();
		/// <summary>
		/// Pending events in arrival order, emptied by each Flush.
		/// </summary>
		static List<EventLog> _eventLogBuffer = new List<EventLog>();
		/// <summary>
		/// Set by Init; when false, Write skips the buffer and calls each logger with a one-element
		/// array.
		/// </summary>
		static bool _useBuffer = true;

		/// <summary>
		/// Write flushes once the buffer holds more than this many events, so with 5000 the flush
		/// comes on the 5001st buffered event.
		/// </summary>
		public static int BufferAutoFlushCount { get; private set; } = 5000;

		/// <summary>
		/// While this is null, Write drops every event, so nothing is logged before Init.
		/// </summary>
		public static EventLogSource Source { get; private set; }
		public static bool IsInitialized { get; private set; }

		/// <summary>
		/// Created by Init and filled by AddAdapter; Write and Flush call each entry in turn.
		/// </summary>
		static List<IEventLogger> _eventLoggers;

		/// <summary>
		/// Replaces the adapter list, so calling Init again drops adapters added before.
		/// IsInitialized turns true only after the exception handlers are hooked.
		/// </summary>
		public static void Init(EventLogSource source, bool buffer = true)
		{
			Source = source;
			_eventLoggers = new List<IEventLogger>();
			_useBuffer = buffer;
			PlatformInit();
			IsInitialized = true;
		}

		/// <summary>
		/// Needs Init first, because the list it appends to is created there; each adapter gives
		/// one logger.
		/// </summary>
		public static void AddAdapter(IEventLogAdapter adapter)
		{
			_eventLoggers.Add(adapter.NewLogger());
		}

		public static void Write(EventLog e)
		{
			// Without a source from Init the event is dropped, not buffered.
			if (Source == null)
				return;
			if (_useBuffer)
			{
				int count;
				lock (_syncObj)
				{
					_eventLogBuffer.Add(e);
					// The count is read inside the lock, so the threshold check below sees the
					// size right after this add.
					count = _eventLogBuffer.Count;
				}

				if (count > BufferAutoFlushCount)
				{
					Flush();
				}
			}
			else
			{
				foreach (var logger in _eventLoggers)
					logger.Write(new[] { e });
			}

		}

		/// <summary>
		/// Copies and clears the buffer in one locked step, then writes the copy outside the lock,
		/// so events that arrive meanwhile go into the next batch; each logger gets the same array.
		/// </summary>
		public static void Flush()
		{
			EventLog[] ary = null;

			lock (_syncObj)
			{
				ary = _eventLogBuffer.ToArray();
				_eventLogBuffer.Clear();
			}

			// An empty buffer stops here, so loggers are never called with an empty batch.
			if (ary == null || ary.Length == 0)
				return;

			foreach (var logger in _eventLoggers)
				logger.Write(ary);
		}

		/// <summary>
		/// Reads Source.DeviceId and Source.OrgId directly, so Init must have run; the product
		/// object is stored as given and the event is logged at INFO.
		/// </summary>
		public static void LogStartApp(object product, string firmwareVersionString = null)
		{
			var di = new Events.DeviceInfo()
			{
				Id = Source.DeviceId,
				Idiom = DeviceInfo.Idiom.ToString(),
				Model = DeviceInfo.Model,
				FirmwareVersionString = firmwareVersionString,
				Name = DeviceInfo.Name,
				Platform = DeviceInfo.Platform.ToString(),
				VersionString = DeviceInfo.VersionString,
				Imei = GetImei(),
			};

			var ap = new Events.AppInfo()
			{
				BuildString = AppInfo.BuildString,
				Name = AppInfo.Name,
				PackageName = AppInfo.PackageName,
				VersionString = AppInfo.VersionString
			};

			var ui = new UserInfo()
			{
				OrgId = Source.OrgId,
			};


			// Null when the telephony service is missing or throws; the event then has no SIM
			// list.
			var sims = GetSimInfo();
			
			var ase = new AppStartEvent(product, di, ap, ui, sims);
			Write(new EventLog(
				DateTimeOffset.Now,
				EventLogLevel.INFO,
				Source,
				EventLogTag.AppStart,
				ase
			));
		}

		/// <summary>
		/// This method, LogDebug, LogInfo and LogWarn differ only in level; each wraps the message
		/// in a MessageEvent under the caller's tag.
		/// </summary>
		public static void LogTrace(string tag, string message)
		{
			var ev = new MessageEvent() { Message = message };
			Write(new EventLog(
				DateTimeOffset.Now,
				EventLogLevel.TRACE,
				Source,
				tag,
				ev
			));
		}

		public static void LogDebug(string tag, string message)
		{
			var ev = new MessageEvent() { Message = message };
			Write(new EventLog(
				DateTimeOffset.Now,
				EventLogLevel.DEBUG,
				Source,
				tag,
				ev
			));
		}

		public static void LogInfo(string tag, string message)
		{
			var ev = new MessageEvent() { Message = message };
			Write(new EventLog(
				DateTimeOffset.Now,
				EventLogLevel.INFO,
				Source,
				tag,
				ev
			));
		}

		public static void LogWarn(string tag, string message)
		{
			var ev = new MessageEvent() { Message = message };
			Write(new EventLog(
				DateTimeOffset.Now,
				EventLogLevel.WARN,
				Source,
				tag,
				ev
			));
		}

		/// <summary>
		/// sendAppCenter false keeps the error from App Center; this log sends nothing there.
		/// </summary>
		public static void LogError(string tag, string message, Exception ex, bool withNetworkInfo = false, bool addStackTrace = true, bool sendAppCenter = true)
		{
			// A null ex leaves the message as passed; otherwise the exception's type and message
			// are appended, plus the stack trace when addStackTrace is true, with newlines turned
			// into <br/> so it stays on one line.
			if (ex != null)
			{
				message += $", 例外の詳細: (Type: {ex.GetType().ToString()}, Message: {ex.Message}" + (addStackTrace ? $", StackTrace: {ex.StackTrace?.Replace("\n", "<br/>")})" : ")");
			}

			var ev = new MessageEvent() { Message = message };
			var log = new EventLog(
				DateTimeOffset.Now,
				EventLogLevel.ERROR,
				Source,
				tag,
				ev
			);

			// The snapshot is gathered synchronously, which can include the cell-info wait in
			// PlatformGetSignalStrength.
			if (withNetworkInfo)
			{
				var netInfo = CreateNetworkEvent();
				// Stored beside the message payload under c_network, the same tag LogNetwork uses.
				log.Contents.Add("c_network", netInfo);
			}

			Write(log);
		}

		public static void LogExitApp(string message)
		{
			var ev = new AppExitEvent() { Message = message };
			Write(new EventLog(
				DateTimeOffset.Now,
				EventLogLevel.INFO,
				Source,
				"c_app_exit",
				ev
			));
			// Flushes right after writing, so the exit event and everything buffered before it
			// reach the loggers without waiting for the threshold.
			Flush();
		}

		public static void LogCrashApp(Exception ex)
		{
			// Unlike LogError, the stack trace is always included; a null ex throws here, which
			// LogUnhandledException catches.
			string message = $"例外の詳細: (Type: {ex.GetType().ToString()}, Message: {ex.Message}, StackTrace: {ex.StackTrace?.Replace("\n", "<br/>")})";
			var ev = new AppCrashEvent() { Message = message };
			Write(new EventLog(
				DateTimeOffset.Now,
				EventLogLevel.FATAL,
				Source,
				"c_app_crash",
				ev
			));
			// Flushed at once, as in LogExitApp, so the FATAL event is not left in the buffer.
			Flush();
		}

		/// <summary>
		/// Logs at TRACE under c_method_start; LogEndMedhot is the matching end marker under
		/// c_method_end.
		/// </summary>
		public static void LogStartMedhot(string message)
		{
			var ev = new MethodStartEvent() { Message = message };
			Write(new EventLog(
				DateTimeOffset.Now,
				EventLogLevel.TRACE,
				Source,
				"c_method_start",
				ev
			));
		}

		public static void LogEndMedhot(string message)
		{
			var ev = new MethodEndEvent() { Message = message };
			Write(new EventLog(
				DateTimeOffset.Now,
				EventLogLevel.TRACE,
				Source,
				"c_method_end",
				ev
			));
		}

		/// <summary>
		/// Each battery enum is stored by its name, for example Charging, rather than its number.
		/// </summary>
		public static void LogBattery()
		{
			var ev = new BatteryEvent()
			{
				ChargeLevel = Battery.ChargeLevel,
				EnergySaverStatus = Battery.EnergySaverStatus.ToString(),
				PowerSource = Battery.PowerSource.ToString(),
				State = Battery.State.ToString()
			};

			Write(new EventLog(
				DateTimeOffset.Now,
				EventLogLevel.INFO,
				Source,
				"c_battery",
				ev
			));
		}

		/// <summary>
		/// The caller builds the payload, and it is logged unchanged under c_battery_info.
		/// </summary>
		public static void LogBatteryInfo(BatteryInfoEvent info)
		{
			Write(new EventLog(
				DateTimeOffset.Now,
				EventLogLevel.INFO,
				Source,
				"c_battery_info",
				info
			));
		}

		public static void LogNetwork()
		{
			var ev = CreateNetworkEvent();

			Write(new EventLog(
				DateTimeOffset.Now,
				EventLogLevel.INFO,
				Source,
				"c_network",
				ev
			));
		}

		/// <summary>
		/// Each part is read on demand; a failing telephony helper gives null for its part instead
		/// of throwing.
		/// </summary>
		static NetworkEvent CreateNetworkEvent()
		{
			string connectProfile = null;
			if (Connectivity.ConnectionProfiles != null)
			{
				// Joins profile names with commas, so WiFi and Cellular give "WiFi,Cellular"; a
				// null list leaves the field null.
				connectProfile = string.Join(",", Connectivity.ConnectionProfiles.Select(p => p.ToString()));
			}

			var netInfo = new NetworkEvent()
			{
				ConnectionProfile = connectProfile,
				NetworkAccess = Connectivity.NetworkAccess.ToString(),
				//note! Androidの場合、READ_PHONE_STATE権限が付与されていないとSimStateがNotReadyになって情報が取れない
				NetworkType = GetNetworkType(),
				SignalStrength = GetSignalStrength()
			};

			return netInfo;
		}

		static string GetImei()
		{
			return PlatformGetImei();
		}

		public static SimInfo[] GetSimInfo()
		{
			return PlatformGetSimInfo();
		}

		/// <summary>
		/// Unlike GetSimInfo, this reads the active subscription list and adds slot index and phone
		/// number.
		/// </summary>
		public static SubscriptionSimInfo[] GetSubscritionSimInfos()
		{
			return PlatformGetSubscritionSimInfos();
		}

		static string GetNetworkType()
		{
			return PlatformGetNetworkType();
		}

		static NetworkEvent.NetworkSignalStrength GetSignalStrength()
		{
			return PlatformGetSignalStrength();
		}

		/// <summary>
		/// Serializes signal-strength lookups, so only one request at a time clears and polls
		/// _cellInfos.
		/// </summary>
		static object _cellInfosLock = new();
		/// <summary>
		/// Written by MyCellInfoCallback on a background thread and polled by
		/// GetCellInfoUpdateAsync; null means no answer yet.
		/// </summary>
		static IList<CellInfo> _cellInfos;

		/// <summary>
		/// Routes unhandled AppDomain exceptions and unobserved task exceptions to
		/// LogUnhandledException.
		/// </summary>
		internal static void PlatformInit()
		{
			AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
			TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;
		}

		internal static string PlatformGetImei()
		{
			try
			{
				var tm = (TelephonyManager)Platform.AppContext.GetSystemService(Context.TelephonyService);
				// An IMEI of "0" counts as missing; each fallback case, including a
				// SecurityException, returns an empty string rather than null.
				if (tm != null && !string.IsNullOrEmpty(tm.Imei) && tm.Imei != "0")
					return tm.Imei;
			}
			catch (Java.Lang.SecurityException ex)
			{
			}

			return string.Empty;
		}

		/// <summary>
		/// Gives one SimInfo per active slot when multiple SIMs are allowed, otherwise one from the
		/// default manager; null when the service is missing or a call throws.
		/// </summary>
		internal static SimInfo[] PlatformGetSimInfo()
		{
			List<SimInfo> list = new List<SimInfo>();

			try
			{
				var telephonyManager = (TelephonyManager)Platform.AppContext.GetSystemService(Context.TelephonyService);
				if (telephonyManager != null)
				{
					MultiSimMode? multiSimMode = null;
					try
					{
						// A failure here leaves multiSimMode null, which falls through to the
						// single-SIM branch.
						multiSimMode = telephonyManager.IsMultiSimSupported();
					}
					catch
					{
					}

					//SubscriptionSimInfoを使うのかすっきりするがマルチ対応がヒドいのでこれで我慢...
					if (multiSimMode == MultiSimMode.Allowed)
					{
						// With two slots and only one active, the loop yields a one-element array;
						// with none active it yields an empty array, not null.
						var count = telephonyManager.PhoneCount;
						var subscriptionManager = (SubscriptionManager)Platform.AppContext.GetSystemService(Context.TelephonySubscriptionService);
						for (int i = 0; i < count; ++i)
						{
							// Each slot is read through a manager bound to its own subscription; empty slots are skipped.
							var sub = subscriptionManager?.GetActiveSubscriptionInfoForSimSlotIndex(i);
							if (sub == null)
								continue;

							var info = ConvertToSimInfo(telephonyManager.CreateForSubscriptionId(sub.SubscriptionId));
							list.Add(info);
						}
					}
					else
					{
						var info = ConvertToSimInfo(telephonyManager);
						list.Add(info);
					}

					return list.ToArray();
				}
			}
			catch (Java.Lang.SecurityException ex)
			{
			}
			catch (Exception ex)
			{
			}
			return null;
		}

		/// <summary>
		/// No try block here, so a permission or service exception reaches the caller; a null or
		/// empty subscription list gives an empty array.
		/// </summary>
		internal static SubscriptionSimInfo[] PlatformGetSubscritionSimInfos()
		{
			//note: requires READ_PHONE_NUMBERS or READ_PHONE_STATE
			var subscriptionManager = (SubscriptionManager)Platform.AppContext.GetSystemService(Context.TelephonySubscriptionService);
			var infos = subscriptionManager.ActiveSubscriptionInfoList;

			List<SubscriptionSimInfo> list = new List<SubscriptionSimInfo>();
			if (infos != null && infos.Count > 0)
			{

				foreach (var info in infos)
				{
					var ssi = new SubscriptionSimInfo()
					{
						SlotIndex = info.SimSlotIndex,
						Iccid = info.IccId,
						Country = info.CountryIso,
						OperatorName = info.DisplayName,
						PhoneNumber = info.Number,
					};

					list.Add(ssi);
				}
			}

			return list.ToArray();
		}

		/// <summary>
		/// Returns the NetworkType name, such as Lte, or null when the manager is missing or a call
		/// throws.
		/// </summary>
		internal static string PlatformGetNetworkType()
		{
			try
			{
				var telephonyManager = (TelephonyManager)Platform.AppContext.GetSystemService(Context.TelephonyService);
				if (telephonyManager != null)
				{
					var type = GetNetworkType(telephonyManager);
					return type.ToString();
				}
			}
			catch (Java.Lang.SecurityException ex)
			{
			}
			catch (Exception ex)
			{
			}
			return null;
		}

		/// <summary>
		/// Holds _cellInfosLock for the whole lookup and blocks on the cell-info request, so on
		/// Android 10 and later a call can wait about 3.2 seconds. The first registered cell
		/// fitting the current type wins: CDMA needs Cdma, WCDMA needs Hsdpa, LTE needs Lte, and
		/// GSM is taken for any type; null when nothing fits or a call fails.
		/// </summary>
		internal static NetworkEvent.NetworkSignalStrength PlatformGetSignalStrength()
		{
			lock (_cellInfosLock)
			{
				try
				{
					var telephonyManager = (TelephonyManager)Platform.AppContext.GetSystemService(Context.TelephonyService);
					if (telephonyManager != null)
					{
						var type = GetNetworkType(telephonyManager);

						var cellInfos = GetCellInfoUpdateAsync(telephonyManager).Result;
						if (cellInfos != null)
						{
							foreach (var cellInfo in cellInfos)
							{
								// Unregistered cells are skipped; with type Lte, a registered
								// WCDMA cell is passed over and a later registered LTE cell is
								// returned.
								if (cellInfo.IsRegistered)
								{
									if (cellInfo is CellInfoCdma && type == NetworkType.Cdma)
									{
										var info = (CellInfoCdma)cellInfo;
										return new NetworkEvent.NetworkSignalStrength()
										{
											Level = info.CellSignalStrength.Level,
											Dbm = info.CellSignalStrength.Dbm
										};
									}
									else if (cellInfo is CellInfoWcdma && type == NetworkType.Hsdpa)
									{
										var info = (CellInfoWcdma)cellInfo;
										return new NetworkEvent.NetworkSignalStrength()
										{
											Level = info.CellSignalStrength.Level,
											Dbm = info.CellSignalStrength.Dbm
										};
									}
									else if (cellInfo is CellInfoLte && type == NetworkType.Lte)
									{
										var info = (CellInfoLte)cellInfo;
										return new NetworkEvent.NetworkSignalStrength()
										{
											Level = info.CellSignalStrength.Level,
											Dbm = info.CellSignalStrength.Dbm
										};
									}
									else if (cellInfo is CellInfoGsm)
									{
										var info = (CellInfoGsm)cellInfo;
										return new NetworkEvent.NetworkSignalStrength()
										{
											Level = info.CellSignalStrength.Level,
											Dbm = info.CellSignalStrength.Dbm
										};
									}
								}
							}
						}
					}

				}
				catch (Java.Lang.SecurityException ex)
				{
				}
				catch (Exception ex)
				{
				}
			}

			return null;
		}

		/// <summary>
		/// Reads SIM serial, country ISO and operator name from whichever manager it gets, the
		/// default one or one bound to a subscription.
		/// </summary>
		static SimInfo ConvertToSimInfo(TelephonyManager telManager)
		{
			var info = new SimInfo()
			{
				Iccid = telManager.SimSerialNumber,
				Country = telManager.SimCountryIso,
				OperatorName = telManager.SimOperatorName,
			};
			return info;
		}

		class MyCellInfoCallback : TelephonyManager.CellInfoCallback
		{
			/// <summary>
			/// Runs on a background executor and publishes the result through the shared static field.
			/// </summary>
			public override void OnCellInfo(IList<CellInfo> cellInfo)
			{
				// Setting this ends the polling loop in GetCellInfoUpdateAsync at its next 100 ms
				// check.
				_cellInfos = cellInfo;
			}
		}

		/// <summary>
		/// Passes the task's aggregate exception on to the crash log.
		/// </summary>
		static void TaskSchedulerOnUnobservedTaskException(
			object sender,
			UnobservedTaskExceptionEventArgs unobservedTaskExceptionEventArgs)
		{
			LogUnhandledException(unobservedTaskExceptionEventArgs.Exception);
		}

		static void CurrentDomainOnUnhandledException(
			object sender,
			UnhandledExceptionEventArgs unhandledExceptionEventArgs)
		{
			// ExceptionObject need not be an Exception; anything else becomes null here.
			LogUnhandledException(unhandledExceptionEventArgs.ExceptionObject as Exception);
		}

		/// <summary>
		/// Swallows any failure while logging, so the exception handlers that call it never throw
		/// from here.
		/// </summary>
		internal static void LogUnhandledException(Exception exception)
		{
			try
			{
				LogCrashApp(exception);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Below Android 11 (API level R) it reads NetworkType, from R on DataNetworkType; any
		/// exception yields NetworkType.Unknown.
		/// </summary>
		private static NetworkType GetNetworkType(TelephonyManager telManager)
		{
			try
			{
				if (Build.VERSION.SdkInt < BuildVersionCodes.R)
				{
					return telManager.NetworkType;
				}
				else
				{
					return telManager.DataNetworkType;
				}
			}
			catch (Java.Lang.SecurityException ex)
			{
			}
			catch (Exception ex)
			{
			}

			return NetworkType.Unknown;
		}

		/// <summary>
		/// Below Android 10 (API level Q) returns AllCellInfo directly; from Q on it asks for a
		/// fresh update delivered to MyCellInfoCallback and polls for it every 100 ms.
		/// </summary>
		private static async Task<IList<CellInfo>> GetCellInfoUpdateAsync(TelephonyManager telManager)
		{
			if (Build.VERSION.SdkInt < BuildVersionCodes.Q)
			{
				return telManager.AllCellInfo;
			}
			else
			{
				try
				{
					// Cleared first, so an earlier result is not taken as the answer to this
					// request.
					_cellInfos = null;

					telManager.RequestCellInfoUpdate(AsyncTask.ThreadPoolExecutor, new MyCellInfoCallback());

					await Task.Run(async () =>
					{
						int count = 0;
						while (true)
						{
							try
							{
								await Task.Delay(TimeSpan.FromMilliseconds(100));
								if (_cellInfos != null)
									break;
								// count++ compares before incrementing, so the loop gives up on
								// its 32nd pass, about 3.2 seconds after the request.
								if (count++ > 30)
									break;
							}
							catch
							{
								break;
							}
						}
					}).ConfigureAwait(false);
				}
				catch (Java.Lang.SecurityException ex)
				{
				}
				catch (Exception ex)
				{
				}

				// Null when the callback has not answered in time or the request threw.
				return _cellInfos;
			}
		}
	}
}
