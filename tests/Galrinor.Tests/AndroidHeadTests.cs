using Galrinor.Droid.MultiProfileSim;

namespace Galrinor.Tests;

public class AndroidHeadTests
{
	// On a handset without the multi-profile SIM SDK, SimManager reports a single-profile SIM with
	// no reset due and refuses a switch (-1) instead of throwing.
	[Fact]
	public void SimManagerWithoutTheSdkReportsASingleProfileSim()
	{
		var manager = new SimManager();

		Assert.False(manager.IsMultiProfileSim);
		Assert.Null(manager.GetResetTime());
		Assert.Equal(-1, manager.SwitchToSubProfile());
		Assert.Equal(-1, manager.SwitchToMainProfile());
	}
}
