using Android.Content;
using Android.Media;
using Galrinor.Shared;

namespace Galrinor.Droid
{
    public static class CommonUtilExtension
    {
        extension(CommonUtil)
        {
            /// <summary>
            /// Manner mode: the ringer is silent or vibrate only, so a notification vibrates
            /// instead of sounding.
            /// </summary>
            public static bool IsManners()
            {
                var audioManager = (AudioManager)global::Android.App.Application.Context.GetSystemService(Context.AudioService);
                return audioManager.RingerMode != RingerMode.Normal;
            }
        }
    }
}
