/*
 * Base activity that shows a countdown dialog over the lock screen and runs ExecAfterCountDown
 * when the timer ends or the positive button is pressed. OnCreate takes a wake lock and builds the
 * dialog from the protected req fields, which subclasses set before calling base.OnCreate. It then
 * starts a timer whose ticks rewrite the message and whose finish dismisses the dialog. Dismissing
 * the dialog cancels the timer and, by default, finishes the task. OnDestroy tears down the
 * dialog, the timer and the wake lock.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using KeyEvent = Android.Views.KeyEvent;
using Android.Views.Animations;
using Plugin.XamarinUtil.Logging;
using System;
using System.Collections.Generic;
using Galrinor.Android.Handy;
using Galrinor.Android.Handy.Services;
using Galrinor.Shared;
using Galrinor.Shared.Resx;

namespace Galrinor.Android.Handy
{
    public abstract class CountDownActivity : Activity
    {
        protected string reqDisplay = AppResources.CountDown_Title;
        protected string reqPositiveButtonText = AppResources.CountDown_JustNow;
        protected string reqNegativeButtonText = AppResources.CountDown_Cancel;
        /// <summary>
        /// A format string with {0} for the remaining seconds. It is empty here, so the dialog
        /// shows no text unless a subclass sets it first.
        /// </summary>
        protected string reqMessage = string.Empty;
        /// <summary>
        /// Countdown length in seconds; it is multiplied by 1000 for the timer.
        /// </summary>
        protected int reqTimer = 30;
        protected bool reqShowCountdown = true;
        /// <summary>
        /// When false, dismissing the dialog cancels the timer but leaves the activity open.
        /// </summary>
        protected bool isFinishOnDismiss = true;
        AlertDialog alertDialog;
        DialogCountDownTimer countDownTimer;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // WakeLock用等のために定期的に呼だして貰う前提にして安全対策しておく
            WakeLockManager.GetWakeLock(60 * 3 * 1000);

            // The Type_3 layout uses a different cancel label. This check runs before the dialog
            // is built, so the new label takes effect.
            if (ViewSettings.Layout == GalrinorViewLayouts.Type_3)
            {
                reqNegativeButtonText = AppResources.CountDown_Cancel_Half;
            }
            base.OnCreate(savedInstanceState);
            // Lets the activity show, and dismiss the keyguard, while the device is locked.
            this.Window.AddFlags(WindowManagerFlags.ShowWhenLocked | WindowManagerFlags.DismissKeyguard);

            
            // The default of 30 seconds gives 30,000 ms with a tick every 1,000 ms. The timer
            // exists before the dialog because the dismiss callback cancels it.
            countDownTimer = new DialogCountDownTimer(reqTimer * 1000, 1000);

            alertDialog = new AlertDialog.Builder(this, 16974393)
                .SetTitle(reqDisplay)
                .SetMessage(string.Format(reqMessage, reqTimer))
                .SetPositiveButton(reqPositiveButtonText, (sender, e) =>
                {
                    // Runs the action at once. The dialog then closes and its dismiss listener
                    // cancels the timer, which keeps the finish handler from running the action
                    // again.
                    ExecAfterCountDown();
                })
                .SetNegativeButton(reqNegativeButtonText, (EventHandler<DialogClickEventArgs>)null)
                .SetOnDismissListener(new DialogDismissListner((object sender, EventArgs e) =>
                {
                    // The IsFinishing guard leaves an activity that is already closing alone.
                    if (!IsFinishing)
                    {
                        countDownTimer.Cancel();
                        if (isFinishOnDismiss)
                        {
                            FinishAndRemoveTask();
                        }
                    }
                }))
                .SetOnKeyListener(new AlertDialogOnKeyListener())
                .Create();
            
            // With reqShowCountdown false, the dialog stays hidden, but the timer still runs and
            // the action still fires at the end.
            if (reqShowCountdown)
            {
                try
                {
                    alertDialog.ShowHandy();
                }
                catch(Exception ex) 
                {
                    System.Console.WriteLine(ex.ToString());
                }
            }

            // カウントダウン終了時
            countDownTimer.finish += (object sender, EventArgs e) =>
            {
                // Closes the dialog before running the action. Its dismiss listener then cancels
                // the already finished timer and, by default, finishes the task.
                alertDialog.Dismiss();
                ExecAfterCountDown();
            };
            // カウントダウン秒単位ごと処理
            countDownTimer.tick += (object sender, EventArgs e) =>
            {
                // Integer division floors the remaining time, so 29,950 ms shows as 29.
                alertDialog.SetMessage(string.Format(reqMessage, ((DialogCountDownTimer.TickEventArgs)e).millisUntilFinished / 1000));
            };

            // カウントダウンタイマー開始
            countDownTimer.Start();
        }

        protected override void OnDestroy()
        {
            // Releases everything OnCreate created, including the wake lock it took.
            alertDialog?.Dismiss();
            countDownTimer?.Cancel();
            alertDialog?.Dispose();
            countDownTimer?.Dispose();
            WakeLockManager.Release();
            
            base.OnDestroy();
        }

        /// <summary>
        /// D-pad centre, left and right keep the dialog's normal handling. Any other key event
        /// closes the dialog and is consumed.
        /// </summary>
        public class AlertDialogOnKeyListener : Java.Lang.Object, IDialogInterfaceOnKeyListener
        {
            private static readonly HashSet<Keycode> _disabledKeyCodes = new HashSet<Keycode>()
            {
                Keycode.DpadCenter, // 決定
                Keycode.DpadLeft,
                Keycode.DpadRight
            };

            public bool OnKey(IDialogInterface dialog, Keycode keyCode, KeyEvent e)
            {
                // セレクターキー入力の時はキャンセルにしない
                if (_disabledKeyCodes.Contains(keyCode))
                {
                    return false;
                }

                // 任意のキー入力でキャンセル
                dialog.Dismiss();

                return true;
            }
        }
        abstract protected void ExecAfterCountDown();



        #region Dialog用処理

        /// <summary>
        /// ダイアログが閉じた時のリスナー
        /// </summary>
        class DialogDismissListner : Java.Lang.Object, IDialogInterfaceOnDismissListener
        {
            public delegate void DismissHandler(object sender, EventArgs e);
            public event DismissHandler dismiss;
            /// <summary>
            /// Wraps a managed callback in a Java listener object so it can be passed to
            /// SetOnDismissListener.
            /// </summary>
            public DialogDismissListner(DismissHandler dismiss)
            {
                this.dismiss = dismiss;
            }

            public void OnDismiss(IDialogInterface dialog)
            {
                dismiss?.Invoke(this, null);
            }
        }

        /// <summary>
        /// カウントダウンタイマー
        /// </summary>
        class DialogCountDownTimer : CountDownTimer
        {
            public delegate void FinishHandler(object sender, EventArgs e);
            public event FinishHandler finish;
            // OnTickの場合は、これを使用してください
            // window screenを使用もしくはUIのダイアログのみを動かしUI以外の大きな処理を入れない
            public delegate void TickHandler(object sender, EventArgs e);
            public event TickHandler tick;
            /// <summary>
            /// Forwards the Java timer callbacks to the finish and tick events. TickEventArgs
            /// carries the milliseconds left.
            /// </summary>
            public DialogCountDownTimer(long millisInFuture, long countDownInterval) : base(millisInFuture, countDownInterval)
            {
            }

            public override void OnFinish()
            {
                finish?.Invoke(this, null);
            }

            public override void OnTick(long millisUntilFinished)
            {
                tick?.Invoke(this, new TickEventArgs(millisUntilFinished));
            }

            public class TickEventArgs : EventArgs
            {
                public long millisUntilFinished { get; set; }
                public TickEventArgs(long millisUntilFinished)
                {
                    this.millisUntilFinished = millisUntilFinished;
                }
            }
        }

        #endregion
    }
}
