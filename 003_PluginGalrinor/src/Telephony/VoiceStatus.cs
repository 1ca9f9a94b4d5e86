/*
 * Phone line states: idle, off-hook and ringing.
 */
using Android.Content;
using Android.Media;
using Android.Telephony;

namespace Plugin.Galrinor.Telephony
{
    public enum VoiceStatus
    {
        Idle,
        Offhook,
        Ringing,
    }
}
