/*
 * Checks and requests Android runtime permissions for location, microphone, camera, external
 * storage and phone state against the current activity. Below API 23, every check returns true.
 * When a permission is not granted, the location method blocks until a result message arrives. The
 * other methods send the request and return false at once, so callers must ask again after the
 * user answers. Bluetooth is reported as allowed without any check.
 */
using Android;
using Android.App;
using Android.Content.PM;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Android.Provider;

namespace Galrinor.Droid
{
    /// <summary>
    /// Android用　権限処理
    /// </summary>
    public class PermissionService : Galrinor.Shared.IPermissionService
    {
        /// <summary>
        /// Only reports the current state and never asks the user.
        /// </summary>
        public bool CheckLocationPermission()
        {
            var activity = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity;
            if ((int)global::Android.OS.Build.VERSION.SdkInt >= 23)
            {
                if (activity.CheckSelfPermission(global::Android.Manifest.Permission.AccessFineLocation)
                    == Permission.Granted)
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
            return false;
        }

        public bool AllowedLocationPermission()
        {
            var activity = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity;
            if ((int)global::Android.OS.Build.VERSION.SdkInt >= 23)
            {
                if (activity.CheckSelfPermission(global::Android.Manifest.Permission.AccessFineLocation)
                    == Permission.Granted)
                {
                    return true;
                }
            }
            else
            {
                return true;
            }

            // 一般権限を要求
            ActivityCompat.RequestPermissions(
                    activity, new string[] { global::Android.Manifest.Permission.AccessFineLocation }, 1);

            // The outcome is expected as a GPSPermission message. Its handler sets both flags and
            // then unsubscribes, so it runs once.
            bool isSelect = false;
            bool ret = false;
            MessagingCenter.Subscribe<Galrinor.Shared.PermissionRequestResult>(this, "GPSPermission",
                message =>
                {
                    if (message.Result)
                    {
                        ret = true;
                    }
                    else
                    {
                        ret = false;
                    }
                    isSelect = true;
                    MessagingCenter.Unsubscribe<Galrinor.Shared.PermissionRequestResult>(this, "GPSPermission");
                });

            // There is no timeout: this blocks the calling thread, polling every 500 ms, until the
            // handler has set isSelect.
            while (isSelect == false)
            {
                System.Threading.Tasks.Task.Delay(500).Wait();
            }

            return ret;
        }

        /// <summary>
        /// Request code 2 identifies this request in the activity's permission result. Location
        /// uses 1, camera 3, storage 4 and phone 5.
        /// </summary>
        public bool AllowedMicrophonePermission()
        {
            var activity = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity;
            if ((int)global::Android.OS.Build.VERSION.SdkInt >= 23)
            {
                if (activity.CheckSelfPermission(global::Android.Manifest.Permission.RecordAudio)
                    == Permission.Granted)
                {
                    return true;
                }
            }
            else
            {
                return true;
            }

            // 一般権限を要求
            ActivityCompat.RequestPermissions(
                    activity, new string[] { global::Android.Manifest.Permission.RecordAudio }, 2);

            // False here only means the request was sent; a grant shows up on a later call.
            return false;
        }

        public bool AllowedCameraPermission()
        {
            var activity = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity;
            if ((int)global::Android.OS.Build.VERSION.SdkInt >= 23)
            {
                if (activity.CheckSelfPermission(global::Android.Manifest.Permission.Camera)
                    == Permission.Granted)
                {
                    return true;
                }
            }
            else
            {
                return true;
            }

            // 一般権限を要求
            ActivityCompat.RequestPermissions(
                    activity, new string[] { global::Android.Manifest.Permission.Camera }, 3);

            return false;
        }

        public bool AllowedReadExternalStoragePermission()
        {
            var activity = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity;
            if ((int)global::Android.OS.Build.VERSION.SdkInt >= 23)
            {
                if (activity.CheckSelfPermission(global::Android.Manifest.Permission.ReadExternalStorage)
                    == Permission.Granted)
                {
                    return true;
                }
            }
            else
            {
                return true;
            }

            // 一般権限を要求
            ActivityCompat.RequestPermissions(
                    activity, new string[] { global::Android.Manifest.Permission.ReadExternalStorage }, 4);

            return false;
        }

        public bool AllowedPhonePermission()
        {
            var activity = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity;
            if ((int)global::Android.OS.Build.VERSION.SdkInt >= 23)
            {
                if (activity.CheckSelfPermission(global::Android.Manifest.Permission.ReadPhoneState)
                    == Permission.Granted)
                {
                    return true;
                }
            }
            else
            {
                return true;
            }

            // 一般権限を要求
            ActivityCompat.RequestPermissions(
                    activity, new string[] { global::Android.Manifest.Permission.ReadPhoneState }, 5);

            return false;
        }

        /// <summary>
        /// Always true, with no check or request.
        /// </summary>
        public bool AllowedBluetoothPermission() 
        {
            return true;
        }

    }
}
