// Stand-in for Android.Telephony of the Android host: a handset with no SIM and no radio. Values
// are plain properties that a host may set; nothing is read from a modem.
namespace Android.Telephony
{
	public enum MultiSimMode
	{
		Allowed = 0, NotSupportedByHardware = 1,
	}

	public enum NetworkType
	{
		Unknown = 0, Cdma = 4, Hsdpa = 8, Lte = 13,
	}

	public partial class TelephonyManager : Java.Lang.Object
	{
		public string Imei { get; set; }
		public int PhoneCount { get; set; } = 1;
		public MultiSimMode MultiSimSupport { get; set; } = MultiSimMode.NotSupportedByHardware;
		public string SimSerialNumber { get; set; }
		public string SimCountryIso { get; set; }
		public string SimOperatorName { get; set; }
		public NetworkType NetworkType { get; set; }
		public NetworkType DataNetworkType { get; set; }
		public IList<CellInfo> AllCellInfo { get; set; } = new List<CellInfo>();

		public MultiSimMode IsMultiSimSupported() => MultiSimSupport;

		/// <summary>A manager that reads the SIM of the given active subscription.</summary>
		public TelephonyManager CreateForSubscriptionId(int subscriptionId)
		{
			var subscriptions = (SubscriptionManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.TelephonySubscriptionService);
			// First throws InvalidOperationException when no active subscription has the id, and
			// only the IMEI and these SIM fields are carried over, so PhoneCount, the network
			// types and AllCellInfo keep their defaults on the new manager.
			var sub = subscriptions.ActiveSubscriptionInfoList.First(s => s.SubscriptionId == subscriptionId);
			return new TelephonyManager { Imei = Imei, SimSerialNumber = sub.IccId, SimCountryIso = sub.CountryIso, SimOperatorName = sub.CarrierName };
		}

		/// <summary>
		/// No new scan is made: the executor is handed whatever list a host last put in
		/// AllCellInfo, unlike Android, which asks the modem for fresh cell information before
		/// calling back.
		/// </summary>
		public void RequestCellInfoUpdate(Java.Util.Concurrent.IExecutor executor, CellInfoCallback callback) =>
			executor.Execute(() => callback.OnCellInfo(AllCellInfo));

		public abstract class CellInfoCallback : Java.Lang.Object
		{
			public abstract void OnCellInfo(IList<CellInfo> cellInfo);
		}
	}

	public class SubscriptionInfo : Java.Lang.Object
	{
		public int SubscriptionId { get; set; }
		public int SimSlotIndex { get; set; }
		public string CarrierName { get; set; }
		public string IccId { get; set; }
		public string CountryIso { get; set; }
		public string DisplayName { get; set; }
		public string Number { get; set; }
	}

	public class SubscriptionManager : Java.Lang.Object
	{
		public Java.Lang.Class Class => Java.Lang.Class.FromType(GetType());

		public IList<SubscriptionInfo> ActiveSubscriptionInfoList { get; set; } = new List<SubscriptionInfo>();

		public SubscriptionInfo GetActiveSubscriptionInfoForSimSlotIndex(int slotIndex) =>
			ActiveSubscriptionInfoList.FirstOrDefault(s => s.SimSlotIndex == slotIndex);
	}

	public partial class CellSignalStrength : Java.Lang.Object
	{
		public int Level { get; set; }
		public int Dbm { get; set; }
	}

	public abstract class CellInfo : Java.Lang.Object
	{
		public bool IsRegistered { get; set; }
	}

	public class CellInfoCdma : CellInfo { public CellSignalStrength CellSignalStrength { get; set; } = new CellSignalStrength(); }
	public class CellInfoWcdma : CellInfo { public CellSignalStrength CellSignalStrength { get; set; } = new CellSignalStrength(); }
	public class CellInfoLte : CellInfo { public CellSignalStrength CellSignalStrength { get; set; } = new CellSignalStrength(); }
	public class CellInfoGsm : CellInfo { public CellSignalStrength CellSignalStrength { get; set; } = new CellSignalStrength(); }
}
