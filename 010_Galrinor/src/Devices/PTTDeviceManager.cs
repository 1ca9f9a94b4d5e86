namespace Galrinor.Devices
{
    /// <summary>
    /// The handset's PTT device. It is the sender of the "MicPressed" / "MicReleased" messages that
    /// KeyEventManager turns into microphone key events; the device itself is driven by the
    /// Android head, whose foreground service starts and stops watching it. PttPressed is raised
    /// when the PTT accessory's button is pressed; no accessory is attached to the host stand-in.
    /// </summary>
    public class PTTDeviceManager
    {
        private static readonly PTTDeviceManager _instance = new PTTDeviceManager();

        public static event EventHandler PttPressed;

        public static PTTDeviceManager GetInstance()
        {
            return _instance;
        }

        public bool IsStarted { get; private set; }

        public void Start()
        {
            IsStarted = true;
        }

        public void Stop()
        {
            IsStarted = false;
        }
    }
}
