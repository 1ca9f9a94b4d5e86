/*
 * Holds vibration patterns for an incoming call and a successful call as arrays of vibrate and
 * wait steps. The defaults are 500, then 500 after a 500 wait, and a single 200. Both enable flags
 * start false.
 */
namespace Plugin.Galrinor.Audio
{
	public class VibrationSetting
	{
		public class AndroidVibration
		{
			public AndroidVibration(int vibrationTimes)
			{
				this.WaitTimes = 0;
				this.VibrationTimes = vibrationTimes;
			}
			public AndroidVibration(int vibrationTimes, int waitTimes)
			{
				this.WaitTimes = waitTimes;
				this.VibrationTimes = vibrationTimes;
			}
			public int WaitTimes { get; private set; }
			public int VibrationTimes { get; private set; }
		}
		public AndroidVibration[] IncommingCallVibration { get; set; } =
			new AndroidVibration[] {
				new AndroidVibration(500),
				new AndroidVibration(500,500)
			};
		public AndroidVibration[] CallSuccessVibration { get; set; } =
			new AndroidVibration[] {
				new AndroidVibration(200)
			};
		public bool EnableIncommingCallVibration { get; set; }
		public bool EnableCallSuccessVibration { get; set; }
	}
}
