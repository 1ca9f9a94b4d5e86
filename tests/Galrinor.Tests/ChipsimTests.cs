using Com.Talnevio.Chipsim;
using Com.Talnevio.Chipsim.Device;

namespace Galrinor.Tests;

public class ChipsimTests
{
	// SimManager.CanReadChipSIM's path on a handset without the multi-profile SIM: the device opens
	// and reports no device info, so the app closes it and makes no ChipSIMManager.
	[Fact]
	public void ADeviceWithoutTheChipSimReportsNoDeviceInfo()
	{
		var nativedevice = new SelfDevice(Android.App.Application.Context);
		var device = new ChipSIMDevice(nativedevice, null, 0);

		Assert.Null(device.DeviceInfo);
		Assert.Null(device.CreateChipSIMManager(0));
		device.Close();
		device.Dispose();
	}
}
