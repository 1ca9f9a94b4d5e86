namespace Galrinor.Devices
{
    /// <summary>
    /// The handset's PTT device. It is the sender of the "MicPressed" / "MicReleased" messages that
    /// KeyEventManager turns into microphone key events; the device itself is driven by the
    /// Android head.
    /// </summary>
    public class PTTDeviceManager
    {
        private static readonly PTTDeviceManager _instance = new PTTDeviceManager();

        public static PTTDeviceManager GetInstance()
        {
            return _instance;
        }
    }
}
