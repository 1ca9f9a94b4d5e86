/*
 * Reports device facts and default audio, vibration and system settings for the Android handset to
 * shared code through IDeviceInfo. Model-dependent answers come from case-sensitive substring
 * tests on DeviceName, which is the manufacturer and model joined by a space. Firmware version and
 * battery protection mode are read from Android system properties by calling SystemProperties.get
 * through Java reflection, with a fallback value when the lookup fails. Each default-settings
 * getter builds a new object on every read, so callers may change the result without affecting
 * later reads. Several members return fixed values whatever the device.
 */
using System;
using Android.Media;
using Android.OS;
using Plugin.Galrinor.Audio;
using Java.Lang;
using Java.Lang.Reflect;
using System.Linq;
using Galrinor.Android.Handy;
using Galrinor.Shared.Data.Local;
using Galrinor.Shared.Devices;
using Galrinor.Shared.Resx;
using Microsoft.Maui.ApplicationModel;
using BatteryProtectionMode = Galrinor.Shared.Devices.BatteryProtectionMode;
using Math = System.Math;
using Stream = Android.Media.Stream;

namespace Galrinor.Droid.Devices
{
    public partial class DeviceInfo : IDeviceInfo
    {
        /// <summary>
        /// Evaluated on every read, so each access repeats the reflective system-property lookup in
        /// GetFirmVersion.
        /// </summary>
        public string FirmVersion => GetFirmVersion();

        /// <summary>
        /// The model tests below match this combined string, so a pattern such as "K2" is true if
        /// it appears in either the manufacturer or the model part.
        /// </summary>
        public string DeviceName => Build.Manufacturer + " " + Build.Model;

        public bool IsHandy => true;

        /// <summary>
        /// iHT2機器かどうかを取得
        /// </summary>
        public bool IsMcProduct
        {
            get
            {
                // Uses the same five model substrings as EnabledHeadsethookKeyEvent, which returns
                // the exact negation of this test.
                return DeviceName.Contains("HPT-100S") || DeviceName.Contains("K2") || DeviceName.Contains("IMP-R01W")
                    || DeviceName.Contains("IM-550") || DeviceName.Contains("IM-530");
            }
        }

        /// <summary>
        /// 無線PTT排他制御モードを有効にするかどうかを取得
        /// </summary>
        public bool EnabledExclusiveMode
        {
            get
            {
                // Covers three of the five IsMcProduct models. "HPT-100S" and "IM-530" are left
                // out, so exclusive mode is off for them.
                return DeviceName.Contains("K2") || DeviceName.Contains("IMP-R01W") || DeviceName.Contains("IM-550");
            }
        }

        /// <summary>
        /// Headsethook KeyEventを有効にするかどうか
        /// </summary>
        public bool EnabledHeadsethookKeyEvent
        {
            get
            {
                // True only when none of the five IsMcProduct substrings occurs. For example, "Foo
                // IM-530" gives false here and true for IsMcProduct.
                return !DeviceName.Contains("HPT-100S") && !DeviceName.Contains("K2") && !DeviceName.Contains("IMP-R01W")
                    && !DeviceName.Contains("IM-550") && !DeviceName.Contains("IM-530");
            }
        }

        /// <summary>
        /// 音声設定を有効にするかどうかを返します。
        /// </summary>
        public bool EnableAudioSetting => true;

        /// <summary>
        /// PTT設定を有効にするかどうかを返します。
        /// </summary>
        public bool EnablePttSetting => true;

        /// <summary>
        /// 既定の録音エフェクトを取得
        /// </summary>
        public RecordSetting DefaultRecordEffect
        {
            get
            {
                // A new RecordSetting is made on each read. Anything not assigned below keeps
                // RecordSetting's own initial value.
                var setting = new RecordSetting();

                // For these three models, ordinary recording uses the Mic source with or without a
                // headset. The ForIP paths use VoiceRecognition without a headset and
                // VoiceCommunication with one.
                if (DeviceName.Contains("IMP-R01W") || DeviceName.Contains("IM-550") || DeviceName.Contains("IM-530"))
                {
                    setting.GainmB = 0;
                    setting.HeadsetPluggedInGainmB = 0;
                    setting.GainmBForIP = 0;
                    setting.HeadsetPluggedInGainmBForIP = 0;
                    setting.AudioSource = AudioSource.Mic;
                    setting.AudioSourceInHeadset = AudioSource.Mic;
                    setting.AudioSourceForIP = AudioSource.VoiceRecognition;
                    setting.AudioSourceInHeadsetForIP = AudioSource.VoiceCommunication;
                }
                else
                {
                    // On other devices only gain fields are assigned. The four AudioSource
                    // properties stay at RecordSetting's defaults.
                    setting.GainmB = 0;
                    setting.HeadsetPluggedInGainmB = 0;
                    setting.GainmBForIP = 0;
                    setting.HeadsetPluggedInGainmB = 0;
                }

                // Applied after the branch, so noise suppression is on for every device.
                setting.NoiseSupression = true;

                return setting;
            }
        }

        /// <summary>
        /// 既定の再生エフェクトを取得
        /// </summary>
        public PlaySetting DefaultPlayEffect
        {
            get
            {
                var setting = new PlaySetting();

                if (DeviceName.Contains("IMP-R01W") || DeviceName.Contains("IM-550") || DeviceName.Contains("IM-530"))
                {
                    // Every device gets the same playback gain of 2500 from this getter.
                    setting.GainmB = 2500;
                }
                else
                {
                    setting.GainmB = 2500;
                }

                // Playback is set up as music or media content on the Music stream. The shelf and
                // peaking filters use the fixed frequency, gain and Q values below.
                setting.ContentType = AudioContentType.Music;
                setting.Usage = AudioUsageKind.Media;

                setting.Stream = Stream.Music;

                setting.WarmupEnabled = true;

                setting.LowShelf = new EqSetting { Frequency = 700, Gain = -6f, Q = 0.7f };
                setting.PeakingEq = new EqSetting { Frequency = 1200, Gain = -6f, Q = 0.7f };
                setting.HighShelf = new EqSetting { Frequency = 3200, Gain = -6f, Q = 0.7f };

                var fireEqualizerSetting = new PlatformEqualizerSetting();
                // Builds one band map for each equalizer type index from 0 to 15. Each map gives
                // levels for band indices 0 to 4.
                for (int equalizerTypeIndex = 0; equalizerTypeIndex < 16; equalizerTypeIndex++)
                {
                    var fireBands = new PlatformEqualizerBands();
                    // Index 0 matches no branch, so it is stored with an empty band map. Indices
                    // 4–7, 8–11 and 12–14 each share one set of levels.
                    if (equalizerTypeIndex == 1)
                    {
                        fireBands.Add((short)0, (short)1000);
                        fireBands.Add((short)1, (short)1000);
                        fireBands.Add((short)2, (short)1000);
                        fireBands.Add((short)3, (short)1000);
                        fireBands.Add((short)4, (short)1000);
                    }
                    else if (equalizerTypeIndex == 2)
                    {
                        fireBands.Add((short)0, (short)900);
                        fireBands.Add((short)1, (short)900);
                        fireBands.Add((short)2, (short)1000);
                        fireBands.Add((short)3, (short)1100);
                        fireBands.Add((short)4, (short)1100);
                    }
                    else if (equalizerTypeIndex == 3)
                    {
                        fireBands.Add((short)0, (short)700);
                        fireBands.Add((short)1, (short)700);
                        fireBands.Add((short)2, (short)850);
                        fireBands.Add((short)3, (short)1000);
                        fireBands.Add((short)4, (short)1000);
                    }
                    else if (equalizerTypeIndex >= 4 && equalizerTypeIndex <= 7)
                    {
                        fireBands.Add((short)0, (short)0);
                        fireBands.Add((short)1, (short)0);
                        fireBands.Add((short)2, (short)800);
                        fireBands.Add((short)3, (short)800);
                        fireBands.Add((short)4, (short)800);
                    }
                    else if (equalizerTypeIndex >= 8 && equalizerTypeIndex <= 11)
                    {
                        // For indices 8 to 11, the lower bands are cut more than the higher ones:
                        // -1000, -800 and -200 for bands 0 to 2, with bands 3 and 4 left at 0.
                        fireBands.Add((short)0, (short)-1000);
                        fireBands.Add((short)1, (short)-800);
                        fireBands.Add((short)2, (short)-200);
                        fireBands.Add((short)3, (short)0);
                        fireBands.Add((short)4, (short)0);
                    }
                    else if (equalizerTypeIndex >= 12 && equalizerTypeIndex <= 14)
                    {
                        fireBands.Add((short)0, (short)-1500);
                        fireBands.Add((short)1, (short)-1200);
                        fireBands.Add((short)2, (short)-400);
                        fireBands.Add((short)3, (short)0);
                        fireBands.Add((short)4, (short)0);
                    }
                    else if (equalizerTypeIndex == 15)
                    {
                        fireBands.Add((short)0, (short)-1000);
                        fireBands.Add((short)1, (short)-400);
                        fireBands.Add((short)2, (short)0);
                        fireBands.Add((short)3, (short)400);
                        fireBands.Add((short)4, (short)400);
                    }
                    // Keyed by the loop index, so the setting ends up with exactly 16 entries, 0
                    // through 15.
                    fireEqualizerSetting.Add(equalizerTypeIndex, fireBands);
                }
                setting.PlatformSpeakerEqualizer = fireEqualizerSetting;

                return setting;
            }
        }

        /// <summary>
        /// 既定の効果音のエフェクトを取得
        /// </summary>
        public SoundSetting DefaultSoundEffect
        {
            get
            {
                // Both the normal gain and the speaker-phone gain are 0.
                var setting = new SoundSetting();
                setting.GainmB = 0;

                setting.SpeakerPhoneOnGainmB = 0;

                // All eleven sound files use the same format: mono, 16-bit PCM, 8000 Hz. A file
                // that differs needs its own values here.
                setting.SoundFiles = new[]
                {
                    new SoundFile
                    {
                        Filename = "ptt.wav",
                        Channel = ChannelOut.Mono,
                        Encoding = Encoding.Pcm16bit,
                        SampleRate = 8000,
                    },
                    new SoundFile
                    {
                        Filename = "call01.wav",
                        Channel = ChannelOut.Mono,
                        Encoding = Encoding.Pcm16bit,
                        SampleRate = 8000,
                    },
                    new SoundFile
                    {
                        Filename = "call02.wav",
                        Channel = ChannelOut.Mono,
                        Encoding = Encoding.Pcm16bit,
                        SampleRate = 8000,
                    },
                    new SoundFile
                    {
                        Filename = "call04.wav",
                        Channel = ChannelOut.Mono,
                        Encoding = Encoding.Pcm16bit,
                        SampleRate = 8000,
                    },
                    new SoundFile
                    {
                        Filename = "call05.wav",
                        Channel = ChannelOut.Mono,
                        Encoding = Encoding.Pcm16bit,
                        SampleRate = 8000,
                    },
                    new SoundFile
                    {
                        Filename = "err01.wav",
                        Channel = ChannelOut.Mono,
                        Encoding = Encoding.Pcm16bit,
                        SampleRate = 8000,
                    },
                    new SoundFile
                    {
                        Filename = "err02.wav",
                        Channel = ChannelOut.Mono,
                        Encoding = Encoding.Pcm16bit,
                        SampleRate = 8000,
                    },
                    new SoundFile
                    {
                        Filename = "noise01.wav",
                        Channel = ChannelOut.Mono,
                        Encoding = Encoding.Pcm16bit,
                        SampleRate = 8000,
                    },
                    new SoundFile
                    {
                        Filename = "sig01.wav",
                        Channel = ChannelOut.Mono,
                        Encoding = Encoding.Pcm16bit,
                        SampleRate = 8000,
                    },
                    new SoundFile
                    {
                        Filename = "sig06.wav",
                        Channel = ChannelOut.Mono,
                        Encoding = Encoding.Pcm16bit,
                        SampleRate = 8000,
                    },
                    new SoundFile
                    {
                        Filename = "call_start.wav",
                        Channel = ChannelOut.Mono,
                        Encoding = Encoding.Pcm16bit,
                        SampleRate = 8000,
                    },
                };

                setting.WarmupEnabled = false;
                // call_start.wav is still listed above, but the call-start sound is turned off by
                // default.
                setting.EnableCallStartSound = false;

                return setting;
            }
        }

        public VibrationSetting DefaultVibrationSetting
        {
            get
            {
                // Takes the persisted Settings values at the time of the read, so a later change
                // to Settings shows up on the next access.
                return new VibrationSetting
                {
                    EnableCallSuccessVibration = Settings.CallingVibrationEnable,
                    EnableIncommingCallVibration = Settings.IncommingVibrationEnable,
                };
            }
        }

        /// <summary>
        /// Calls the static SystemProperties.get(String, String) through reflection. Because the
        /// method is static, the receiver passed to Invoke is ignored.
        /// </summary>
        private string GetFirmVersion()
        {
            try
            {
                global::Java.Lang.Class systemPropertiesClass = Class.ForName("android.os.SystemProperties");

                try
                {
                    // This instance is used only to get the java.lang.String class, so the lookup
                    // finds the overload that takes two strings.
                    global::Java.Lang.String parameters = new Java.Lang.String();

                    Java.Lang.Reflect.Method get = systemPropertiesClass.GetMethod("get", new global::Java.Lang.Class[] {
                        parameters.Class, parameters.Class });

                    if (get == null)
                    {
                        global::Android.Util.Log.Debug("iMESH", "SystemProperties.get method is not found");
                        return AppResources.DeviceInfo_Notsupported;// 取得不能
                    }

                    try
                    {
                        // The second argument is the default that get returns when
                        // "ro.product.swversion" is not set. A missing property therefore gives
                        // the same localized not-supported text as a failed lookup.
                        return get.Invoke(systemPropertiesClass, new global::Java.Lang.Object[] {
                            new Java.Lang.String("ro.product.swversion"),
                            new Java.Lang.String(AppResources.DeviceInfo_Notsupported)}).ToString(); //取得不能
                    }
                    catch (global::Java.Lang.Exception ex)
                    {
                        global::Android.Util.Log.Debug("iMESH", ex.Message);
                        return AppResources.DeviceInfo_Notsupported; //取得不能
                    }
                }
                catch (global::Java.Lang.Exception e4)
                {
                    global::Android.Util.Log.Debug("iMESH", e4.Message);
                    return AppResources.DeviceInfo_Notsupported;  //取得不能
                }
            }
            catch (global::Java.Lang.Exception e3)
            {
                global::Android.Util.Log.Debug("iMESH", e3.Message);
                return AppResources.DeviceInfo_Notsupported; //取得不能
            }
        }

        public bool IsSppDeviceSupported => true;

        public BatteryProtectionMode BatteryProtection => GetBatteryProtection();

        /// <summary>
        /// Uses the same reflective lookup as GetFirmVersion on "persist.sys.bpmode".
        /// (BatteryProtectionMode)(-1) is the "could not read" value in every fallback path.
        /// </summary>
        private BatteryProtectionMode GetBatteryProtection()
        {
            try
            {
                global::Java.Lang.Class systemPropertiesClass = Class.ForName("android.os.SystemProperties");

                try
                {
                    global::Java.Lang.String parameters = new Java.Lang.String();

                    Java.Lang.Reflect.Method get = systemPropertiesClass.GetMethod("get", new global::Java.Lang.Class[] {
                        parameters.Class, parameters.Class });

                    if (get == null)
                    {
                        global::Android.Util.Log.Debug("iMESH", "SystemProperties.get method is not found");
                        return (BatteryProtectionMode)(-1);// 取得不能
                    }

                    try
                    {
                        // The "-1" default makes an unset property parse to -1, the same value the
                        // catch blocks return. A stored "2", for example, is cast to
                        // BatteryProtectionMode 2.
                        return (BatteryProtectionMode)int.Parse(get.Invoke(systemPropertiesClass, new global::Java.Lang.Object[] {
                            new Java.Lang.String("persist.sys.bpmode"),
                            new Java.Lang.String("-1")}).ToString());
                    }
                    catch (global::Java.Lang.Exception ex)
                    {
                        global::Android.Util.Log.Debug("iMESH", ex.Message);
                        return (BatteryProtectionMode)(-1); //取得不能
                    }
                }
                catch (global::Java.Lang.Exception e4)
                {
                    global::Android.Util.Log.Debug("iMESH", e4.Message);
                    return (BatteryProtectionMode)(-1);  //取得不能
                }
            }
            catch (global::Java.Lang.Exception e3)
            {
                global::Android.Util.Log.Debug("iMESH", e3.Message);
                return (BatteryProtectionMode)(-1); //取得不能
            }
        }

        public int ScreenOffTimeoutMs => GetScreenOffTimeout();

        private int GetScreenOffTimeout()
        {
            // Passes the call to AndroidSystemSetting. The result is in milliseconds, as the
            // property name says.
            return AndroidSystemSetting.GetScreenOffTimeout();
        }

        public string AppVersion
        {
            get
            {
                // Needs Platform.CurrentActivity to be set, since its PackageManager and
                // PackageName are used to find this app's package info.
                var context = Platform.CurrentActivity;
                // Flags 0 asks for basic package info only. VersionName is the version string
                // declared for the app.
                return context
                    .PackageManager
                    .GetPackageInfo(context.PackageName, 0).VersionName;
            }
        }

        /// <summary>
        /// Always -1, the same "not available" value that GetBatteryProtection uses.
        /// </summary>
        public UsbPowerMode UsbPowerMode => (UsbPowerMode)(-1);

        public bool IsWakeOnKeyEnabled => false;

        /// <summary>
        /// Fixed at IM550 on every device, unlike the property tests above, which check DeviceName.
        /// </summary>
        public Models Model => Models.IM550;

        /// <summary>
        /// Reading or writing this property always throws NotSupportedException, so callers must
        /// not use it on this platform.
        /// </summary>
        public int DisplaySize { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
    }
}
