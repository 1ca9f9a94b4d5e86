namespace Galrinor.Droid
{
    /// <summary>
    /// Settings.SystemUpdateEnable: 0 stops the firmware updater, any other value runs it.
    /// </summary>
    public enum FirmwareUpdateMode
    {
        Disable = 0,
        Enable = 1
    }

    /// <summary>
    /// Settings.AutoAppUpdate: 0 updates the app at start only (MainActivity.StartAutoUpdate), any
    /// other value runs the AutoAppUpdater loop.
    /// </summary>
    public enum AutoAppUpdateMode
    {
        Disable = 0,
        Enable = 1
    }

    /// <summary>
    /// Settings.AutoRebootHour: 0 stops the auto rebooter, otherwise the hour it reboots at.
    /// </summary>
    public enum AutoRebootMode
    {
        Disable = 0
    }
}
