/*
 * Builds the Android audio settings by taking a device's default play, record, sound and vibration
 * effects and layering user-stored gain offsets and switches on top of them, and it starts or
 * stops the foreground service that carries background work. The base class's StartBackgroundTask
 * and StopBackgroundTask hooks route to StartForegroundService and StopForegroundService. Both
 * check ForegroundService.IsStarted so that repeated calls do nothing, and both log and rethrow
 * any failure. In CreateAudioSetting, int.MinValue in Settings means "not set": play and record
 * offsets are then skipped, while the other gains are filled from device defaults and written back
 * into Settings.
 */
using Android.Media;
using Plugin.Galrinor.Audio;
using System;
using Galrinor.Droid.Initializing;
using Galrinor.Droid.Devices;
using Galrinor.Droid.Services;
using Galrinor.Shared.Data.Local;
using Galrinor.Shared.Devices;
using Galrinor.Shared.Initializing;

namespace Galrinor.Droid.Initializing
{
    /// <summary>
    /// 各プラットフォームフラグの初期化
    /// </summary>
    public class Startup : AndroidStartupBase, IStartup
    {
        protected override void StartBackgroundTask()
        {
            StartForegroundService();
        }

        protected override void StopBackgroundTask()
        {
            StopForegroundService();
        }

        protected override AudioSetting CreateAudioSetting()
        {
            // Offsets are added to the device defaults first and the on/off switches below run
            // afterwards, so a switch overrides any offset. For example, a default play gain of
            // 300 with PlayGainmb -100 gives 200, but UsePlayVolumeAdjust false turns it into
            // NO_GAIN_VALUE whatever the sum.
            var drv = GetDeviceInfo();
            var playEffect = drv.DefaultPlayEffect;
            var recordEffect = drv.DefaultRecordEffect;
            var soundEffect = drv.DefaultSoundEffect;
            var vibrationEffect = drv.DefaultVibrationSetting;

            // An unset play or record offset leaves the device default untouched, and nothing is
            // written back into Settings.
            if (Settings.PlayGainmb != int.MinValue)
            {
                playEffect.GainmB += Settings.PlayGainmb;
            }
            if (Settings.RecordGainmb != int.MinValue)
            {
                recordEffect.GainmB += Settings.RecordGainmb;
            }

            if (Settings.HeadsetPluggedInGainmB == int.MinValue)
            {
                // An unset headset offset is seeded from the device defaults and stored into
                // Settings, so the addition below always runs with a real value.
                Settings.HeadsetPluggedInGainmB = DeviceInfo.SoundFitAlpha.HeadsetPluggedInGainmB;
            }

            recordEffect.HeadsetPluggedInGainmB += Settings.HeadsetPluggedInGainmB;

            if (Settings.RecordGainmbForIP == int.MinValue)
            {
                Settings.RecordGainmbForIP = DeviceInfo.SoundFitAlpha.RecordGainmbForIP;
            }
            recordEffect.GainmBForIP += Settings.RecordGainmbForIP;

            if (Settings.HeadsetPluggedInGainmBForIP == int.MinValue)
            {
                Settings.HeadsetPluggedInGainmBForIP = DeviceInfo.SoundFitAlpha.HeadsetPluggedInGainmBForIP;
            }

            recordEffect.HeadsetPluggedInGainmBForIP += Settings.HeadsetPluggedInGainmBForIP;

            // Both sound gains are reseeded together if either one is unset, so a half-stored pair
            // is replaced as a whole.
            if (Settings.SoundGainmb == int.MinValue || Settings.SoundSpeakerGainmb == int.MinValue)
            {
                Settings.SoundGainmb = DeviceInfo.SoundFitAlpha.SoundGainmb;
                Settings.SoundSpeakerGainmb = DeviceInfo.SoundFitAlpha.SoundSpeakerGainmb;
            }
            soundEffect.GainmB += Settings.SoundGainmb;
            soundEffect.SpeakerPhoneOnGainmB += Settings.SoundSpeakerGainmb;

            if (!Settings.UseEqualizer)
            {
                // Turning the equalizer off nulls all three filter stages rather than flattening
                // their gains.
                playEffect.HighShelf = null;
                playEffect.LowShelf = null;
                playEffect.PeakingEq = null;
            }

            if (!Settings.UsePlayVolumeAdjust)
            {
                playEffect.GainmB = Settings.NO_GAIN_VALUE;
            }
            if (!Settings.UseRecordVolumeAdjust)
            {
                // All four record gains are cleared, covering both the normal path and the ForIP
                // path, with and without a headset.
                recordEffect.GainmB = Settings.NO_GAIN_VALUE;
                recordEffect.HeadsetPluggedInGainmB = Settings.NO_GAIN_VALUE;
                recordEffect.GainmBForIP = Settings.NO_GAIN_VALUE;
                recordEffect.HeadsetPluggedInGainmBForIP = Settings.NO_GAIN_VALUE;
            }

            playEffect.AlwaysBuiltinSpeakerEnabled = Settings.AlwaysBuiltinSpeaker;
            recordEffect.AlwaysBuiltinMicEnabled = Settings.AlwaysBuiltinMic;

            if (Settings.NoiseSupression != int.MinValue)
            {
                // The value is stored as an int: any nonzero value enables suppression, 0 disables
                // it, and int.MinValue keeps the device default.
                recordEffect.NoiseSupression = Settings.NoiseSupression != 0;
            }

            if (Settings.AudioSourceForIP != int.MinValue)
            {
                // The stored int is cast straight to the Android AudioSource enum with no range
                // check.
                recordEffect.AudioSourceForIP = (AudioSource)Settings.AudioSourceForIP;
            }

            return new AudioSetting()
            {
                Play = playEffect,
                Record = recordEffect,
                Sound = soundEffect,
                Vibration = vibrationEffect
            };
        }

        protected override IDeviceInfo GetDeviceInfo()
        {
            // A new DeviceInfo is built on every call, so CreateAudioSetting works on a fresh set
            // of default effect objects each time.
            return new DeviceInfo();
        }

        protected override IForegroundServiceSetting GetForegroundSetting()
        {
            return ForegroundServiceSetting.GetInstance();
        }

        /// <summary>
        /// アプリケーションのライフサイクルに関連しない、ループ処理等を開始する。
        /// バックグランドで起動するサービス等を起動する。
        /// </summary>
        protected void StartForegroundService(bool isGeolocatorEnabled = false)
        {
            if (!ForegroundService.IsStarted)
            {
                try
                {
                    // The service receives the application context instead of an activity, plus
                    // the stored mobile id and server values from Settings.
                    ForegroundService.Start(global::Android.App.Application.Context,
                        GetForegroundSetting(), Settings.MlocaMobileId, isGeolocatorEnabled,
                        Settings.MGateServer, Settings.MLocaMobile);
                }
                catch (Exception exception)
                {
                    Plugin.XamarinUtil.Logging.EventLogger.LogError("iMESH", "AndroidStartupBase.StartForegroundService() Error", exception, false);
                    // The exception is rethrown after logging so the caller still sees the start
                    // failure.
                    throw;
                }
            }
        }

        /// <summary>
        /// バックグランドで起動しているサービス等を停止する。
        /// </summary>
        protected void StopForegroundService()
        {
            if (ForegroundService.IsStarted)
            {
                try
                {
                    ForegroundService.Stop(global::Android.App.Application.Context);
                }
                catch (Exception exception)
                {
                    Plugin.XamarinUtil.Logging.EventLogger.LogError("iMESH", "AndroidStartupBase.StopBackgroundTask() Error", exception, false);
                    // The exception is rethrown after logging, and IsStarted decides whether the
                    // next call tries to stop again.
                    throw;
                }
            }
        }
    }
}
