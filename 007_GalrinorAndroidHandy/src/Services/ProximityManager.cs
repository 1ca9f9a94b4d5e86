/*
 * Watches the proximity sensor and, on each change between near and far, turns the screen off and
 * sends call audio to the earpiece, or turns the screen back on and uses the speaker. Enable
 * registers a private listener on the first proximity sensor and Disable unregisters it, with the
 * sensor manager and listener kept in shared static fields. The listener acts only on transitions
 * and relies on WakeLockManager to control the screen.
 */
using Android.Content;
using Android.Hardware;
using Android.OS;
using Android.Runtime;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using System;
using Plugin.Galrinor;
using Galrinor.Shared;
using Galrinor.Droid;
namespace Galrinor.Android.Handy.Services
{
    public class ProximityManager
    {
        static SensorManager _sensorManager;
        static ProximityEventListener _listener;

        public static void Enable()
        {
            var context = global::Android.App.Application.Context;
            _sensorManager = (SensorManager)context.GetSystemService(Context.SensorService);

            // Only the first proximity sensor in the list is used; when the list is null or empty,
            // no listener is registered.
            var _sensor = _sensorManager.GetSensorList(SensorType.Proximity);   //ここでnullが返される場合がある
            if (_sensor != null && _sensor.Count > 0)
            {
                var proximity = _sensor[0];
                _listener = new ProximityEventListener();
                _sensorManager.RegisterListener(_listener, proximity, SensorDelay.Normal);
            }

            // Lists every sensor on the device to the console; this has no effect on registration.
            var deviceSensors = _sensorManager.GetSensorList(SensorType.All);
            if (deviceSensors != null)
            {
                foreach (var deviceSensor in deviceSensors)
                {
                    Console.WriteLine($"GetSensorList Type:{deviceSensor.StringType} Name:{deviceSensor.Name} Vender:{deviceSensor.Vendor}");
                }
            }


        }


        public static void Disable()
        {
            // Unregisters whichever listener the most recent Enable call stored.
            _sensorManager.UnregisterListener(_listener);

        }


        /// <summary>
        /// Derives from Java.Lang.Object so the Android sensor framework can call it back through
        /// ISensorEventListener.
        /// </summary>
        private class ProximityEventListener : Java.Lang.Object, ISensorEventListener
        {

            // 近接しているかどうか
            bool _near = false;

            // 精度が変わったときのイベント
            public void OnAccuracyChanged(Sensor sensor, [GeneratedEnum] SensorStatus accuracy)
            {
            }

            // センサが値を変えたときのイベント
            public void OnSensorChanged(SensorEvent evt)
            {

                //デバッグ用、近接センサーを使用していない機種でも処理を追えるように
                Console.WriteLine($"OnSensorChanged :{evt?.Values[0]} / {evt?.Sensor?.MaximumRange}");

                //デバイスの近接センサーによって制御を変える
                //  Galaxy   0       / 8
                //  Pixel    0       / 5
                //  OPPO     超遠/遠 / 5

                var nearSensor = evt.Values[0] < evt.Sensor.MaximumRange;


                // A reading below the sensor's maximum range counts as near: a Pixel reading 0
                // with maximum 5 is near, while 5 is far. XOR with _near is true only when the
                // state changed, and _near starts false, so a first reading that is already far
                // does nothing.
                if (nearSensor ^ _near)
                {


                    if (nearSensor)
                    {
                        try
                        {
                            //近接センサー状態ではWakeLockを取得して画面をOFFにする。
                            WakeLockManager.GetWakeLockProximity();

                            //AudioManagerで設定する
                            Global.UserAgent.OutAudioDeviceType = OutAudioDeviceType.BuiltinEarpiece;

                            //使用する録音デバイスをSource.VoiceCommunicationにする
                            var deviceInfo = DependencyService.Get<IDeviceInfo>();

                            // Near: the proximity wake lock turns the screen off, output goes to
                            // the earpiece and recording uses the VoiceCommunication source.
                            Global.UserAgent.AudioEffect.Record.AudioSource = global::Android.Media.AudioSource.VoiceCommunication;
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex);
                        }


                    }
                    else
                    {
                        try
                        {
                            //画面OFFを解除する
                            WakeLockManager.Release();

                            //AudioManagerで設定する
                            Global.UserAgent.OutAudioDeviceType = OutAudioDeviceType.BuiltinSpeaker;

                            //使用する録音デバイスをSource.Micにする

                            var deviceInfo = DependencyService.Get<IDeviceInfo>();

                            // Far: the wake lock is released, and output and recording return to
                            // the speaker and the microphone.
                            Global.UserAgent.AudioEffect.Record.AudioSource = global::Android.Media.AudioSource.Mic;
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex);
                        }


                    }


                    // _near is updated even when the try block threw, so a failed switch is not
                    // retried until the next opposite transition.
                    _near = nearSensor;


                }


            }
        }


    }
}
