using Android.Bluetooth;

namespace Galrinor.Devices
{
    /// <summary>
    /// The PTT accessory "SoundFit Alpha", a paired Bluetooth device whose serial line sends each
    /// change of its button ('1' pressed, '0' released). From Start to Stop it is watched (connected
    /// again whenever it is off or out of reach): a press raises PttPressed, which the foreground
    /// service hands on as a mic press or with which it brings the app up; with no one handling
    /// PttPressed, the press is sent as the "MicPressed" message. A release is sent as the
    /// "MicReleased" message. The messages go out on the UI thread, where KeyEventManager handles
    /// them.
    /// </summary>
    public class PTTDeviceManager
    {
        private const string DeviceName = "SoundFit Alpha";
        private static readonly Java.Util.UUID SppUuid = Java.Util.UUID.FromString("00001101-0000-1000-8000-00805F9B34FB");

        private static readonly PTTDeviceManager _instance = new PTTDeviceManager();

        public static event EventHandler PttPressed;

        private CancellationTokenSource _cts;

        public static PTTDeviceManager GetInstance()
        {
            return _instance;
        }

        public bool IsStarted { get; private set; }

        public void Start()
        {
            Stop();
            IsStarted = true;
            var token = (_cts = new CancellationTokenSource()).Token;
            Task.Run(() => Watch(token));
        }

        public void Stop()
        {
            IsStarted = false;
            _cts?.Cancel();
        }

        private void Watch(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                BluetoothSocket socket = null;
                try
                {
                    var device = BluetoothAdapter.DefaultAdapter?.BondedDevices.FirstOrDefault(d => d.Name == DeviceName);
                    socket = device?.CreateRfcommSocketToServiceRecord(SppUuid);
                    socket?.Connect();
                    int button;
                    while (socket != null && (button = socket.InputStream.ReadByte()) >= 0 && !token.IsCancellationRequested)
                    {
                        OnButton(button == '1');
                    }
                }
                catch (Exception)
                {
                    // Off or out of reach: tried again below.
                }
                finally
                {
                    socket?.Close();
                }
                token.WaitHandle.WaitOne(1000);
            }
        }

        private void OnButton(bool pressed)
        {
            var pttPressed = PttPressed;
            if (pressed && pttPressed != null)
            {
                pttPressed(this, EventArgs.Empty);
                return;
            }
            Application.Current?.Dispatcher.Dispatch(() => MessagingCenter.Send(this, pressed ? "MicPressed" : "MicReleased"));
        }
    }
}
