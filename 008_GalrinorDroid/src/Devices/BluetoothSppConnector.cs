/*
 * Connects paired Bluetooth devices over RFCOMM with the serial port profile and reads each
 * incoming chunk as an ASCII command. Start closes earlier connections. For every configured
 * device name, it then connects the first paired device of that name and runs a ReadLoop that
 * compares commands with that config's press and release strings. StartRead connects the first
 * paired device that is not excluded and queues its commands, which GetPressAsync and
 * GetReleaseAsync take in arrival order. Stop and StopRead close the sockets, which ends their
 * loops.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using Plugin.XamarinUtil.Logging;
using Galrinor.Shared.Data.Local;
using Galrinor.Shared.Devices;

namespace Galrinor.Droid.Devices
{
    /// <summary>
    /// Bluetooth PTT microphones on the serial port profile. Start connects every paired device named
    /// in Settings.BluetoothSppConfigs and turns its press/release commands into the Ptt events;
    /// StartRead connects one more paired device so the settings page can learn its commands.
    /// </summary>
    public class BluetoothSppConnector : IBluetoothSppConnector
    {
        /// <summary>
        /// Service UUID of the serial port profile; the RFCOMM connect looks up the device's
        /// service record with it.
        /// </summary>
        private static readonly Java.Util.UUID SppUuid = Java.Util.UUID.FromString("00001101-0000-1000-8000-00805F9B34FB");
        /// <summary>
        /// How long GetPressAsync or GetReleaseAsync waits for a command: 10 seconds.
        /// </summary>
        private const int CommandWaitMilliseconds = 10000;

        /// <summary>
        /// Locked whenever it is touched, since Start adds sockets and Stop closes them from
        /// separate calls.
        /// </summary>
        private readonly List<BluetoothSocket> _sockets = new List<BluetoothSocket>();
        private CancellationTokenSource _cts;
        private BluetoothSocket _readSocket;
        private BlockingCollection<string> _readCommands;

        /// <summary>
        /// True after at least one configured device connects; Stop sets it back to false.
        /// </summary>
        public bool Connected { get; set; }

        public event EventHandler PttPressed;
        public event EventHandler PttPressHold;
        public event EventHandler PttReleased;

        public void Start()
        {
            // Closes the previous connections and cancels their loops before new ones are made.
            Stop();
            _cts = new CancellationTokenSource();
            var adapter = BluetoothAdapter.DefaultAdapter;
            if (adapter == null || !adapter.IsEnabled) return;
            foreach (var config in Settings.BluetoothSppConfigs ?? new List<BluetoothSppConfig>())
            {
                // Matched by exact name; with two paired devices of the same name, the first one
                // wins.
                var device = adapter.BondedDevices.FirstOrDefault(d => d.Name == config.DeviceName);
                // Connect blocks until the link is up or fails, so Start takes as long as all the
                // connections together.
                var socket = device == null ? null : Connect(device);
                if (socket == null) continue;
                lock (_sockets) _sockets.Add(socket);
                Connected = true;
                var token = _cts.Token;
                // Each loop gets its own config, so one device's strings never fire events for
                // another.
                Task.Run(() => ReadLoop(socket, command => OnCommand(config, command), token));
            }
        }

        public void Stop()
        {
            _cts?.Cancel();
            lock (_sockets)
            {
                // Closing makes a blocked Read return or throw, which ends that ReadLoop.
                foreach (var socket in _sockets) socket.Close();
                _sockets.Clear();
            }
            Connected = false;
        }

        public string StartRead(List<string> excludeNames = null)
        {
            StopRead();
            var adapter = BluetoothAdapter.DefaultAdapter;
            if (adapter == null || !adapter.IsEnabled) return string.Empty;
            // Devices are tried in bonded order. The first one that connects is used and its name
            // returned; an empty string means none connected.
            foreach (var device in adapter.BondedDevices.Where(d => excludeNames == null || !excludeNames.Contains(d.Name)))
            {
                var socket = Connect(device);
                if (socket == null) continue;
                _readSocket = socket;
                var commands = _readCommands = new BlockingCollection<string>();
                // Commands go into the queue until the socket closes; the token here is never
                // cancelled, so StopRead ends this loop by closing the socket.
                Task.Run(() => ReadLoop(socket, commands.Add, CancellationToken.None));
                return device.Name;
            }
            return string.Empty;
        }

        public void StopRead()
        {
            _readSocket?.Close();
            _readSocket = null;
        }

        /// <summary>
        /// Press and release share one queue, so callers ask for the press first and the release
        /// next; each call takes the next command, whatever it is.
        /// </summary>
        public Task<string> GetPressAsync() => NextCommandAsync();

        public Task<string> GetReleaseAsync() => NextCommandAsync();

        private Task<string> NextCommandAsync()
        {
            var commands = _readCommands;
            // Waits on a thread pool thread; gives an empty string after 10 seconds without a
            // command, or when StartRead never ran.
            return Task.Run(() => commands != null && commands.TryTake(out var command, CommandWaitMilliseconds) ? command : string.Empty);
        }

        private void OnCommand(BluetoothSppConfig config, string command)
        {
            // An exact match is needed, so a command split across two reads, or two commands in
            // one read, fires nothing.
            if (command == config.PressCommand)
            {
                PttPressed?.Invoke(this, EventArgs.Empty);
            }
            else if (command == config.ReleaseCommand)
            {
                PttReleased?.Invoke(this, EventArgs.Empty);
            }
        }

        private static BluetoothSocket Connect(BluetoothDevice device)
        {
            try
            {
                var socket = device.CreateRfcommSocketToServiceRecord(SppUuid);
                socket.Connect();
                return socket;
            }
            catch (Exception ex)
            {
                EventLogger.LogWarn("iMESH", $"BluetoothSppConnector.Connect({device.Name}) {ex.Message}");
                // The failure is logged and reported as null, so callers skip the device.
                return null;
            }
        }

        /// <summary>
        /// Each read from the serial line is one command, as the microphones send a command at a
        /// time.
        /// </summary>
        private static void ReadLoop(BluetoothSocket socket, Action<string> onCommand, CancellationToken token)
        {
            var buffer = new byte[256];
            try
            {
                while (!token.IsCancellationRequested && socket.IsConnected)
                {
                    int count = socket.InputStream.Read(buffer, 0, buffer.Length);
                    // A read of zero or less means the stream ended.
                    if (count <= 0) break;
                    onCommand(Encoding.ASCII.GetString(buffer, 0, count));
                }
            }
            catch (Exception ex)
            {
                EventLogger.LogWarn("iMESH", $"BluetoothSppConnector.ReadLoop {ex.Message}");
            }
        }
    }
}
