/*
 * Shows chat alerts as a dialog over a translucent, single-instance activity, even when the screen
 * is locked. The launching intent's extras become the arguments of an AlertDialogFragment, which
 * reads "title", "body", "channelId" and "pendingIntent" from them. Later launches reach
 * OnNewIntent on the same instance, and each one shows another dialog. Static lifecycle counters
 * let other code ask whether the activity is currently visible. The fragment's Open button posts
 * the chat through MessagingCenter when the app is usable, and otherwise fires the supplied
 * pending intent.
 */
using Android.App;
using AndroidX.Fragment.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using KeyEvent = Android.Views.KeyEvent;
using Plugin.MLoca;
using System;
using Android.Widget;
using Microsoft.Maui.Controls;
using Android.Content;
using Galrinor.Android.Handy;
using Galrinor.Shared;
using Plugin.XamarinUtil.Logging;
using Galrinor.Shared.Data.Local;
using Galrinor.Android.Handy.Services;
using static Galrinor.Shared.Global;
using Application = Android.App.Application;

namespace Galrinor.Droid
{
    [Activity(
            Name = "jp.renvero.imesh.type.m.AlertDialogActivity",
            LaunchMode = LaunchMode.SingleInstance, Theme = "@style/Theme.Translucent",
            Exported = false)]
    public class AlertDialogActivity : FragmentActivity
    {
        /// <summary>
        /// These counters are static, so every instance and the fragment share them. They only ever
        /// increase.
        /// </summary>
        static int resumed;
        static int paused;
        static int started;
        static int stopped;
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            if (Intent == null)
            {
                return;
            }

            // These flags let the dialog appear above the lock screen.
            Window.AddFlags(WindowManagerFlags.ShowWhenLocked | WindowManagerFlags.DismissKeyguard);
            ShowAlertDialog(Intent.Extras);
        }

        /// <summary>
        /// With SingleInstance launch mode, later launches arrive here, and the new extras come
        /// from this parameter, not from Activity.Intent.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            if (intent == null)
            {
                return;
            }
            ShowAlertDialog(intent.Extras);
        }

        protected override void OnStart()
        {
            base.OnStart();
            ++started;
        }

        protected override void OnResume()
        {
            base.OnResume();
            ++resumed;
        }

        protected override void OnPause()
        {
            base.OnPause();
            ++paused;
        }

        protected override void OnStop()
        {
            base.OnStop();
            ++stopped;
        }

        /// <summary>
        /// Reports true only while the activity sits between OnResume and OnPause and between
        /// OnStart and OnStop. For example, start and resume give 1&gt;0 and 1&gt;0, so true; a
        /// following pause makes resumed equal paused, so false.
        /// </summary>
        public static bool IsActivityInForeground()
        {
            return resumed > paused && started > stopped;
        }

        private void ShowAlertDialog(Bundle extra)
        {
            if (extra == null)
            {
                return;
            }

            var fragment = new AlertDialogFragment();
            // The whole extras bundle becomes the fragment's arguments, and OnCreateDialog reads
            // its keys from there.
            fragment.Arguments = extra;

            try
            {
                // Any exception from Show is discarded, so in that case no dialog appears and
                // nothing is logged.
                fragment.Show(FragmentManager, "alert_dialog");
            }
            catch { }
        }
    }

    public class AlertDialogFragment : global::Android.App.DialogFragment
    {
        public override Dialog OnCreateDialog(Bundle bundle)
        {
            // A null or empty "body" falls back to the no-contents resource text.
            var dialog = new global::Android.App.AlertDialog.Builder(Activity, 16974393)
                .SetTitle(Arguments.GetString("title"))
                .SetIcon(_Microsoft.Android.Resource.Designer.Resource.Drawable.app_icon)
                .SetMessage(String.IsNullOrEmpty(Arguments.GetString("body")) ? Shared.Resx.AppResources.ChatNotification_Message_Nocontents : Arguments.GetString("body"))
                .SetPositiveButton(Shared.Resx.AppResources.ChatNotification_Btn_Open, (senderAlert, args) =>
                {
                    // A current count of zero means the media semaphore is held. The shared
                    // cancellation source is then cancelled, and a failure to cancel is only
                    // logged.
                    if (MediaSemaphoreSlim.CurrentCount == 0)
                    {
                        try
                        {
                            MediaCts?.Cancel();
                        }
                        catch (Exception ex)
                        {
                            EventLogger.LogError("iMESH", ex.Message, ex, false);
                        }
                    }

                    var pendingIntent = (PendingIntent)Arguments.Get("pendingIntent");
                    // && binds tighter than ||, so exclusive mode alone is enough to take the
                    // in-app path. Otherwise MainActivity must be running and the app must be in
                    // the foreground.
                    if (Settings.IsExclusiveMode() ||
                        MainActivity.GetCurrent().IsRunning() && MainActivity.IsApplicationInForeground())
                    {
                        // Only ChannelId is filled in. Subscribers to "Chat" receive just the
                        // channel to open.
                        var message = new ChatMessage();
                        message.ChannelId = Arguments.GetString("channelId");

                        try
                        {
                            MessagingCenter.Send(message, "Chat");
                        }
                        catch (Exception ex)
                        {
                            EventLogger.LogError("iMESH", "MessagingCenter.Send(Chat) Failed.", ex, false);
                        }
                    }
                    else
                    {
                        // Outside the in-app case the supplied pending intent is sent, so the
                        // caller decides what gets opened.
                        pendingIntent.Send();
                    }
                })
                .SetNegativeButton(Shared.Resx.AppResources.ChatNotification_Btn_Close, (senderAlert, args) =>
                {
                })
                .SetOnKeyListener(new AlertDialogOnKeyListener())
                .Create();

            dialog.ShowHandy();

            // Widens the dialog to 95% of the display width and keeps its height. For example,
            // 1080 px becomes 1026 px after truncation.
            dialog.Window.SetLayout((int)(Application.Context.Resources.DisplayMetrics.WidthPixels * 0.95), dialog.Window.Attributes.Height);
            return dialog;
        }

        public override void OnStop()
        {
            base.OnStop();
            // When the NotScreenOnAtIncoming setting is on and the host activity is not in the
            // foreground, the host is left open. In every other case, stopping the dialog finishes
            // the host activity.
            if (Settings.NotScreenOnAtIncoming && !AlertDialogActivity.IsActivityInForeground())
                return;

            Activity.Finish();
        }

        public class AlertDialogOnKeyListener : Java.Lang.Object, IDialogInterfaceOnKeyListener
        {
            /// <summary>
            /// The three D-pad keys return false so the dialog's normal handling runs. Any other
            /// key cancels the dialog and consumes the event, and since key-down arrives first, a
            /// single press is enough.
            /// </summary>
            public bool OnKey(IDialogInterface dialog, Keycode keyCode, KeyEvent e)
            {
                // Do nothing on these...
                if (keyCode == Keycode.DpadCenter || keyCode == Keycode.DpadLeft || keyCode == Keycode.DpadRight)
                    return false;

                // ...but cancel all others
                dialog.Cancel();
                return true;
            }
        }
    }
}
