/*
 * Wraps the Android system audio service in static helpers for reading routing state (speaker,
 * Bluetooth SCO, headsets), volumes and session IDs, and for changing the mode and SCO routing.
 * Each call looks up the AudioManager again from the application context. Mode changes, SCO
 * start/stop and sound playback share one ManualResetEvent as a gate. Each of them waits up to 1.5
 * s for the gate, resets it, does its work and sets it again, so these operations tend to run one
 * after another. Playback keeps the gate closed until the sound has started and, when a Bluetooth
 * SCO headset is present, until an extra delay has passed.
 */
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Plugin.XamarinUtil.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;
using Math = System.Math;

namespace Plugin.Galrinor
{
    class AudioManagerEx
    {
        /// <summary>
        /// Starts unsignaled, so the first guarded call waits the full 1.5 s timeout before going
        /// ahead.
        /// </summary>
        private static System.Threading.ManualResetEvent _modeMre = new System.Threading.ManualResetEvent(false);

        /// <summary>
        /// AudioManagerServiceにモードを設定します。
        /// 排他制御され、ドカチン状態でのコール時にも安全にモード設定が行われます。
        /// TimeOutは1.5sとし、最大1.5s待たされます。
        /// </summary>
        /// <param name="newMode">設定するモード</param>
        public static void SetAudioMode(Android.Media.Mode newMode)
        {
            // The wait result is not checked, so after 1.5 s the call goes ahead even if the gate
            // is still closed.
            _modeMre.WaitOne(TimeSpan.FromMilliseconds(1500d));
            _modeMre.Reset();
            AudioManager audioManager = GetAudioManager();
            // Skips the write and the log when the mode already matches, so asking for
            // InCommunication while already in InCommunication changes nothing.
            if ((audioManager.Mode != newMode))
            {
                EventLogger.LogTrace("GalrinorXamarinSDK", "Change AudioManager.Mode = " + newMode.ToString());
                audioManager.Mode = newMode;
            }
            _modeMre.Set();
        }

        public static bool BluetoothScoOn
        {
            get { return GetAudioManager().BluetoothScoOn; }
        }

        public static bool SpeakerphoneOn
        {
            get { return GetAudioManager().SpeakerphoneOn; }
            set
            {
                EventLogger.LogTrace("GalrinorXamarinSDK", $"AudioManagerEx.SpeakerphoneOn = {value}");
                GetAudioManager().SpeakerphoneOn = value;
            }
        }

        public static Android.Media.Mode Mode
        {
            get { return GetAudioManager().Mode; }
        }

        public static RingerMode RingerMode
        {
            get { return GetAudioManager().RingerMode; }
        }

        /// <summary>
        /// True as soon as any output device reports BluetoothSco; an empty device list gives
        /// false.
        /// </summary>
        public static bool HeadsetHasBluetoothSco
        {
            get
            {
                foreach (var device in GetAudioManager().GetDevices(GetDevicesTargets.Outputs))
                {
                    if (device.Type == AudioDeviceType.BluetoothSco)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public static bool HeadsetPluggedIn
        {
            get
            {
                AudioManager audioManager = GetAudioManager();

#pragma warning disable CS0618
                // GetDevices exists only from API 23 (M), so older versions fall back to the
                // deprecated wired and A2DP flags.
                if (Build.VERSION.SdkInt < BuildVersionCodes.M)
                {
                    return audioManager.WiredHeadsetOn || audioManager.BluetoothA2dpOn;
                }
#pragma warning restore CS0618
                else
                {
                    var devices = audioManager.GetDevices(GetDevicesTargets.Outputs);
                    foreach (AudioDeviceInfo device in devices)
                    {
                        // Bluetooth A2DP and SCO outputs count as headsets here, unlike in
                        // WiredHeadsetPluggedIn.
                        if ((device.Type == AudioDeviceType.WiredHeadphones || device.Type == AudioDeviceType.WiredHeadset || device.Type == AudioDeviceType.BluetoothA2dp || device.Type == AudioDeviceType.BluetoothSco))
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }
        }

        public static bool WiredHeadsetPluggedIn
        {
            get
            {
                AudioManager audioManager = GetAudioManager();

#pragma warning disable CS0618
                if (Build.VERSION.SdkInt < BuildVersionCodes.M)
                {
                    return audioManager.WiredHeadsetOn;
                }
#pragma warning restore CS0618
                else
                {
                    var devices = audioManager.GetDevices(GetDevicesTargets.Outputs);
                    foreach (AudioDeviceInfo device in devices)
                    {
                        // USB headsets count here but Bluetooth outputs do not; below M only
                        // WiredHeadsetOn is read, so USB headsets are not seen there.
                        if ((device.Type == AudioDeviceType.WiredHeadphones || device.Type == AudioDeviceType.WiredHeadset || device.Type == AudioDeviceType.UsbHeadset))
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }
        }

        public static void StartBluetoothSco()
        {
            _modeMre.WaitOne(TimeSpan.FromMilliseconds(1500d));
            _modeMre.Reset();
            AudioManager audioManager = GetAudioManager();
            // The SCO flag is set before routing on every API level.
            audioManager.BluetoothScoOn = true;

            // From API 31 the communication device replaces the SCO start call; with no SCO device
            // none is set.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.S)
            {
                // Uses the first SCO output found; if there is none, no communication device is
                // set.
                var device = audioManager.GetDevices(GetDevicesTargets.Outputs).FirstOrDefault(p => p.Type == AudioDeviceType.BluetoothSco);
                if (device != null)
                {
                    audioManager.SetCommunicationDevice(device);
                }
            }
            else
            {
                audioManager.StartBluetoothSco();
            }
            _modeMre.Set();
        }

        public static void StopBluetoothSco()
        {
            _modeMre.WaitOne(TimeSpan.FromMilliseconds(1500d));
            _modeMre.Reset();
            AudioManager audioManager = GetAudioManager();
            audioManager.BluetoothScoOn = false;

            if (Build.VERSION.SdkInt >= BuildVersionCodes.S)
            {
                // Clears whatever communication device is set, not only one chosen by
                // StartBluetoothSco.
                audioManager.ClearCommunicationDevice();
            }
            else
            {
                audioManager.StopBluetoothSco();
            }
            _modeMre.Set();
        }

        public static int GenerateAudioSessionId()
        {
            AudioManager audioManager = GetAudioManager();
            return audioManager.GenerateAudioSessionId();
        }

        public static int GetStreamVolume(Android.Media.Stream stream)
        {
            AudioManager audioManager = GetAudioManager();
            return audioManager.GetStreamVolume(stream);
        }

        public static int GetStreamMaxVolume(Android.Media.Stream stream)
        {
            AudioManager audioManager = GetAudioManager();
            return audioManager.GetStreamMaxVolume(stream);
        }

        public static Task PlaySoundAsync(SoundPool soundPool, int soundId, float volume, int loop, int times)
        {
            // The gate is taken on the caller's thread before the task starts, so the caller
            // itself may block for up to 1.5 s.
            _modeMre.WaitOne(TimeSpan.FromMilliseconds(1500d));
            _modeMre.Reset();

            return Task.Factory.StartNew(async () =>
            {
                EventLogger.LogTrace("GalrinorXamarinSDK", $"PlaySound(soundId:{soundId}, volume:{volume})");

                // Uses the same volume for left and right, priority 0, the given loop count and
                // normal rate 1.0.
                soundPool.Play(soundId, volume, volume, 0, loop, 1f);

                // Holds the gate for `times` milliseconds only while a SCO headset is present. For
                // example, with times = 800 the next guarded call waits about 800 ms after
                // playback starts; otherwise the gate opens right after Play.
                if (HeadsetPluggedIn && HeadsetHasBluetoothSco)
                {
                    await Task.Delay(times);
                }

                // Opens the gate for the next mode change, SCO call or playback.
                _modeMre.Set();
            });
        }

        private static AudioManager GetAudioManager()
        {
            // Fetched on every call rather than cached.
            return (AudioManager)Application.Context.GetSystemService(Context.AudioService);
        }
    }
}
