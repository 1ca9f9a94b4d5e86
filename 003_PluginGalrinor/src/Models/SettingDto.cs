/*
 * Nested setting groups that Newtonsoft maps from the short keys in each JsonProperty, forming the
 * tree under Setting. A key is unique only within its own object: pt, grt and the other talk keys
 * recur in TalkMode, Breakin and CallRejectionTalkMode, and sm, cs, se and mon each name different
 * fields in different groups. Under Newtonsoft's default handling, a missing key leaves the
 * property at its initializer: bools stay false, ints 0, and arrays and groups null, except where
 * an initializer sets another value. Many mode fields are plain ints with no enum attached.
 */
using System.ComponentModel;
using Newtonsoft.Json;

namespace Plugin.Galrinor.Models;

/// <summary>
/// Groups the talk-mode switches and the menu switches.
/// </summary>
public class Restrictions
{
	[JsonProperty("tkmd")]
	public TalkMode TalkMode { get; set; }

	[JsonProperty("menu")]
	public Menu Menu { get; set; }
}
public class TalkMode
{
	[JsonProperty("pt")]
	public bool UsePersonalTalk { get; set; }

	[JsonProperty("grt")]
	public bool UseGroupTalk { get; set; }

	[JsonProperty("cht")]
	public bool UseChannelTalk { get; set; }

	[JsonProperty("at")]
	public bool UseAllTalk { get; set; }

	[JsonProperty("opt")]
	public bool UseOperatorTalk { get; set; }

	[JsonProperty("oat")]
	public bool UseOperatorAllTalk { get; set; }

	[JsonProperty("art")]
	public bool UseAroundTalk { get; set; }

	/// <summary>
	/// Nullable, so a missing ip key leaves null, separate from an explicit false. DefaultValue
	/// alone does not change reading unless a Populate handling is set, as on Setting.AutoUpdate.
	/// </summary>
	[JsonProperty("ip")]
	[DefaultValue(null)]
	public bool? UseIpTalk { get; set; }

	/// <summary>
	/// Starts true, so JSON without an mlc key leaves it true. mlus, dcn and rot below behave the
	/// same way.
	/// </summary>
	[JsonProperty("mlc")]
	public bool UseMLocaChat { get; set; } = true;

	[JsonProperty("mon")]
	public bool UseMonitoring { get; set; }

	[JsonProperty("mod")]
	public bool Monitored { get; set; }
}
/// <summary>
/// One switch per menu entry. mlus and dcn start true and the rest start false.
/// </summary>
public class Menu
{
	[JsonProperty("grs")]
	public bool UseGroupSetting { get; set; }

	[JsonProperty("chs")]
	public bool UseChannelSetting { get; set; }

	[JsonProperty("cs")]
	public bool UseCallSetting { get; set; }

	[JsonProperty("mcs")]
	public bool UseMissedCallSetting { get; set; }

	[JsonProperty("nc")]
	public bool UseNameChange { get; set; }

	[JsonProperty("mls")]
	public bool UseMLocaSetting { get; set; }

	[JsonProperty("mlus")]
	public bool UseMLocaUserSetting { get; set; } = true;

	[JsonProperty("chas")]
	public bool UseChatSetting { get; set; }

	[JsonProperty("cc")]
	public bool UseCodeChange { get; set; }

	[JsonProperty("da")]
	public bool UseDeauthorize { get; set; }

	[JsonProperty("acg")]
	public bool UseAuthCodeGenerate { get; set; }

	[JsonProperty("amc")]
	public bool UseAppModeChange { get; set; }

	[JsonProperty("dcn")]
	public bool UseTalkDisconnect { get; set; } = true;

	[JsonProperty("ext")]
	public bool UseTalkExit { get; set; }

	[JsonProperty("dm")]
	public bool UseDrivingMode { get; set; }

	[JsonProperty("gas")]
	public bool UseGoogleAppSetting { get; set; }
}
/// <summary>
/// Two int codes for group and personal list filtering.
/// </summary>
public class Filtering
{
	[JsonProperty("glst")]
	public int GroupList { get; set; }

	[JsonProperty("plst")]
	public int PersonalList { get; set; }
}
public class Approved
{
	/// <summary>
	/// All to Custom take 0 to 3, and None is 9. The type fields below are plain ints, so compare
	/// them after a cast. An unlisted number such as 5 still reads in without error.
	/// </summary>
	public enum ApprovedType
	{
		All,
		Main,
		Joined,
		Custom,
		None = 9
	}

	[JsonProperty("gtyp")]
	public int ApprovedGroupType { get; set; }

	[JsonProperty("vtyp")]
	public int ApprovedGalrinorNoType { get; set; }

	[JsonProperty("mtyp")]
	public int ApprovedMLocaUserType { get; set; }

	/// <summary>
	/// Each array is null, not empty, when its key is missing.
	/// </summary>
	[JsonProperty("gnos")]
	public string[] CustomGroupNos { get; set; }

	[JsonProperty("vnos")]
	public string[] CustomGalrinorNos { get; set; }

	[JsonProperty("musr")]
	public string[] CustomMLocaUsers { get; set; }
}
/// <summary>
/// Reuses the TalkMode talk keys inside its own object, plus a call method.
/// </summary>
public class Breakin
{
	[JsonProperty("pt")]
	public bool UsePersonalTalk { get; set; }

	[JsonProperty("grt")]
	public bool UseGroupTalk { get; set; }

	[JsonProperty("cht")]
	public bool UseChannelTalk { get; set; }

	[JsonProperty("at")]
	public bool UseAllTalk { get; set; }

	[JsonProperty("opt")]
	public bool UseOperatorTalk { get; set; }

	[JsonProperty("art")]
	public bool UseAroundTalk { get; set; }

	/// <summary>
	/// A byte, so the JSON number must fall in 0 to 255.
	/// </summary>
	[JsonProperty("clm")]
	public byte CallMethod { get; set; }
}
public class CallRejection
{
	[JsonProperty("crj")]
	public bool UseCallRejection { get; set; }

	[JsonProperty("crm")]
	public CallRejectionTalkMode TalkMode { get; set; }

	/// <summary>
	/// Null when crt is missing.
	/// </summary>
	[JsonProperty("crt")]
	public int[] Timer { get; set; }
}
public class CallRejectionTalkMode
{
	[JsonProperty("pt")]
	public bool UsePersonalTalk { get; set; }

	[JsonProperty("grt")]
	public bool UseGroupTalk { get; set; }

	[JsonProperty("cht")]
	public bool UseChannelTalk { get; set; }

	[JsonProperty("at")]
	public bool UseAllTalk { get; set; }

	[JsonProperty("opt")]
	public bool UseOperatorTalk { get; set; }

	[JsonProperty("art")]
	public bool UseAroundTalk { get; set; }
}
/// <summary>
/// SendMode is an int code. The two arrays are null when their keys are missing.
/// </summary>
public class Notification
{
	[JsonProperty("me")]
	public bool MLocaLinkEnabled { get; set; }

	[JsonProperty("sm")]
	public bool SendMessage { get; set; }

	[JsonProperty("smd")]
	public int SendMode { get; set; }

	[JsonProperty("sgn")]
	public string[] SendGroupNos { get; set; }

	[JsonProperty("svn")]
	public string[] SendGalrinorNos { get; set; }
}
public class Launcher
{
	/// <summary>
	/// Values are explicit and sparse. User is an alias of Custom, so both are 99 and compare
	/// equal. LaunchApplicationType below is a plain int and needs a cast to compare with these.
	/// </summary>
	public enum ApplicationType
	{
		Camera = 1,
		Gallery = 2,
		Browser = 10,
		Telephone = 30,
		Messages = 31,
		Custom = 99,
		User = Custom,
		VoiceComView = 50,
		VoiceComOperation = 51,
	}

	/// <summary>
	/// One launcher entry: type code, display name, URL, package name and class name.
	/// </summary>
	public class LauncherSetttig
	{
		[JsonProperty("ltyp")]
		public int LaunchApplicationType { get; set; }

		[JsonProperty("nam")]
		public string DisplayName { get; set; }

		[JsonProperty("url")]
		public string RequestUrl { get; set; }

		[JsonProperty("pkg")]
		public string PackageName { get; set; }

		[JsonProperty("cls")]
		public string ClassName { get; set; }
	}

	/// <summary>
	/// Null when lss is missing. Entries keep their JSON order.
	/// </summary>
	[JsonProperty("lss")]
	public LauncherSetttig[] LauncherSetttigs { get; set; }
}
/// <summary>
/// Each key selects one nested group. A missing key leaves that group null.
/// </summary>
public class AdvancedSettings
{
	[JsonProperty("sm")]
	public SubMenu SubMenu { get; set; }

	[JsonProperty("ic")]
	public Incoming Incoming { get; set; }

	[JsonProperty("cs")]
	public CallSetting CallSetting { get; set; }

	[JsonProperty("mc")]
	public MissedCall MissedCall { get; set; }

	[JsonProperty("mon")]
	public Monitoring Monitoring { get; set; }

	[JsonProperty("ptt")]
	public Ptt Ptt { get; set; }

	[JsonProperty("aud")]
	public Audio Audio { get; set; }

	[JsonProperty("vib")]
	public Vibration Vibration { get; set; }

	[JsonProperty("alm")]
	public Alarm Alarm { get; set; }

	[JsonProperty("ml")]
	public MLoca MLoca { get; set; }

	[JsonProperty("mlu")]
	public MLocaUser MLocaUser { get; set; }

	[JsonProperty("cha")]
	public Chat Chat { get; set; }

	[JsonProperty("bat")]
	public Battery Battery { get; set; }

	[JsonProperty("dms")]
	public DrivingMode DrivingMode { get; set; }

	[JsonProperty("vcl")]
	public Vehicle Vehicle { get; set; }

	[JsonProperty("dsp")]
	public Display Display { get; set; }
}
public class SubMenu
{
	[JsonProperty("ul")]
	public bool UseList { get; set; }

	[JsonProperty("gae")]
	public bool GoogleAppEnabled { get; set; }
}
public class Incoming
{
	[JsonProperty("nbt")]
	public bool NotBringToTop { get; set; }

	[JsonProperty("nso")]
	public bool NotScreenOn { get; set; }
}
public class CallSetting
{
	/// <summary>
	/// Mode, FixedMode and FixedNum are plain int codes.
	/// </summary>
	[JsonProperty("md")]
	public int Mode { get; set; }

	[JsonProperty("fmd")]
	public int FixedMode { get; set; }

	[JsonProperty("fnm")]
	public int FixedNum { get; set; }

	[JsonProperty("lptt")]
	public bool LongPressToTalk { get; set; }

	/// <summary>
	/// Starts true, like UseMLocaChat, so a missing rot keeps it true.
	/// </summary>
	[JsonProperty("rot")]
	public bool ReturnOnTime { get; set; } = true;
}
public class MissedCall
{
	[JsonProperty("us")]
	public bool UseSound { get; set; }

	[JsonProperty("uv")]
	public bool UseVivration { get; set; }

	[JsonProperty("tm")]
	public int Timer { get; set; }

	[JsonProperty("oh")]
	public bool OpenHistory { get; set; }
}
public class Monitoring
{
	[JsonProperty("md")]
	public int Mode { get; set; }

	[JsonProperty("tm")]
	public int Timer { get; set; }
}
public class Ptt
{
	[JsonProperty("md")]
	public int Mode { get; set; }

	/// <summary>
	/// int.MinValue marks that cm was not in the JSON, because any real value, zero included,
	/// replaces it. kuc and Audio's em use the same marker.
	/// </summary>
	[JsonProperty("cm")]
	public int ChatteringMode { get; set; } = int.MinValue;

	[JsonProperty("kuc")]
	public int KeyUpChatteringMode { get; set; } = int.MinValue;
}
public class Audio
{
	[JsonProperty("pl")]
	public int Play { get; set; }

	[JsonProperty("rec")]
	public int Record { get; set; }

	[JsonProperty("se")]
	public int SoundEffect { get; set; }

	[JsonProperty("em")]
	public int EarphoneMic { get; set; } = int.MinValue;
}
public class Vibration
{
	[JsonProperty("iv")]
	public bool IncommingVibration { get; set; }

	[JsonProperty("cv")]
	public bool CallingVibration { get; set; }
}
public class Alarm
{
	[JsonProperty("ie")]
	public bool IconEnabled { get; set; }

	[JsonProperty("se")]
	public bool SoundEnabled { get; set; }

	[JsonProperty("rt")]
	public int RingingTimer { get; set; }
}
public class MLoca
{
	[JsonProperty("gps")]
	public bool GpsEnabled { get; set; }

	[JsonProperty("int")]
	public int IntervalMode { get; set; }
}
public class MLocaUser
{
	/// <summary>
	/// Starts at 1, so a missing md gives mode 1 rather than 0.
	/// </summary>
	[JsonProperty("md")]
	public int Mode { get; set; } = 1;

	[JsonProperty("fui")]
	public string FixedUserId { get; set; }
}
public class Chat
{
	[JsonProperty("vd")]
	public bool VideoDurationEnabled { get; set; }
}
public class Battery
{
	[JsonProperty("bp")]
	public bool BatteryProtectionEnabled { get; set; }

	/// <summary>
	/// SleepTimer, AutoRebootHour and AutoRebootDayOfWeek are plain ints. No range is checked here.
	/// </summary>
	[JsonProperty("st")]
	public int SleepTimer { get; set; }

	[JsonProperty("arh")]
	public int AutoRebootHour { get; set; }

	[JsonProperty("ard")]
	public int AutoRebootDayOfWeek { get; set; }
}
public class DrivingMode
{
	[JsonProperty("ics")]
	public bool IncallScreenEnabled { get; set; }
}
public class Vehicle
{
	[JsonProperty("upm")]
	public bool UsbPowerModeEnabled { get; set; }
}
public class Display
{
	[JsonProperty("wok")]
	public bool WakeOnKeySettingEnabled { get; set; }
}
public class MultiProfileSim
{
	[JsonProperty("sts")]
	public bool AutoSwitchToSub { get; set; }

	/// <summary>
	/// An int, unlike the bool AutoSwitchToSub above.
	/// </summary>
	[JsonProperty("rtm")]
	public int AutoResetToMain { get; set; }
}
public class PublicSafetyMobile
{
	[JsonProperty("ash")]
	public bool AutoSwitch { get; set; }
}
