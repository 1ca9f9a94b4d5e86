/*
 * Keeps the app's local settings as static properties over a key-value preference store, with a
 * secure store used only for the account refresh token. Most properties follow one pattern: a
 * private key constant, a default returned when the key is absent, and a getter and setter that
 * pass straight through to Preferences. Enum-typed settings are stored as ints and cast back on
 * read. Object and list settings are stored as JSON via Newtonsoft and cached in static fields,
 * and every setter clears its cache so the next read deserializes again. ClearAll wipes the store
 * and those caches together, keeping only ServerBaseUri.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.Maui.Controls;

using static Plugin.MLoca.MLocaApiClient;
using Plugin.MLoca.Models;

using Plugin.Galrinor;
using Plugin.Galrinor.Models;
using static Plugin.Galrinor.Models.Launcher;
using Plugin.Galrinor.Net;
using Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages;
using Galrinor.Shared.Devices;
using Galrinor.Shared.MultiProfileSim;

using Preferences = Plugin.XamarinUtil.Preferences;
using SecureStorage = Plugin.XamarinUtil.SecureStorage;

namespace Galrinor.Shared.Data.Local
{
    /// <summary>
    /// Stateless apart from the JSON caches, so any caller may read or write any setting at any
    /// time; each read goes back to the preference store unless the property keeps a cache field.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Each key string is the persisted identity of its setting. Renaming a constant is
        /// harmless, but changing the string it holds leaves the value stored under the old string
        /// unread, and readers get the default instead.
        /// </summary>
        private const string CustomerCdKey = "customercd_key";
        private static readonly string CustomerCdDefault = string.Empty;

        private const string UserAgentCdKey = "useragentcd_key";
        /// <summary>
        /// Read through a ushort cast in UserAgentCd, so the default 0 comes back as user agent
        /// code 0 when nothing was stored.
        /// </summary>
        private static readonly int UserAgentCdDefault = 0;

        private const string UserAgentTypeKey = "useragenttype_key";
        private static readonly int UserAgentTypeDefault = 0;

        private const string SessionServerAddressKey = "sessionserveraddress_key";
        private static readonly string SessionServerAddressDefault = string.Empty;

        private const string SessionServerPortKey = "sessionserverport_key";
        private static readonly int SessionServerPortDefault = 0;

        /// <summary>
        /// Returned by SessionServerKeepaliveInterval until a value is written; this class sets no
        /// unit and does no range check.
        /// </summary>
        private const string SessionServerKeepaliveIntervalKey = "SessionServerKeepaliveInterval_key";
        private static readonly int SessionServerKeepaliveIntervalDefault = 10;

        private const string MainGroupCdKey = "maingroupcd_key";
        private static readonly int MainGroupCdDefault = 0;

        private const string PTTDeviceNameKey = "PTTDeviceName_key";
        private static readonly string PTTDeviceNameDefault = string.Empty;

        /// <summary>
        /// SpeakerphoneOn reads true on a fresh install, before anything is written.
        /// </summary>
        private const string SpeakerphoneOnKey = "SpeakerphoneOn_key";
        private static readonly bool SpeakerphoneOnDefault = true;

        private const string SpeakerVolumeKey = "SpeakerVolume_key";
        /// <summary>
        /// All three volume settings (speaker, speakerphone, headset) start at 8 and are stored
        /// without clamping, so any int written comes back unchanged.
        /// </summary>
        private static readonly int SpeakerVolumeDefault = 8;

        private const string SpeakerPhoneVolumeKey = "SpeakerPhoneVolume_key";
        private static readonly int SpeakerPhoneVolumeDefault = 8;

        private const string HeadsetVolumeKey = "HeadsetVolume_key";
        private static readonly int HeadsetVolumeDefault = 8;

        /// <summary>
        /// No default constant: the ServerInfo getter builds a fallback from SessionServer when
        /// this key is absent or empty.
        /// </summary>
        private const string ServerInfoKey = "ServerInfo_key";

        /// <summary>
        /// DeviceId reads null, not an empty string, until it is set.
        /// </summary>
        private const string DeviceIdKey = "DeviceId_key";

        /// <summary>
        /// This key names the refresh token in secure storage and also in plain Preferences, which
        /// GetSecureStorageAsync reads when secure storage has nothing.
        /// </summary>
        private const string McAccountRefreshTokenKey = "mcaccount_refresh_token_key";
        private static readonly string McAccountRefreshTokenDefault = null;

        private const string ChatUserIdKey = "ChatUserId_key";

        /// <summary>
        /// MlocaMobileIdKey and the later MLocaMobileIdKey hold strings that differ only in letter
        /// case; the MlocaMobileId property and the MLocaMobile property read and write through
        /// them separately, so a value written through one is not seen through the other.
        /// </summary>
        private const string MlocaMobileIdKey = "MlocaMobileId_key";
        private const string MlocaLicensedKey = "MlocaLicensed_key";

        /// <summary>
        /// The stored key string is the one that counts; make it match the constant name and values
        /// already stored become unreachable.
        /// </summary>
        private const string GgwTerminalIdKey = "GgwTerminalIdId_key";
        private const string UsageRegionKey = "UsageRegion_key";
        /// <summary>
        /// Evaluated on every UsageRegion read, because it is an argument to Preferences.Get, but
        /// it only decides the result while UsageRegionKey is absent. Once a region is stored, the
        /// time zone no longer matters.
        /// </summary>
        private static int UsageRegionsDefault
        {
            get
            {
                // BaseUtcOffset is the zone's standard offset and ignores daylight saving. A zone
                // at +09:00 gets UsageRegions.Default; one at +08:00 or +10:00 gets Overseas. A
                // zone at +09:00 during daylight time still compares as +09:00.
                if (TimeZoneInfo.Local.BaseUtcOffset != new TimeSpan(9, 0, 0))
                {
                    return (int) UsageRegions.Overseas;
                }
                return (int) UsageRegions.Default;
            }
        }


        private const string AdminSettingsKey = "AdminSettings_key";

        private const string OnpremiseGalrinorApiUriKey = "OnpremiseGalrinorApiUri_Key";

        private const string IsDeveloperModeKey = "IsDeveloperMode_Key";

        private const string PttTypeKey = "PttType_key";
        /// <summary>
        /// Default PTT type, used only when PttTypeKey is absent and the device allows PTT settings
        /// (see PttType). The choice depends on the device kind first and then on the time zone.
        /// </summary>
        private static int PttTypeDefault
        {
            get
            {
                // Resolved through the MAUI DependencyService each time the default is computed,
                // so a platform implementation of IDeviceInfo must already be registered before
                // any PttType read.
                var deviceInfo = DependencyService.Get<IDeviceInfo>();
                if (!deviceInfo.IsHandy)
                {
                    // Devices whose IsHandy is false get BluetoothNormal whatever their time zone.
                    return (int)PttHeadsetUtility.PttTypes.BluetoothNormal;
                }

                // Same standard-offset test as UsageRegionsDefault: a device where IsHandy is true
                // and the base offset is not nine hours gets HeadsetImon; one at +09:00 gets
                // Headset.
                if (TimeZoneInfo.Local.BaseUtcOffset != new TimeSpan(9, 0, 0))
                {
                    return (int)PttHeadsetUtility.PttTypes.HeadsetImon;
                }
                return (int)PttHeadsetUtility.PttTypes.Headset;
            }
        }

        private const string BluetoothSppConfigsKey = "BluetoothSppConfigs_key";

        private const string CustomGroupNosKey = "CustomGroupNos_key";

        private const string CustomGalrinorNosKey = "CustomGalrinorNos_key";

        private const string CustomMLocaUsersKey = "CustomMLocaUsers_Key";

        /// <summary>
        /// The three MLoca GPS settings read int.MinValue until written, a value no real span, time
        /// or distance would take, so callers can tell "never set" from zero.
        /// </summary>
        private const string MlocaGpsSpanKey = "MlocaGpsSpan_key";
        private static readonly int MlocaGpsSpanDefault = int.MinValue;

        private const string MlocaGpsMinTimeKey = "MlocaGpsMinTime_key";
        private static readonly int MlocaGpsMinTimeDefault = int.MinValue;

        private const string MlocaGpsMinDistanceKey = "MlocaGpsMinDistance_key";
        /// <summary>
        /// NO_GAIN_VALUE is 0 and differs from the int.MinValue defaults below, so an adjustment
        /// that is switched off (0) can be told apart from a gain that was never stored
        /// (int.MinValue).
        /// </summary>
        private static readonly int MlocaGpsMinDistanceDefault = int.MinValue;

        /// <summary>
        /// The gain (in mB) that leaves the level unchanged: set when a volume adjustment is off.
        /// </summary>
        public const int NO_GAIN_VALUE = 0;

        /// <summary>
        /// Every gain, delay, noise-suppression and audio-source setting from here down defaults to
        /// int.MinValue. A getter hands that value back untouched, so any caller doing arithmetic
        /// on it must test for the sentinel first or the sum will wrap.
        /// </summary>
        private const string PlayGainmbKey = "PlayGainmb_key";
        private static readonly int PlayGainmbDefault = int.MinValue;

        private const string PlayEarphoneGainmbKey = "PlayEarphoneGainmb_key";
        private static readonly int PlayEarphoneGainmbDefault = int.MinValue;

        private const string RecordGainmbKey = "RecordGainmb_key";
        private static readonly int RecordGainmbDefault = int.MinValue;

        private const string HeadsetPluggedInRecordGainmbKey = "HeadsetPluggedInRecordGainmb_key";
        private static readonly int HeadsetPluggedInRecordGainmbDefault = int.MinValue;

        private const string RecordGainmbForIPKey = "RecordGainmbForIP_key";
        private static readonly int RecordGainmbForIPDefault = int.MinValue;

        private const string HeadsetPluggedInRecordGainmbForIPKey =
            "HeadsetPluggedInRecordGainmbForIP_key";
        private static readonly int HeadsetPluggedInRecordGainmbForIPDefault = int.MinValue;

        private const string RecordEarphoneGainmbKey = "RecordEarphoneGainmb_key";
        private static readonly int RecordEarphoneGainmbDefault = int.MinValue;

        private const string RecordStartDelayKey = "RecordStartDelay_key";
        private static readonly int RecordStartDelayDefault = int.MinValue;

        private const string SoundGainmbKey = "SoundGainmb_key";
        private static readonly int SoundGainmbDefault = int.MinValue;

        private const string SoundSpeakerGainmbKey = "SoundSpeakerGainmb_key";
        private static readonly int SoundSpeakerGainmbDefault = int.MinValue;

        private const string NoiseSupressionKey = "NoiseSupression_Key";
        private static readonly int NoiseSupressionDefault = int.MinValue;

        /// <summary>
        /// AudioSourceForIP is a raw int; this class attaches no enum to it and only stores what it
        /// is given.
        /// </summary>
        private const string AudioSourceForIPKey = "AudioSourceForIP_Key";
        private static readonly int AudioSourceForIPDefault = int.MinValue;

        private const string IsTermsAgreedKey = "IsTermsAgreed_key";

        private const string AlwaysBuiltinSpeakerKey = "AlwaysBuiltinSpeaker_key";
        private static readonly bool AlwaysBuiltinSpeakerDefault = false;

        private const string AlwaysBuiltinMicKey = "AlwaysBuiltinMic_key";
        private static readonly bool AlwaysBuiltinMicDefault = false;

        private const string BuiltinAudioModeEnabledKey = "BuiltinAudioModeEnabled_key";
        private static readonly bool BuiltinAudioModeEnabledDefault = false;

        /// <summary>
        /// ExclusiveMode defaults to true, but IsExclusiveMode also needs DeviceOwner, which
        /// defaults to false, so a fresh install reports non-exclusive on every platform.
        /// </summary>
        private const string ExclusiveModeKey = "exclusivemode_key";
        private static readonly bool ExclusiveModeDefault = true;

        private const string GoogleAppEnabledKey = "googleAppEnabled_key";
        private static readonly bool GoogleAppEnabledDefault = false;

        private const string DeviceOwnerKey = "deviceowner_key";
        private static readonly bool DeviceOwnerDefault = false;

        private const string DeviceManageModeKey = "DeviceManageMode_key";
        /// <summary>
        /// DeviceManageMode starts true; nothing in this class combines it with the other mode
        /// flags.
        /// </summary>
        private static readonly bool DeviceManageModeDefault = true;

        /// <summary>
        /// GetCallSetting casts this int to CallSettingMode, so a fresh install yields the enum
        /// member whose value is 1.
        /// </summary>
        private const string EndCallModeKey = "endcallmode_key";
        private static readonly int EndCallModeDefault = 1;

        private const string EndCallFixedTypeKey = "endcallfixedtype_key";
        /// <summary>
        /// Cast to CallFixedSettingType in GetCallSetting; the default 0 is that enum's zero
        /// member.
        /// </summary>
        private static readonly int EndCallFixedTypeDefault = 0;

        private const string EndCallFixedNumKey = "endcallfixednum_key";
        /// <summary>
        /// Stored as a string, not an int, and defaults to the text "0"; GetCallSetting passes it
        /// through unparsed as CallFixedNum.
        /// </summary>
        private static readonly string EndCallFixedNumDefault = "0";

        private const string ReturnOnTimeKey = "returnontime_key";
        private static readonly bool ReturnOnTimeDefault = true;

        /// <summary>
        /// The three contact-list view modes are plain ints with defaults 2 (group), 1 (personal)
        /// and 1 (MLoca user); no enum is applied here.
        /// </summary>
        private const string ContactListGroupViewModeKey = "contactlistgroupviewmode_key";
        private static readonly int ContactListGroupViewModeDefault = 2;

        private const string ContactListPersonalViewModeKey =
            "contactlistpersonalviewmode_key";
        private static readonly int ContactListPersonalViewModeDefault = 1;

        private const string ContactListMLocaUserViewModeKey =
            "contactlistmlocauserviewmode_key";
        private static readonly int ContactListMLocaUserViewModeDefault = 1;

        private const string KittingFmtVersionKey = "kittingfmtversion_key";
        /// <summary>
        /// Reads 1 before any kitting data has been stored, and is written back as a plain int.
        /// </summary>
        private static readonly int KittingFmtVersionDefault = 1;

        private const string UaTypeKey = "uatype_key";
        private static readonly int UaTypeDefault = 0;

        private const string NearTrialEndNotifyLastDateKey = "neartrialendnotifylastdate_key";
        private static readonly string NearTrialEndNotifyLastDateDefault = string.Empty;

        private const string AutoUpdateEnableKey = "autoUpdateEnable_key";
        private static readonly bool AutoUpdateEnableDefault = true;

        private const string AutoAppUpdateKey = "autoAppUpdate_key";
        private static readonly int AutoAppUpdateDefault = 0;

        private const string SystemUpdateEnableKey = "systemUpdateEnable_key";
        /// <summary>
        /// Named like a flag but stored as an int with default 0, unlike AutoUpdateEnable, which is
        /// a bool.
        /// </summary>
        private static readonly int SystemUpdateEnableDefault = 0;

        private const string AutoRebootHourKey = "autoRebootHour_key";
        private static readonly int AutoRebootHourDefault = 0;

        private const string AutoRebootDayOfWeekKey = "autoRebootDayOfWeek_key";
        private static readonly int AutoRebootDayOfWeekDefault = 0;

        private const string AutoRebootTimeKey = "autoRebootTimeKey_key";
        /// <summary>
        /// DateTime.MinValue stands for "no reboot time stored"; AutoRebootTime hands it back as
        /// is, unlike MultiProfileSimLastSwitchTime, which turns the same sentinel into null.
        /// </summary>
        private static readonly DateTime AutoRebootTimeDefault = DateTime.MinValue;

        private const string NotBringToFrontAppAtIncomingKey = "notBringToFrontAppAtIncoming_key";
        private static readonly bool NotBringToFrontAppAtIncomingDefault = false;

        private const string NotScreenOnAtIncomingKey = "notScreenOnAtIncoming_key";
        private static readonly bool NotScreenOnAtIncomingDefault = false;

        /// <summary>
        /// The constant name and its key string are spelled differently; the string is what sits in
        /// the store, so leave it as written.
        /// </summary>
        private const string NotificationMissedCallVivlationEnableKey =
            "notificationMissedCallVivrationEnable_key";
        private static readonly bool NotificationMissedCallVivlationEnableDefault = false;

        private const string NotificationMissedCallSoundEnableKey =
            "notificationMissedCallSoundEnable_key";
        private static readonly bool NotificationMissedCallSoundEnableDefault = false;

        private const string NotificationMissedCallLengthKey =
            "notificationMissedCallLength_key";
        /// <summary>
        /// Defaults to 1; no unit or range is enforced here.
        /// </summary>
        private static readonly int NotificationMissedCallLengthDefault = 1;

        private const string NotificationMissedCallBackEnableKey =
            "notificationMissedCallBackEnable_key";
        private static readonly bool NotificationMissedCallBackEnableDefault = false;

        private const string MonitoringModeKey = "monitoringMode_key";
        private static readonly int MonitoringModeDefault = 0;

        private const string MonitoringSecKey = "monitoringSec_key";
        /// <summary>
        /// MonitoringSec defaults to 60 and is paired with MonitoringMode, default 0; each is
        /// stored independently.
        /// </summary>
        private static readonly int MonitoringSecDefault = 60;

        private const string UseEqualizerKey = "UseEqualizer_Key";
        private static readonly bool UseEqualizerDefault = true;

        private const string UsePlayVolumeAdjustKey = "UsePlayVolumeAdjust_Key";
        private static readonly bool UsePlayVolumeAdjustDefault = true;

        private const string UseRecordVolumeAdjustKey = "UseRecordVolumeAdjust_Key";
        private static readonly bool UseRecordVolumeAdjustDefault = true;

        private const string BreakinOnKey = "BreakinOn_key";
        private static readonly bool BreakinOnDefault = false;

        /// <summary>
        /// True only on Android when both the ExclusiveMode and DeviceOwner preferences are true.
        /// Example: Android with the defaults (true, false) gives false; after DeviceOwner is set
        /// true it gives true; on iOS it gives false whatever is stored.
        /// </summary>
        public static bool IsExclusiveMode()
        {
            // Tested before either preference is read, so on other platforms neither key is
            // touched.
            if (Device.RuntimePlatform != Device.Android)
            {
                return false;
            }
            return ExclusiveMode && DeviceOwner;
        }

        private const string UiVersionKey = "UiVersion_key";
        private static readonly string UiVersionDefault = string.Empty;

        public static string UiVersion
        {
            get { return "2"; }
            set { Preferences.Set(UiVersionKey, value); }
        }

        private const string UpdateCancelTimeKey = "UpdateCancelTime_key";
        private static readonly DateTime UpdateCancelTimeDefault = DateTime.MinValue;

        private const string UseContactListKey = "UseContactList_Key";
        private static readonly bool UseContactListDefault = false;

        private const string IncommingVibrationEnableKey = "IncommingVibrationEnable_key";
        private static readonly bool IncommingVibrationEnableDefault = true;

        private const string CallingVibrationEnableKey = "CallingVibrationEnableKey_key";
        private static readonly bool CallingVibrationEnableDefault = false;

        /// <summary>
        /// Builds a fresh CallSetting from four separate preference reads on every call, so later
        /// edits to the end-call settings are not seen by objects already returned.
        /// </summary>
        public static ICallSetting GetCallSetting()
        {
            // The int settings are cast straight to the enums without a range check. On a fresh
            // install this gives mode 1, fixed type 0, number "0" and main group 0.
            return new CallSetting
            {
                CallFixedNum = EndCallFixedNum,
                CallFixedType = (CallFixedSettingType)EndCallFixedType,
                CallMode = (CallSettingMode)EndCallMode,
                MainGroupCd = MainGroupCd,
            };
        }

        /// <summary>
        /// Reads DateTime.MinValue until set, and the setter stores whatever DateTime it is given.
        /// </summary>
        public static DateTime UpdateCancelTime
        {
            get { return Preferences.Get(UpdateCancelTimeKey, UpdateCancelTimeDefault); }

            set { Preferences.Set(UpdateCancelTimeKey, value); }
        }

        private const string PttDelaymsecKey = "PttDelaymsec_key";
        private static readonly int PttDelaymsecDefault = 0;

        private const string PttUpDelaymsecKey = "PttUpDelaymsec_key";
        private static readonly int PttUpDelaymsecDefault = 0;

        private const string EmergencyIconEnableKey = "EmergencyIconEnable_key";
        private static readonly bool EmergencyIconEnableDefault = true;

        private const string EmergencySoundEnableKey = "EmergencySoundEnable_key";
        private static readonly bool EmergencySoundEnableDefault = true;

        private const string EmergencyRingingTimerKey = "EmergencyRingingTimer_key";
        private static readonly int EmergencyRingingTimerDefault = 5;

        private const string EmergencyMLocaLinkEnableKey = "EmergencyMLocaLinkEnable_key";
        private static readonly bool EmergencyMLocaLinkEnableDefault = true;

        private const string EmergencyMessageEnableKey = "EmergencyMessageEnable_key";
        private static readonly bool EmergencyMessageEnableDefault = false;

        private const string EmergencyMessageModeKey = "EmergencyMessageModeKey_key";
        private static readonly int EmergencyMessageModeDefault = 0;

        private const string EmergencySendGroupsKey = "EmergencySendGroups_key";

        private const string EmergencySendGalrinorNosKey = "EmergencySendGalrinorNos_key";

        public static string CustomerCd
        {
            get { return Preferences.Get(CustomerCdKey, CustomerCdDefault); }

            set { Preferences.Set(CustomerCdKey, value); }
        }

        /// <summary>
        /// Stored as an int because the preference store is given ints; the setter widens the
        /// ushort and the getter narrows it back. A value written here therefore round-trips
        /// exactly (65535 stays 65535).
        /// </summary>
        public static ushort UserAgentCd
        {
            get { return (ushort)Preferences.Get(UserAgentCdKey, UserAgentCdDefault); }

            set { Preferences.Set(UserAgentCdKey, (int)value); }
        }

        /// <summary>
        /// The enum is kept as its int value, so renumbering UATypes members would change what
        /// stored ints mean.
        /// </summary>
        public static UATypes UserAgentType
        {
            get { return (UATypes)Preferences.Get(UserAgentTypeKey, UserAgentTypeDefault); }

            set { Preferences.Set(UserAgentTypeKey, (int)value); }
        }

        // iOS の場合、
        // - キーチェーンアクセスは tint への証明書埋め込みが必要。
        // - 現状はプロビジョニングプロファイルに証明書による自動訂正のワイルドカードを設定している為、
        //   appex の場合は暗号化だけしかできない。
        // 暗号化のみであっても、少なくとも未来のより強固な保管方法に移行するだけの情報が残るという意味で有効と考える。
        public static string McAccountRefreshToken
        {
            // Blocks the calling thread until the async read finishes, and any exception
            // propagates unwrapped through GetResult.
            get { return GetSecureStorageAsync(McAccountRefreshTokenKey, McAccountRefreshTokenDefault).GetAwaiter().GetResult(); }
            set 
            {
                // The write runs on a thread-pool task and the caller waits on it, so the setter
                // returns only after secure storage has finished. A failure surfaces from Wait
                // wrapped in an AggregateException, unlike the getter.
                Task.Run(async () =>
                {
                    await SetSecureStorageAsync(McAccountRefreshTokenKey, value);
                }).Wait();
            }
        }

        /// <summary>
        /// Reads the key from secure storage and treats null or empty as "not there", then falls
        /// back to plain Preferences under the same key and finally to defaultValue. Example:
        /// secure storage empty and Preferences empty gives the null default.
        /// </summary>
        private static async Task<string> GetSecureStorageAsync(string key, string defaultValue)
        {
            // 申請中はContinueWithが動かない為、ConfigureAwait(false)で回避
            string refreshToken = await SecureStorage.GetAsync(key).ConfigureAwait(false);
            // An empty string from secure storage is handled the same as a missing entry, so an
            // empty token can never be returned from that store.
            if (!string.IsNullOrEmpty(refreshToken))
            {
                return refreshToken;
            }
            // SecureStorageが使えない機種への対応
            return Preferences.Get(key, defaultValue);
        }

        /// <summary>
        /// A null value deletes the secure entry, anything else overwrites it. Neither branch
        /// touches the Preferences copy under the same key, which GetSecureStorageAsync still reads
        /// when secure storage has nothing.
        /// </summary>
        private static async Task SetSecureStorageAsync(string key, string val)
        {
            if (val == null)
            {
                // Remove is called without await and returns before the method finishes, so the
                // surrounding Task completes as soon as the removal call does.
                SecureStorage.Remove(key);
            }
            else
            {
                // 申請中はContinueWithが動かない為、ConfigureAwait(false)で回避
                await SecureStorage.SetAsync(key, val).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Also feeds GetCallSetting, so changing the main group changes the next CallSetting
        /// built.
        /// </summary>
        public static int MainGroupCd
        {
            get { return Preferences.Get(MainGroupCdKey, MainGroupCdDefault); }

            set { Preferences.Set(MainGroupCdKey, value); }
        }


        public static string PTTDeviceName
        {
            get { return Preferences.Get(PTTDeviceNameKey, PTTDeviceNameDefault); }

            set { Preferences.Set(PTTDeviceNameKey, value); }
        }


        /// <summary>
        /// Returns null unless an address has been stored; the port alone is never enough. The
        /// IPEndPoint used here takes the address as a string, so the stored text is passed through
        /// without parsing.
        /// </summary>
        public static IPEndPoint SessionServer
        {
            get
            {
                var address = Preferences.Get(SessionServerAddressKey, SessionServerAddressDefault);
                // Read before the address test and thrown away when there is no address; a stored
                // port with an empty address still gives null.
                var port = Preferences.Get(SessionServerPortKey, SessionServerPortDefault);

                if (string.IsNullOrEmpty(address))
                {
                    return null;
                }
                return new IPEndPoint(address, port);
            }
            // Writes address and port as two separate preferences, address first; the getter only
            // needs the address to be non-empty to build an endpoint.
            set
            {
                Preferences.Set(SessionServerAddressKey, value.Address.ToString());
                Preferences.Set(SessionServerPortKey, value.Port);
            }
        }

        private const string MGateServerAddressKey = "mgateserveraddress_key";
        private static readonly string MGateServerAddressDefault = string.Empty;

        private const string MGateServerPortKey = "mgateserverport_key";
        private static readonly int MGateServerPortDefault = 0;

        /// <summary>
        /// Same two-key layout as SessionServer but builds an IpEndpoint; null when the address is
        /// empty.
        /// </summary>
        public static IpEndpoint MGateServer
        {
            get
            {
                var address = Preferences.Get(MGateServerAddressKey,
                    MGateServerAddressDefault);
                var port = Preferences.Get(MGateServerPortKey,
                    MGateServerPortDefault);
                if (string.IsNullOrEmpty(address))
                {
                    return null;
                }

                // Address and Port are assigned right after construction, so the stored pair is
                // what the returned endpoint carries.
                IpEndpoint ipEndpoint = new IpEndpoint(1800);
                ipEndpoint.Address = address;
                ipEndpoint.Port = port;
                return ipEndpoint;
            }
            set
            {
                Preferences.Set(MGateServerAddressKey, value.Address.ToString());
                Preferences.Set(MGateServerPortKey, value.Port);
            }
        }

        private const string MLocaMobileIdKey = "MLocaMobileId_Key";
        private static readonly string MLocaMobileIdDefault = string.Empty;

        private const string MLocaMobileNoKey = "MLocaMobileNo_Key";
        private static readonly string MLocaMobileNoDefault = string.Empty;

        private const string MLocaMobileNameKey = "MLocaMobileName_Key";
        private static readonly string MLocaMobileNameDefault = string.Empty;

        private const string MLocaMobileCustomerCdKey = "MLocaMobileCustomerCd_Key";
        private static readonly string MLocaMobileCustomerCdDefault = string.Empty;

        /// <summary>
        /// Rebuilds the Mobile from four preferences on each read. It is null unless id, number and
        /// customer code are all non-empty; the name may be empty.
        /// </summary>
        public static Mobile MLocaMobile
        {
            get
            {
                var id = Preferences.Get(MLocaMobileIdKey, MLocaMobileIdDefault);
                var no = Preferences.Get(MLocaMobileNoKey, MLocaMobileNoDefault);
                var name = Preferences.Get(MLocaMobileNameKey, MLocaMobileNameDefault);
                var customerCd = Preferences.Get(MLocaMobileCustomerCdKey, MLocaMobileCustomerCdDefault);
                // Example: id "m1", number "100", empty name and customer "c9" give a Mobile with
                // an empty name, but an empty number gives null.
                if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(no) || string.IsNullOrEmpty(customerCd))
                {
                    return null;
                }
                return new Mobile(id, no, name, customerCd);
            }
            set
            {
                // All four fields are written one after another, so the next read reflects the new
                // object only after the last Set.
                Preferences.Set(MLocaMobileIdKey, value.Id);
                Preferences.Set(MLocaMobileNoKey, value.No);
                Preferences.Set(MLocaMobileNameKey, value.Name);
                Preferences.Set(MLocaMobileCustomerCdKey, value.CustomerCd);
            }
        }

        public static int SessionServerKeepaliveInterval
        {
            get { return Preferences.Get(SessionServerKeepaliveIntervalKey, SessionServerKeepaliveIntervalDefault); }
            set { Preferences.Set(SessionServerKeepaliveIntervalKey, value); }
        }

        /// <summary>
        /// Reads the stored JSON on every access, with no cache. When nothing is stored it builds a
        /// ServerInfo holding just the session server TCP endpoint, or returns null if no session
        /// server is stored either.
        /// </summary>
        public static ServerInfo ServerInfo
        {
            get
            {
                var jsonText = Preferences.Get(ServerInfoKey, null);
                if (string.IsNullOrEmpty(jsonText))
                {
                    // SessionServer is read again here and twice more below, and each read goes
                    // back to the preference store.
                    if (SessionServer == null)
                    {
                        return null;
                    }

                    // Example: with address A and port 7000 stored for the session server, the
                    // result has one TCP endpoint, address A and port 7000, and its other members
                    // left at their constructor values.
                    var serverInfo = new ServerInfo();
                    serverInfo.SessionServerTcpEndPoints = new ServerInfo.EndPoint[] {
                        new ServerInfo.EndPoint()
                        {
                            Address = SessionServer.Address,
                            Port = SessionServer.Port
                        }
                    };
                    return serverInfo;
                }
                else
                {
                    // Parses the whole stored JSON; members absent from the text keep their
                    // defaults, and malformed text throws from here.
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<ServerInfo>(jsonText);
                }
            }
            // Serializing null stores the text "null", which is non-empty; the getter then returns
            // null from deserialization instead of the SessionServer fallback.
            set
            {
                Preferences.Set(
                    ServerInfoKey,
                    Newtonsoft.Json.JsonConvert.SerializeObject(value)
                );
            }
        }

        public static bool SpeakerphoneOn
        {
            get { return Preferences.Get(SpeakerphoneOnKey, SpeakerphoneOnDefault); }

            set { Preferences.Set(SpeakerphoneOnKey, value); }
        }

        public static int SpeakerVolume
        {
            get { return Preferences.Get(SpeakerVolumeKey, SpeakerVolumeDefault); }
            set { Preferences.Set(SpeakerVolumeKey, value); }
        }

        public static int SpeakerPhoneVolume
        {
            get { return Preferences.Get(SpeakerPhoneVolumeKey, SpeakerPhoneVolumeDefault); }
            set { Preferences.Set(SpeakerPhoneVolumeKey, value); }
        }

        public static int HeadsetVolume
        {
            get { return Preferences.Get(HeadsetVolumeKey, HeadsetVolumeDefault); }
            set { Preferences.Set(HeadsetVolumeKey, value); }
        }

        public static string DeviceId
        {
            // Defaults to null rather than empty, so callers can test for null to see whether an
            // id was ever stored.
            get { return Preferences.Get(DeviceIdKey, null); }
            set { Preferences.Set(DeviceIdKey, value); }
        }

        public static string ChatUserId
        {
            get { return Preferences.Get(ChatUserIdKey, null); }
            set { Preferences.Set(ChatUserIdKey, value); }
        }

        public static string MlocaMobileId
        {
            get { return Preferences.Get(MlocaMobileIdKey, null); }
            set { Preferences.Set(MlocaMobileIdKey, value); }
        }

        public static bool MlocaLicensed
        {
            // Unlike most flags its default is written inline here: true until the key is written.
            get { return Preferences.Get(MlocaLicensedKey, true); }
            set { Preferences.Set(MlocaLicensedKey, value); }
        }

        public static string GgwTerminalId
        {
            get { return Preferences.Get(GgwTerminalIdKey, null); }
            set { Preferences.Set(GgwTerminalIdKey, value); }
        }

        public static UsageRegions UsageRegion
        {
            // The default comes from UsageRegionsDefault, which checks the time zone only while
            // the key is absent.
            get { return (UsageRegions) Preferences.Get(UsageRegionKey, UsageRegionsDefault); }
            set { Preferences.Set(UsageRegionKey, (int)value); }
        }

        /// <summary>
        /// Cache of the deserialized admin settings, shared by every reader. It is filled on the
        /// first read, cleared by SaveAdminSettings and ClearAll, and starts null.
        /// </summary>
        private static AdminSettings _adminSettings = null;
        /// <summary>
        /// Read-only: changes to the returned object stay only in memory until passed to
        /// SaveAdminSettings, and they are lost when the cache is cleared.
        /// </summary>
        public static AdminSettings AdminSettings
        {
            get
            {
                // The cache is filled once and then reused; a missing or empty entry yields a new
                // default AdminSettings.
                if (_adminSettings == null)
                {
                    var jsonText = Preferences.Get(AdminSettingsKey, null);
                    if (string.IsNullOrEmpty(jsonText))
                    {
                        _adminSettings = new AdminSettings();
                    }
                    else
                    {
                        _adminSettings = Newtonsoft.Json.JsonConvert.DeserializeObject<AdminSettings>(jsonText);
                    }
                }
                return _adminSettings;
            }
        }

        /// <summary>
        /// Serializes the given object under AdminSettingsKey and drops the cache, so the next
        /// AdminSettings read builds a new instance from the stored JSON.
        /// </summary>
        public static void SaveAdminSettings( AdminSettings value )
        {
            Preferences.Set(
                AdminSettingsKey,
                Newtonsoft.Json.JsonConvert.SerializeObject(value)
            );
            // Clearing the cache means objects handed out earlier are no longer the instance
            // AdminSettings returns; callers holding them see none of the later reads.
            _adminSettings = null;
        }

        public static string OnpremiseGalrinorApiUri
        {
            // The default URI is a literal in the getter, so it comes back until a value is
            // stored.
            get { return Preferences.Get(OnpremiseGalrinorApiUriKey, "http://galrinor.onpremise.example/api"); }
            set { Preferences.Set(OnpremiseGalrinorApiUriKey, value); }
        }

        /// <summary>
        /// One server for every web API (e.g. "http://127.0.0.1:5080/", the stub server): when set,
        /// AppConfiguration answers {it}galrinor/api, {it}account/api, {it}chat/api and
        /// {it}mloca/api instead of the region's servers. Null (the default) keeps the regions'.
        /// </summary>
        public static string ServerBaseUri
        {
            // The key string is inline and has no constant; ClearAll reads it before clearing the
            // store and writes it back afterwards.
            get { return Preferences.Get("ServerBaseUri_Key", null); }
            set { Preferences.Set("ServerBaseUri_Key", value); }
        }

        public static bool IsDeveloperMode
        {
            get { return Preferences.Get(IsDeveloperModeKey, false); }
            set { Preferences.Set(IsDeveloperModeKey, value); }
        }

        /// <summary>
        /// A stored PTT type counts only while the device's EnablePttSetting is true; otherwise the
        /// getter returns Headset whatever is stored.
        /// </summary>
        public static PttHeadsetUtility.PttTypes PttType
        {
            get
            {
                var deviceInfo = DependencyService.Get<IDeviceInfo>();
                if (deviceInfo.EnablePttSetting)
                {
                    // PttTypeDefault is an argument here, so its DependencyService lookup and
                    // time-zone check run on every read, even when a value is stored.
                    return (PttHeadsetUtility.PttTypes)Preferences.Get(PttTypeKey, PttTypeDefault);
                }
                else
                {
                    return PttHeadsetUtility.PttTypes.Headset;
                }
            }
            // The setter writes even when EnablePttSetting is false; the value is kept and takes
            // effect once the device reports PTT settings enabled.
            set { Preferences.Set(PttTypeKey, (int)value); }
        }

        /// <summary>
        /// Cache of the deserialized list, cleared by the setter and ClearAll. Callers get the
        /// cached list itself, so editing it in place changes what later reads return without
        /// storing anything.
        /// </summary>
        private static List<BluetoothSppConfig> _bluetoothSppConfigs = null;
        public static List<BluetoothSppConfig> BluetoothSppConfigs
        {
            get
            {
                if (_bluetoothSppConfigs == null)
                {
                    var jsonText = Preferences.Get(BluetoothSppConfigsKey, null);
                    if (string.IsNullOrEmpty(jsonText))
                    {
                        // An absent or empty entry yields an empty list, which is cached like a
                        // loaded one.
                        _bluetoothSppConfigs = new List<BluetoothSppConfig>();
                    }
                    else
                    {
                        _bluetoothSppConfigs = Newtonsoft.Json.JsonConvert.DeserializeObject<List<BluetoothSppConfig>>(jsonText);
                    }
                }
                return _bluetoothSppConfigs;
            }
            set
            {
                Preferences.Set(
                    BluetoothSppConfigsKey,
                    Newtonsoft.Json.JsonConvert.SerializeObject(value)
                );
                // The list passed in is not cached; the next read deserializes a new list from the
                // JSON just written.
                _bluetoothSppConfigs = null;
            }
        }

        /// <summary>
        /// Same cache-then-store scheme as BluetoothSppConfigs, for a list of strings.
        /// </summary>
        private static List<string> _customGroupNos = null;
        public static List<string> CustomGroupNos
        {
            get
            {
                if (_customGroupNos == null)
                {
                    var jsonText = Preferences.Get(CustomGroupNosKey, null);
                    // Setting this property to null makes Newtonsoft write the text "null"; the
                    // string comparison turns that into an empty list. Without it the read would
                    // return and keep re-reading a null list.
                    if (string.IsNullOrEmpty(jsonText) || jsonText == "null") // iOS の null support に入っていた対応だが、理由が不明なので文字列での比較も一応残しておく
                    {
                        _customGroupNos = new List<string>();
                    }
                    else
                    {
                        _customGroupNos = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(jsonText);
                    }
                }
                return _customGroupNos;
            }
            set
            {
                Preferences.Set(
                    CustomGroupNosKey,
                    Newtonsoft.Json.JsonConvert.SerializeObject(value)
                );
                // Dropping the cache forces the next read to deserialize, so the getter never
                // returns the caller's own list object.
                _customGroupNos = null;
            }
        }

        private static List<string> _customGalrinorNos = null;
        /// <summary>
        /// Same scheme as CustomGroupNos, including the "null" text check.
        /// </summary>
        public static List<string> CustomGalrinorNos
        {
            get
            {
                if (_customGalrinorNos == null)
                {
                    var jsonText = Preferences.Get(CustomGalrinorNosKey, null);
                    if (string.IsNullOrEmpty(jsonText) || jsonText == "null") // iOS の null support に入っていた対応だが、理由が不明なので文字列での比較も一応残しておく
                    {
                        _customGalrinorNos = new List<string>();
                    }
                    else
                    {
                        _customGalrinorNos = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(jsonText);
                    }
                }
                return _customGalrinorNos;
            }
            set
            {
                Preferences.Set(
                    CustomGalrinorNosKey,
                    Newtonsoft.Json.JsonConvert.SerializeObject(value)
                );
                _customGalrinorNos = null;
            }
        }

        private static List<string> _customMLocaUsers = null;
        /// <summary>
        /// Same scheme as CustomGroupNos, under its own key and cache field.
        /// </summary>
        public static List<string> CustomMLocaUsers
        {
            get
            {
                if (_customMLocaUsers == null)
                {
                    var jsonText = Preferences.Get(CustomMLocaUsersKey, null);
                    if (string.IsNullOrEmpty(jsonText) || jsonText == "null") // iOS の null support に入っていた対応だが、理由が不明なので文字列での比較も一応残しておく
                    {
                        _customMLocaUsers = new List<string>();
                    }
                    else
                    {
                        _customMLocaUsers = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(jsonText);
                    }
                }
                return _customMLocaUsers;
            }
            set
            {
                Preferences.Set(
                    CustomMLocaUsersKey,
                    Newtonsoft.Json.JsonConvert.SerializeObject(value)
                );
                _customMLocaUsers = null;
            }
        }

        /// <summary>
        /// int.MinValue is returned until written (see the defaults above); values are stored
        /// without range checks.
        /// </summary>
        public static int MlocaGpsSpan
        {
            get { return Preferences.Get(MlocaGpsSpanKey, MlocaGpsSpanDefault); }
            set { Preferences.Set(MlocaGpsSpanKey, value); }
        }

        public static int MlocaGpsMinTime
        {
            get { return Preferences.Get(MlocaGpsMinTimeKey, MlocaGpsMinTimeDefault); }
            set { Preferences.Set(MlocaGpsMinTimeKey, value); }
        }

        public static int MlocaGpsMinDistance
        {
            get { return Preferences.Get(MlocaGpsMinDistanceKey, MlocaGpsMinDistanceDefault); }
            set { Preferences.Set(MlocaGpsMinDistanceKey, value); }
        }

        /// <summary>
        /// The three audio toggles (equalizer, playback and record volume adjustment) all default
        /// to true.
        /// </summary>
        public static bool UseEqualizer
        {
            get { return Preferences.Get(UseEqualizerKey, UseEqualizerDefault); }
            set { Preferences.Set(UseEqualizerKey, value); }
        }

        public static bool UsePlayVolumeAdjust
        {
            get { return Preferences.Get(UsePlayVolumeAdjustKey, UsePlayVolumeAdjustDefault); }
            set { Preferences.Set(UsePlayVolumeAdjustKey, value); }
        }

        public static bool UseRecordVolumeAdjust
        {
            get { return Preferences.Get(UseRecordVolumeAdjustKey, UseRecordVolumeAdjustDefault); }
            set { Preferences.Set(UseRecordVolumeAdjustKey, value); }
        }

        /// <summary>
        /// Gains are stored as raw ints; int.MinValue means never written, and NO_GAIN_VALUE (0) is
        /// the value that leaves the level unchanged.
        /// </summary>
        public static int PlayGainmb
        {
            get { return Preferences.Get(PlayGainmbKey, PlayGainmbDefault); }
            set { Preferences.Set(PlayGainmbKey, value); }
        }

        /// <summary>
        /// The built-in audio flags (mode, speaker, microphone) all default to false and are
        /// independent preferences.
        /// </summary>
        public static bool BuiltinAudioModeEnabled
        {
            get { return Preferences.Get(BuiltinAudioModeEnabledKey, BuiltinAudioModeEnabledDefault); }
            set { Preferences.Set(BuiltinAudioModeEnabledKey, value); }
        }

        public static bool AlwaysBuiltinSpeaker
        {
            get { return Preferences.Get(AlwaysBuiltinSpeakerKey, AlwaysBuiltinSpeakerDefault); }
            set { Preferences.Set(AlwaysBuiltinSpeakerKey, value); }
        }

        public static bool AlwaysBuiltinMic
        {
            get { return Preferences.Get(AlwaysBuiltinMicKey, AlwaysBuiltinMicDefault); }
            set { Preferences.Set(AlwaysBuiltinMicKey, value); }
        }

        public static int PlayEarphoneGainmb
        {
            get { return Preferences.Get(PlayEarphoneGainmbKey, PlayEarphoneGainmbDefault); }
            set { Preferences.Set(PlayEarphoneGainmbKey, value); }
        }

        public static int RecordGainmb
        {
            get { return Preferences.Get(RecordGainmbKey, RecordGainmbDefault); }
            set { Preferences.Set(RecordGainmbKey, value); }
        }

        /// <summary>
        /// The ForIP record gains have their own keys, separate from the plain record gain, so each
        /// can be set without affecting the other.
        /// </summary>
        public static int RecordGainmbForIP
        {
            get { return Preferences.Get(RecordGainmbForIPKey, RecordGainmbForIPDefault); }
            set { Preferences.Set(RecordGainmbForIPKey, value); }
        }

        /// <summary>
        /// Stored under the headset record-gain key even though the property name leaves out
        /// "Record"; search by key when tracing where it is written.
        /// </summary>
        public static int HeadsetPluggedInGainmB
        {
            get { return Preferences.Get(HeadsetPluggedInRecordGainmbKey, HeadsetPluggedInRecordGainmbDefault); }
            set { Preferences.Set(HeadsetPluggedInRecordGainmbKey, value); }
        }

        public static int HeadsetPluggedInGainmBForIP
        {
            get { return Preferences.Get(HeadsetPluggedInRecordGainmbForIPKey, HeadsetPluggedInRecordGainmbForIPDefault); }
            set { Preferences.Set(HeadsetPluggedInRecordGainmbForIPKey, value); }
        }

        public static int RecordEarphoneGainmb
        {
            get { return Preferences.Get(RecordEarphoneGainmbKey, RecordEarphoneGainmbDefault); }
            set { Preferences.Set(RecordEarphoneGainmbKey, value); }
        }

        /// <summary>
        /// Shares the int.MinValue "never written" default with the gains, even though it is a
        /// delay.
        /// </summary>
        public static int RecordStartDelay
        {
            get { return Preferences.Get(RecordStartDelayKey, RecordStartDelayDefault); }
            set { Preferences.Set(RecordStartDelayKey, value); }
        }

        public static int SoundGainmb
        {
            get { return Preferences.Get(SoundGainmbKey, SoundGainmbDefault); }
            set { Preferences.Set(SoundGainmbKey, value); }
        }

        public static int SoundSpeakerGainmb
        {
            get { return Preferences.Get(SoundSpeakerGainmbKey, SoundSpeakerGainmbDefault); }
            set { Preferences.Set(SoundSpeakerGainmbKey, value); }
        }

        public static int NoiseSupression
        {
            get { return Preferences.Get(NoiseSupressionKey, NoiseSupressionDefault); }
            set { Preferences.Set(NoiseSupressionKey, value); }
        }

        /// <summary>
        /// Also int.MinValue until written; the int is stored and returned untouched.
        /// </summary>
        public static int AudioSourceForIP
        {
            get { return Preferences.Get(AudioSourceForIPKey, AudioSourceForIPDefault); }
            set { Preferences.Set(AudioSourceForIPKey, value); }
        }

        public static bool IsTermsAgreed
        {
            // Defaults to false inline, so terms count as not agreed until this is written.
            get { return Preferences.Get(IsTermsAgreedKey, false); }
            set { Preferences.Set(IsTermsAgreedKey, value); }
        }

        /// <summary>
        /// One of the two preferences IsExclusiveMode combines; reading this alone does not account
        /// for platform or device ownership.
        /// </summary>
        public static bool ExclusiveMode
        {
            get { return Preferences.Get(ExclusiveModeKey, ExclusiveModeDefault); }
            set { Preferences.Set(ExclusiveModeKey, value); }
        }

        public static bool DeviceManageMode
        {
            get { return Preferences.Get(DeviceManageModeKey, DeviceManageModeDefault); }
            set { Preferences.Set(DeviceManageModeKey, value); }
        }

        public static bool GoogleAppEnabled
        {
            get { return Preferences.Get(GoogleAppEnabledKey, GoogleAppEnabledDefault); }
            set { Preferences.Set(GoogleAppEnabledKey, value); }
        }

        /// <summary>
        /// Second input of IsExclusiveMode; it defaults to false, so exclusive mode stays off until
        /// it is written.
        /// </summary>
        public static bool DeviceOwner
        {
            get { return Preferences.Get(DeviceOwnerKey, DeviceOwnerDefault); }
            set { Preferences.Set(DeviceOwnerKey, value); }
        }

        /// <summary>
        /// Read by GetCallSetting and cast to CallSettingMode; no check that the stored int names a
        /// member.
        /// </summary>
        public static int EndCallMode
        {
            get { return Preferences.Get(EndCallModeKey, EndCallModeDefault); }
            set { Preferences.Set(EndCallModeKey, value); }
        }

        public static bool ReturnOnTime
        {
            get { return Preferences.Get(ReturnOnTimeKey, ReturnOnTimeDefault); }
            set { Preferences.Set(ReturnOnTimeKey, value); }
        }

        public static int EndCallFixedType
        {
            get { return Preferences.Get(EndCallFixedTypeKey, EndCallFixedTypeDefault); }
            set { Preferences.Set(EndCallFixedTypeKey, value); }
        }

        /// <summary>
        /// Kept as text so GetCallSetting can pass it on unparsed; the default is "0".
        /// </summary>
        public static string EndCallFixedNum
        {
            get { return Preferences.Get(EndCallFixedNumKey, EndCallFixedNumDefault); }
            set { Preferences.Set(EndCallFixedNumKey, value); }
        }

        public static int ContactListGroupViewMode
        {
            get { return Preferences.Get(ContactListGroupViewModeKey, ContactListGroupViewModeDefault); }
            set { Preferences.Set(ContactListGroupViewModeKey, value); }
        }

        public static int ContactListPersonalViewMode
        {
            get { return Preferences.Get(ContactListPersonalViewModeKey, ContactListPersonalViewModeDefault); }
            set { Preferences.Set(ContactListPersonalViewModeKey, value); }
        }

        public static int ContactListMLocaUserViewMode
        {
            get { return Preferences.Get(ContactListMLocaUserViewModeKey, ContactListMLocaUserViewModeDefault); }
            set { Preferences.Set(ContactListMLocaUserViewModeKey, value); }
        }

        public static int KittingFmtVersion
        {
            get { return Preferences.Get(KittingFmtVersionKey, KittingFmtVersionDefault); }
            set { Preferences.Set(KittingFmtVersionKey, value); }
        }

        public static int UaType
        {
            get { return Preferences.Get(UaTypeKey, UaTypeDefault); }
            set { Preferences.Set(UaTypeKey, value); }
        }

        public static bool AutoUpdateEnable
        {
            get { return Preferences.Get(AutoUpdateEnableKey, AutoUpdateEnableDefault); }
            set { Preferences.Set(AutoUpdateEnableKey, value); }
        }

        public static int AutoAppUpdate
        {
            get { return Preferences.Get(AutoAppUpdateKey, AutoAppUpdateDefault); }
            set { Preferences.Set(AutoAppUpdateKey, value); }
        }

        public static int SystemUpdateEnable
        {
            get { return Preferences.Get(SystemUpdateEnableKey, SystemUpdateEnableDefault); }
            set { Preferences.Set(SystemUpdateEnableKey, value); }
        }

        /// <summary>
        /// Hour and day of week are stored as plain ints with default 0 and no range check; this
        /// class applies no calendar meaning to them.
        /// </summary>
        public static int AutoRebootHour
        {
            get { return Preferences.Get(AutoRebootHourKey, AutoRebootHourDefault); }
            set { Preferences.Set(AutoRebootHourKey, value); }
        }

        public static int AutoRebootDayOfWeek
        {
            get { return Preferences.Get(AutoRebootDayOfWeekKey, AutoRebootDayOfWeekDefault); }
            set { Preferences.Set(AutoRebootDayOfWeekKey, value); }
        }

        public static DateTime AutoRebootTime
        {
            get { return Preferences.Get(AutoRebootTimeKey, AutoRebootTimeDefault); }
            set { Preferences.Set(AutoRebootTimeKey, value); }
        }

        /// <summary>
        /// Kept as a string, not a DateTime; no parsing or format is applied here, and empty means
        /// never notified.
        /// </summary>
        public static string NearTrialEndNotifyLastDate
        {
            get { return Preferences.Get(NearTrialEndNotifyLastDateKey, NearTrialEndNotifyLastDateDefault); }
            set { Preferences.Set(NearTrialEndNotifyLastDateKey, value); }
        }

        public static bool NotBringToFrontAppAtIncoming
        {
            get { return Preferences.Get(NotBringToFrontAppAtIncomingKey, NotBringToFrontAppAtIncomingDefault); }
            set { Preferences.Set(NotBringToFrontAppAtIncomingKey, value); }
        }

        public static bool NotScreenOnAtIncoming
        {
            get { return Preferences.Get(NotScreenOnAtIncomingKey, NotScreenOnAtIncomingDefault); }
            set { Preferences.Set(NotScreenOnAtIncomingKey, value); }
        }

        /// <summary>
        /// Reads through the differently spelled key string noted at its constant.
        /// </summary>
        public static bool NotificationMissedCallVivlationEnable
        {
            get { return Preferences.Get(NotificationMissedCallVivlationEnableKey, NotificationMissedCallVivlationEnableDefault); }
            set { Preferences.Set(NotificationMissedCallVivlationEnableKey, value); }
        }

        public static bool NotificationMissedCallSoundEnable
        {
            get { return Preferences.Get(NotificationMissedCallSoundEnableKey, NotificationMissedCallSoundEnableDefault); }
            set { Preferences.Set(NotificationMissedCallSoundEnableKey, value); }
        }

        public static int NotificationMissedCallLength
        {
            get { return Preferences.Get(NotificationMissedCallLengthKey, NotificationMissedCallLengthDefault); }
            set { Preferences.Set(NotificationMissedCallLengthKey, value); }
        }

        public static bool NotificationMissedCallBackEnable
        {
            get { return Preferences.Get(NotificationMissedCallBackEnableKey, NotificationMissedCallBackEnableDefault); }
            set { Preferences.Set(NotificationMissedCallBackEnableKey, value); }
        }

        public static int MonitoringMode
        {
            get { return Preferences.Get(MonitoringModeKey, MonitoringModeDefault); }
            set { Preferences.Set(MonitoringModeKey, value); }
        }

        public static int MonitoringSec
        {
            get { return Preferences.Get(MonitoringSecKey, MonitoringSecDefault); }
            set { Preferences.Set(MonitoringSecKey, value); }
        }

        public static bool BreakinOn
        {
            get { return Preferences.Get(BreakinOnKey, BreakinOnDefault); }
            set { Preferences.Set(BreakinOnKey, value); }
        }

        public static bool UseContactList
        {
            get { return Preferences.Get(UseContactListKey, UseContactListDefault); }
            set { Preferences.Set(UseContactListKey, value); }
        }

        public static bool IncommingVibrationEnable
        {
            get { return Preferences.Get(IncommingVibrationEnableKey, IncommingVibrationEnableDefault); }
            set { Preferences.Set(IncommingVibrationEnableKey, value); }
        }

        public static bool CallingVibrationEnable
        {
            get { return Preferences.Get(CallingVibrationEnableKey, CallingVibrationEnableDefault); }
            set { Preferences.Set(CallingVibrationEnableKey, value); }
        }

        /// <summary>
        /// Returns 0 whenever the device's EnablePttSetting is false, whatever is stored; the
        /// setter writes regardless.
        /// </summary>
        public static int PttDelaymsec
        {
            get
            {
                // Looked up on every read, so the device capability is checked each time the delay
                // is needed.
                var deviceInfo = DependencyService.Get<IDeviceInfo>();
                if (deviceInfo.EnablePttSetting)
                {
                    return Preferences.Get(PttDelaymsecKey, PttDelaymsecDefault);
                }
                else
                {
                    return 0;
                }
            }
            set { Preferences.Set(PttDelaymsecKey, value); }
        }

        /// <summary>
        /// Same gating as PttDelaymsec: 0 while PTT settings are disabled, else the stored value,
        /// default 0.
        /// </summary>
        public static int PttUpDelaymsec
        {
            get
            {
                var deviceInfo = DependencyService.Get<IDeviceInfo>();
                if (deviceInfo.EnablePttSetting)
                {
                    return Preferences.Get(PttUpDelaymsecKey, PttUpDelaymsecDefault);
                }
                else
                {
                    return 0;
                }
            }
            set { Preferences.Set(PttUpDelaymsecKey, value); }
        }

        public static bool EmergencyIconEnable
        {
            get { return Preferences.Get(EmergencyIconEnableKey, EmergencyIconEnableDefault); }
            set { Preferences.Set(EmergencyIconEnableKey, value); }
        }

        public static bool EmergencySoundEnable
        {
            get { return Preferences.Get(EmergencySoundEnableKey, EmergencySoundEnableDefault); }
            set { Preferences.Set(EmergencySoundEnableKey, value); }
        }

        /// <summary>
        /// Defaults to 5; no unit or range is enforced here.
        /// </summary>
        public static int EmergencyRingingTimer
        {
            get { return Preferences.Get(EmergencyRingingTimerKey, EmergencyRingingTimerDefault); }
            set { Preferences.Set(EmergencyRingingTimerKey, value); }
        }

        public static bool EmergencyMLocaLinkEnable
        {
            get { return Preferences.Get(EmergencyMLocaLinkEnableKey, EmergencyMLocaLinkEnableDefault); }
            set { Preferences.Set(EmergencyMLocaLinkEnableKey, value); }
        }

        public static bool EmergencyMessageEnable
        {
            get { return Preferences.Get(EmergencyMessageEnableKey, EmergencyMessageEnableDefault); }
            set { Preferences.Set(EmergencyMessageEnableKey, value); }
        }

        /// <summary>
        /// Stored as the enum's int value; default 0 is the member with value 0.
        /// </summary>
        public static EmergencyMesageMode EmergencyMessageMode
        {
            get { return (EmergencyMesageMode)Preferences.Get(EmergencyMessageModeKey, EmergencyMessageModeDefault); }
            set { Preferences.Set(EmergencyMessageModeKey, (int)value); }
        }

        /// <summary>
        /// Cached string list with the same "null"-text check as CustomGroupNos; editing the
        /// returned list in place is not persisted.
        /// </summary>
        private static List<string> _emergencySendGroups = null;
        public static List<String> EmergencySendGroups
        {
            get
            {
                if (_emergencySendGroups == null)
                {
                    var jsonText = Preferences.Get(EmergencySendGroupsKey, null);
                    // Covers a missing key, an empty string, and the "null" text written when null
                    // is assigned.
                    if (string.IsNullOrEmpty(jsonText) || jsonText == "null")
                    {
                        _emergencySendGroups = new List<String>();
                    }
                    else
                    {
                        _emergencySendGroups = Newtonsoft.Json.JsonConvert.DeserializeObject<List<String>>(jsonText);
                    }
                }
                return _emergencySendGroups;
            }
            set
            {
                Preferences.Set(
                    EmergencySendGroupsKey,
                    Newtonsoft.Json.JsonConvert.SerializeObject(value)
                );
                _emergencySendGroups = null;
            }
        }

        /// <summary>
        /// Same scheme as EmergencySendGroups under its own key.
        /// </summary>
        private static List<string> _emergencySendGalrinorNos = null;
        public static List<String> EmergencySendGalrinorNos
        {
            get
            {
                if (_emergencySendGalrinorNos == null)
                {
                    var jsonText = Preferences.Get(EmergencySendGalrinorNosKey, null);
                    if (string.IsNullOrEmpty(jsonText) || jsonText == "null")
                    {
                        _emergencySendGalrinorNos = new List<String>();
                    }
                    else
                    {
                        _emergencySendGalrinorNos = Newtonsoft.Json.JsonConvert.DeserializeObject<List<String>>(jsonText);
                    }
                }
                return _emergencySendGalrinorNos;
            }
            set
            {
                Preferences.Set(
                    EmergencySendGalrinorNosKey,
                    Newtonsoft.Json.JsonConvert.SerializeObject(value)
                );
                _emergencySendGalrinorNos = null;
            }
        }

        private const string LatestBatteryInfoKey = "LatestBatteryInfo_Key";
        private static readonly string LatestBatteryInfoDefault = string.Empty;

        private const string BatteryInfoVisibleKey = "BatteryInfoVisible_Key";
        private static readonly bool BatteryInfoVisibleDefault = false;

        public static string LatestBatteryInfo
        {
            // Stored as an opaque string, empty by default; this class does not parse it.
            get { return Preferences.Get(LatestBatteryInfoKey, LatestBatteryInfoDefault); }
            set { Preferences.Set(LatestBatteryInfoKey, value); }
        }

        public static bool BatteryInfoVisible
        {
            get { return Preferences.Get(BatteryInfoVisibleKey, BatteryInfoVisibleDefault); }
            set { Preferences.Set(BatteryInfoVisibleKey, value); }
        }

        private const string KeyLockTypeKey = "KeyLockType_key";
        private static readonly int KeyLockTypeDefault = 0;

        /// <summary>
        /// The enum is stored as its int value; default 0 maps to KeyLockType's zero member.
        /// </summary>
        public static KeyLockUtility.KeyLockType KeyLockType
        {
            get { return (KeyLockUtility.KeyLockType)Preferences.Get(KeyLockTypeKey, KeyLockTypeDefault); }
            set { Preferences.Set(KeyLockTypeKey, (int)value); }
        }

        private const string GpsLocatorEnabledKey = "GpsLocatorEnabled_Key";
        private static readonly bool GpsLocatorEnabledDefault = true;

        public static bool GpsLocatorEnabled
        {
            get { return Preferences.Get(GpsLocatorEnabledKey, GpsLocatorEnabledDefault); }
            set { Preferences.Set(GpsLocatorEnabledKey, value); }
        }

        private const string IntervalModeTimerKey = "IntervalModeTimer_Key";
        private static readonly int IntervalModeTimerDefault = 0;

        /// <summary>
        /// Default 0; stored as given, with no unit or range here.
        /// </summary>
        public static int IntervalModeTimer
        {
            get { return Preferences.Get(IntervalModeTimerKey, IntervalModeTimerDefault); }
            set { Preferences.Set(IntervalModeTimerKey, value); }
        }


        private const string VideoDurationEnabledKey = "VideoDurationEnabled_Key";
        private static readonly bool VideoDurationEnabledDefault = false;

        private const string MLocaUserModeKey = "MLocaUserMode_Key";
        private static readonly int MLocaUserModeDefault = 1;

        private const string MLocaUserFixedUserIdKey = "MLocaUserFixedUserId_Key";
        private static readonly string MLocaUserFixedUserIdDefault = null;

        private const string LicensePageUpdateDisabledKey = "licensePageUpdateDisabled_key";
        private static readonly bool LicensePageUpdateDisabledDefault = false;

        /// <summary>
        /// Defaults to 1 and is an int, not an enum, in this class.
        /// </summary>
        public static int MLocaUserMode
        {
            get { return Preferences.Get(MLocaUserModeKey, MLocaUserModeDefault); }
            set { Preferences.Set(MLocaUserModeKey, value); }
        }

        /// <summary>
        /// Null until a fixed user id is written.
        /// </summary>
        public static string MLocaUserFixedUserId
        {
            get { return Preferences.Get(MLocaUserFixedUserIdKey, MLocaUserFixedUserIdDefault); }
            set { Preferences.Set(MLocaUserFixedUserIdKey, value); }
        }

        public static bool VideoDurationEnabled
        {
            get { return Preferences.Get(VideoDurationEnabledKey, VideoDurationEnabledDefault); }
            set { Preferences.Set(VideoDurationEnabledKey, value); }
        }

        public static bool LicensePageUpdateDisabled
        {
            get { return Preferences.Get(LicensePageUpdateDisabledKey, LicensePageUpdateDisabledDefault); }
            set { Preferences.Set(LicensePageUpdateDisabledKey, value); }
        }

        private const string DrivingModeEnableInTalkingKey = "drivingModeEnableInTalking_key";
        private static readonly bool DrivingModeEnableInTalkingDefault = true;

        private const string DrivingModeOnKey = "drivingModeOn_key";
        private static readonly bool DrivingModeOnDefault = false;

        public static bool DrivingModeEnableInTalking
        {
            get { return Preferences.Get(DrivingModeEnableInTalkingKey, DrivingModeEnableInTalkingDefault); }
            set { Preferences.Set(DrivingModeEnableInTalkingKey, value); }
        }

        public static bool DrivingModeOn
        {
            get { return Preferences.Get(DrivingModeOnKey, DrivingModeOnDefault); }
            set { Preferences.Set(DrivingModeOnKey, value); }
        }

        private const string UseVoiceAnnounceKey = "useVoiceAnnounce_key";
        private static readonly bool UseVoiceAnnounceDefault = false;
        public static bool UseVoiceAnnounce
        {
            get { return Preferences.Get(UseVoiceAnnounceKey, UseVoiceAnnounceDefault); }
            set { Preferences.Set(UseVoiceAnnounceKey, value); }
        }

        private const string CallRejectionKey = "callRejection_key";

        /// <summary>
        /// Cache of the call rejection settings, filled on first read and cleared by the setter and
        /// ClearAll.
        /// </summary>
        private static CallRejection _callRejection = null;
        public static CallRejection CallRejection
        {
            get
            {
                if (_callRejection == null)
                {
                    var jsonText = Preferences.Get(CallRejectionKey, null);
                    // The deserializer runs only on a non-empty entry; stored text "null" yields
                    // null and falls through to the next check.
                    if (!string.IsNullOrEmpty(jsonText))
                    {
                        _callRejection = Newtonsoft.Json.JsonConvert.DeserializeObject<CallRejection>(jsonText);
                    }
                    // Whether the key was missing, empty or the text "null", the getter returns a
                    // new CallRejection rather than null.
                    if (_callRejection == null)
                    {
                        _callRejection = new CallRejection();
                    }
                }
                return _callRejection;
            }
            set
            {
                // A null value removes the key instead of storing "null", so the next read builds
                // a default CallRejection.
                if (value != null)
                {
                    Preferences.Set(
                        CallRejectionKey,
                        Newtonsoft.Json.JsonConvert.SerializeObject(value)
                    );
                }
                else
                {
                    Preferences.Remove(CallRejectionKey);
                }
                // The cache is cleared in both branches, so the next read reflects the store.
                _callRejection = null;
            }
        }

        private const string UserAgentRejectListKey = "userAgentRejectList_key";

        /// <summary>
        /// Cache with the same fallback-to-new rule as CallRejection.
        /// </summary>
        private static CallRejectionUtility.UserAgentRejectList _userAgentRejectList = null;
        public static CallRejectionUtility.UserAgentRejectList UserAgentRejectList
        {
            get
            {
                if (_userAgentRejectList == null)
                {
                    var jsonText = Preferences.Get(UserAgentRejectListKey, null);
                    if (!string.IsNullOrEmpty(jsonText))
                    {
                        _userAgentRejectList = Newtonsoft.Json.JsonConvert.DeserializeObject<CallRejectionUtility.UserAgentRejectList>(jsonText);
                    }
                    if (_userAgentRejectList == null)
                    {
                        _userAgentRejectList = new CallRejectionUtility.UserAgentRejectList();
                    }
                }
                return _userAgentRejectList;
            }
            set
            {
                // The null-conditional chain makes the comparison false for a null value, a null
                // RejectList or an empty list. Example: a list with 0 entries removes the key; one
                // with 2 entries is serialized and stored.
                if (value?.RejectList?.Count > 0)
                {
                    Preferences.Set(
                        UserAgentRejectListKey,
                        Newtonsoft.Json.JsonConvert.SerializeObject(value)
                    );
                }
                else
                {
                    Preferences.Remove(UserAgentRejectListKey);
                }
                // Cleared after either branch, so a removed key reads back as a new empty reject
                // list.
                _userAgentRejectList = null;
            }
        }

        private const string CallRejectionTimerSelectedKey = "callRejectionTimerSelected_key";
        private static readonly int CallRejectionTimerSelectedDefault = 0;

        public static int CallRejectionTimerSelected
        {
            get { return Preferences.Get(CallRejectionTimerSelectedKey, CallRejectionTimerSelectedDefault); }
            set { Preferences.Set(CallRejectionTimerSelectedKey, value); }
        }

        private const string LauncherSettingKey = "LauncherSetting_Key";

        /// <summary>
        /// Cached launcher entries. Assigning null stores "null", which deserializes to null and
        /// leaves the cache null, so the getter can return null; the two checks below rely on their
        /// null guard for that.
        /// </summary>
        private static List<LauncherSetttig> _launcherSettings = null;
        public static List<LauncherSetttig> LauncherSettings
        {
            get
            {
                if (_launcherSettings == null)
                {
                    var jsonText = Preferences.Get(LauncherSettingKey, null);
                    if (string.IsNullOrEmpty(jsonText))
                    {
                        _launcherSettings = new List<LauncherSetttig>();
                    }
                    else
                    {
                        _launcherSettings = Newtonsoft.Json.JsonConvert.DeserializeObject<List<LauncherSetttig>>(jsonText);
                    }
                }
                return _launcherSettings;
            }
            set
            {
                Preferences.Set(
                    LauncherSettingKey,
                    Newtonsoft.Json.JsonConvert.SerializeObject(value)
                );
                _launcherSettings = null;
            }
        }

        /// <summary>
        /// True when any launcher entry's LaunchApplicationType, cast to ApplicationType, is
        /// VoiceComView or VoiceComOperation; an empty list gives false.
        /// </summary>
        public static bool IsVoiceCommAppEnabled
        {
            get
            {
                // The guard covers the null list left by a stored "null"; without it Any would
                // throw.
                if (LauncherSettings == null) return false;
                return LauncherSettings.Any(
                    s =>
                    {
                        ApplicationType t = (ApplicationType)s.LaunchApplicationType;
                        return t == ApplicationType.VoiceComView || t == ApplicationType.VoiceComOperation;
                    }
                );
            }
        }

        /// <summary>
        /// Same scan as IsVoiceCommAppEnabled, looking only for ApplicationType.Telephone.
        /// </summary>
        public static bool IsTelephoneEnabled
        {
            get
            {
                if (LauncherSettings == null) return false;
                return LauncherSettings.Any(
                    s =>
                    {
                        ApplicationType t = (ApplicationType)s.LaunchApplicationType;
                        return t == ApplicationType.Telephone;
                    }
                );
            }
        }

        private const string FlushLogIntervalKey = "flushLogInterval_Key";
        private static readonly int FlushLogIntervalDefault = 3;

        /// <summary>
        /// Defaults to 3; the property name gives the unit as minutes, and nothing here enforces a
        /// range.
        /// </summary>
        public static int FlushLogIntervalMinutes
        {
            get { return Preferences.Get(FlushLogIntervalKey, FlushLogIntervalDefault); }
            set { Preferences.Set(FlushLogIntervalKey, value); }
        }

        private const string McAccountIdTokenKey = "mcaccount_id_token_key";
        private static readonly string McAccountIdTokenDefault = null;

        private const string McAccountExpiresInKey = "mcaccount_expires_in_key";
        private static readonly int McAccountExpiresInDefault = -1;

        private const string McAccountExpireKey = "mcaccount_expire_key";
        private static readonly DateTime McAccountExpireDefault = DateTime.MinValue;

        /// <summary>
        /// Kept in plain Preferences, unlike the refresh token, which goes to secure storage first.
        /// </summary>
        public static string McAccountIdToken
        {
            get { return Preferences.Get(McAccountIdTokenKey, McAccountIdTokenDefault); }
            set { Preferences.Set(McAccountIdTokenKey, value); }
        }

        /// <summary>
        /// -1 is returned until written, which no real expiry count would be.
        /// </summary>
        public static int McAccountExpiresIn
        {
            get { return Preferences.Get(McAccountExpiresInKey, McAccountExpiresInDefault); }
            set { Preferences.Set(McAccountExpiresInKey, value); }
        }

        /// <summary>
        /// DateTime.MinValue until written; returned as is, with no null mapping.
        /// </summary>
        public static DateTime McAccountExpire
        {
            get { return Preferences.Get(McAccountExpireKey, McAccountExpireDefault); }
            set { Preferences.Set(McAccountExpireKey, value); }
        }

        private const string MultiProfileSimLastSwitchTimeKey = "MultiProfileSimLastSwitchTime_key";
        private static readonly DateTime MultiProfileSimLastSwitcTimeDefault = DateTime.MinValue;

        /// <summary>
        /// Maps the DateTime.MinValue sentinel to null on read, so "never switched" appears as a
        /// missing value.
        /// </summary>
        public static DateTime? MultiProfileSimLastSwitchTime
        {
            get
            {
                var lastSwitchTime = Preferences.Get(MultiProfileSimLastSwitchTimeKey, MultiProfileSimLastSwitcTimeDefault);

                if (lastSwitchTime == DateTime.MinValue)
                {
                    return null;
                }
                return lastSwitchTime;
            }
            set
            {
                // Null is stored as DateTime.MinValue, so writing DateTime.MinValue itself also
                // reads back as null.
                Preferences.Set(MultiProfileSimLastSwitchTimeKey, value.HasValue ? value.Value : DateTime.MinValue);
            }
        }

        private const string MultiProfileSimAutoProfileSetttingKey = "MultiProfileSimAutoProfileSettting_key";

        /// <summary>
        /// No cache: every read deserializes the stored JSON again, and each read returns a new
        /// object.
        /// </summary>
        public static AutoProfileSettings MultiProfileSimAutoProfileSettting
        {
            get
            {
                var jsonText = Preferences.Get(MultiProfileSimAutoProfileSetttingKey, string.Empty);
                if (string.IsNullOrEmpty(jsonText))
                {
                    return null;
                }
                else
                {
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<AutoProfileSettings>(jsonText);
                }
            }
            set
            {
                if (value == null)
                {
                    // Null is stored as an empty string, which the getter turns back into null;
                    // the key is kept rather than removed.
                    Preferences.Set(MultiProfileSimAutoProfileSetttingKey, string.Empty);
                }
                else
                {
                    Preferences.Set(
                        MultiProfileSimAutoProfileSetttingKey,
                        Newtonsoft.Json.JsonConvert.SerializeObject(value)
                    );
                }
            }
        }

        private const string PsmsAutoSwitchEnableKey = "PsmsAutoSwitchEnable_key";
        private static readonly bool PsmsAutoSwitchEnableDefault = false;
        public static bool PsmsAutoSwitchEnable
        {
            get { return Preferences.Get(PsmsAutoSwitchEnableKey, PsmsAutoSwitchEnableDefault); }
            set { Preferences.Set(PsmsAutoSwitchEnableKey, value); }
        }

        private const string LongPressToTalkKey = "longpresstotalk_key";
        private static readonly bool LongPressToTalkDefault = false;
        public static bool LongPressToTalk
        {
            get { return Preferences.Get(LongPressToTalkKey, LongPressToTalkDefault); }
            set { Preferences.Set(LongPressToTalkKey, value); }
        }

        private const string BroadcastLongPressTimeKey = "broadcastlongpresstime_key";
        private static readonly int BroadcastLongPressTimeDefault = 1000;
        /// <summary>
        /// Read-only here; returns 1000 when the key is absent.
        /// </summary>
        public static int BroadcastLongPressTime => Preferences.Get(
            BroadcastLongPressTimeKey,
            BroadcastLongPressTimeDefault
        );

        /// <summary>
        /// 端末、デバイス所属情報を除く、すべての設定を初期化する
        /// </summary>
        public static void ClearAll()
        {
            // Only the preference store is cleared; secure storage is not called here. The cached
            // fields are reset with it, so the next read loads the defaults.
            // The server the device is pointed at is the device's, not the licence's: it stays.
            var serverBaseUri = ServerBaseUri;
            // Clears every preference, including the device id, session server and account tokens,
            // not only user choices.
            Preferences.Clear();
            // Each cached JSON property must be reset here, or its getter would keep returning
            // data from before the clear; a new cached property needs its own line.
            _adminSettings = null;
            _bluetoothSppConfigs = null;
            _customGroupNos = null;
            _customGalrinorNos = null;
            _customMLocaUsers = null;
            _emergencySendGroups = null;
            _emergencySendGalrinorNos = null;
            _callRejection = null;
            _userAgentRejectList = null;
            _launcherSettings = null;
            // Writes back the value read before the clear, so a device pointed at a custom base
            // URI stays pointed there after the reset.
            ServerBaseUri = serverBaseUri;
        }
    }
}
