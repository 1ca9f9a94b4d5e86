/*
 * Shows Android dialogs on the current activity and turns the user's choice into a Task result.
 * Each dialog-showing method creates its own TaskCompletionSource, which is completed by button
 * handlers, a cancel listener or cancel event, and in two methods by a watcher that polls a
 * CancellationToken. Dialogs are built in one of two ways: with AlertDialog.Builder's own buttons,
 * or by inflating a layout and wiring its buttons by hand. Inflated dialogs are resized from dp to
 * pixels after being shown. The text-entry variants return the EditText contents together with the
 * pressed button. A toast wrapper, a progress-HUD wrapper around Task.WhenAny and the
 * OnCancelListerner adapter complete the type.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Widget;
using Android.Graphics;
using Galrinor.Shared.Logging;
using Microsoft.Maui.ApplicationModel;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using Microsoft.Maui.Graphics;
using Galrinor.Android.Handy;
using Galrinor.Shared.ViewHelpers;
using Application = Microsoft.Maui.Controls.Application;
using Platform = Microsoft.Maui.ApplicationModel.Platform;
using static Android.Provider.MediaStore;
using static Android.Views.View;

namespace Galrinor.Droid
{
	/// <summary>
	/// The class holds no shared state apart from the toast helper, so every call builds and tracks
	/// its own dialog and task independently.
	/// </summary>
	public class EntryAlertService : IEntryAlertService
	{
        /// <summary>
        /// Only ShowToast uses this instance, and it lives as long as the service.
        /// </summary>
        ToastService _toast = new ToastService();

        /// <summary>
        /// Passing CancellationToken.None means the overload below starts no polling watcher, so
        /// only the buttons or the cancel listener can complete the task.
        /// </summary>
        public Task<EntryAlertOKCancelResult> ShowOKCancelDialog(string title, string message, string accepte, string cancel)
        {
            return ShowOKCancelDialog(title, message, accepte, cancel, CancellationToken.None);
        }

        public Task<EntryAlertOKCancelResult> ShowOKCancelDialog(string title, string message, string accepte, string cancel, CancellationToken ct)
        {
            // The views and the builder below all use the activity that is current at call time as
            // their context.
            var activity = Platform.CurrentActivity;

            TextView alertTitle = new TextView(activity);
            alertTitle.Text = title;
            alertTitle.TextSize = 25;
            // A custom title view replaces the plain title so its size, color and padding can be
            // set; SetPadding takes raw pixels, so the padding does not scale with density.
            alertTitle.SetTextColor(global::Android.Graphics.Color.ParseColor("#44AFCC"));
            alertTitle.SetPadding(50, 30, 50, 30);

            var tcs = new TaskCompletionSource<EntryAlertOKCancelResult>();

            // The second argument is passed to the builder as a theme resource id. Both button
            // handlers call SetResult, while the cancel listener uses TrySetResult, so the
            // listener does nothing once a button has set the result.
            var builder = new AlertDialog.Builder(activity, 16974393)
            .SetCustomTitle(alertTitle)
            .SetMessage(message)
            .SetNegativeButton(cancel, (o, e) => { tcs.SetResult(new EntryAlertOKCancelResult() { PressedButtonType = PressedButton.Cancel }); })
            .SetPositiveButton(accepte, (o, e) => { tcs.SetResult(new EntryAlertOKCancelResult() { PressedButtonType = PressedButton.OK }); });

            var dialog = builder.Create();
            // A back press ends the dialog through this listener, which reports Cancel.
            dialog.SetOnCancelListener(new OnCancelListerner(tcs));
            dialog.ShowHandy();

            // A default token can never be cancelled, so the watcher is started only when a real
            // token is supplied.
            if (ct != CancellationToken.None)
            {
                // The watcher runs on a pool thread and checks every 100 ms, blocking that thread
                // between checks, until the token fires or the dialog stops showing.
                Task.Factory.StartNew(() =>
                {
                    while (true)
                    {
                        try
                        {
                            ct.ThrowIfCancellationRequested();

                            // If the dialog closes before the token fires, TrySetResult reports
                            // Cancel; it does nothing if a button or the cancel listener already
                            // set the result.
                            if (!dialog.IsShowing)
                            {
                                tcs.TrySetResult(new EntryAlertOKCancelResult() { PressedButtonType = PressedButton.Cancel });
                                break;
                            }
                        }
                        catch (OperationCanceledException ex)
                        {
                            // When the token fires, the dialog is dismissed and the task is
                            // faulted with the OperationCanceledException. The task therefore ends
                            // Faulted rather than Canceled, and awaiting it rethrows that
                            // exception.
                            dialog.Dismiss();
                            tcs.SetException(ex);
                            break;
                        }

                        Task.Delay(100).Wait();
                    }
                });
            }

            return tcs.Task;
        }

        /// <summary>
        /// Untitled variant built from OkCancelDialogLayout. Buttons inside a custom view do not
        /// close the dialog by themselves, so each handler sets the result and then calls Dismiss.
        /// </summary>
        public Task<EntryAlertOKCancelResult> ShowOKCancelDialog2(string message, string accepte, string cancel)
        {
            var activity = Platform.CurrentActivity;

            var tcs = new TaskCompletionSource<EntryAlertOKCancelResult>();

            var builder = new AlertDialog.Builder(activity);
            var dialog = builder.Create();
            var view = activity.LayoutInflater.Inflate(Galrinor.Droid.Resource.Layout.OkCancelDialogLayout, null);
            dialog.SetView(view);
            // An outside touch cancels the dialog, and the listener attached below turns that into
            // a Cancel result.
            dialog.SetCanceledOnTouchOutside(true);

			var lblMsg = view.FindViewById<TextView>(Galrinor.Droid.Resource.Id.lblMessage);
			lblMsg.Text = message;

			// Cancel ボタン
			var cancelButton = view.FindViewById<Button>(Galrinor.Droid.Resource.Id.btnCancel);
			cancelButton.Text = cancel;
			cancelButton.Click += (e, f) =>
			{
				tcs.SetResult(new EntryAlertOKCancelResult() { PressedButtonType = PressedButton.Cancel });
				dialog.Dismiss();
			};

            // フォーカスの変更時にドラフト画像を差し替える
            cancelButton.SetBackgroundResource(Galrinor.Droid.Resource.Layout.rounded_button);
            // The starting background is set before the handler is attached, so the unfocused look
            // is already in place before any focus event arrives.
            cancelButton.FocusChange += (sender, e) =>
            {
                Button b = (Button)sender;

                if (e.HasFocus)
                {
                    b.SetBackgroundResource(Galrinor.Droid.Resource.Layout.rounded_button2);
                }
                else
                {
                    // original
                    b.SetBackgroundResource(Galrinor.Droid.Resource.Layout.rounded_button);
                }
            };

			// OK ボタン
			var okButton = view.FindViewById<Button>(Galrinor.Droid.Resource.Id.btnOK);
            okButton.Text = accepte;
			// Dismiss does not raise the cancel callback, so after OK is pressed the listener does
			// not try to set a second result.
			okButton.Click += (e, f) =>
			{
				tcs.SetResult(new EntryAlertOKCancelResult() { PressedButtonType = PressedButton.OK });
				dialog.Dismiss();
			};

            // フォーカスの変更時にドラフト画像を差し替える
            okButton.SetBackgroundResource(Galrinor.Droid.Resource.Layout.rounded_button);
            okButton.FocusChange += (sender, e) =>
            {
                Button b = (Button)sender;

                if (e.HasFocus)
                {
                    b.SetBackgroundResource(Galrinor.Droid.Resource.Layout.rounded_button2);
                }
                else
                {
                    // original
                    b.SetBackgroundResource(Galrinor.Droid.Resource.Layout.rounded_button);
                }
            };

            dialog.SetOnCancelListener(new OnCancelListerner(tcs));

            dialog.ShowHandy();

            // サイズ調整
            var width = 300;
            var height = 230;
            float density = global::Android.App.Application.Context.Resources.DisplayMetrics.Density;
            // Converts dp to pixels by adding 0.5 and truncating, which rounds to the nearest
            // pixel. At density 2.0, 300 becomes 600.5 and then 600, and 230 becomes 460. At
            // density 1.5, 300 becomes 450 and 230 becomes 345.5, truncated to 345.
            width = (int)((width * density) + 0.5f);
            height = (int)((height * density) + 0.5f);
            // The window gets this fixed pixel size whatever the message length, and the size is
            // applied after the dialog has been shown.
            dialog.Window.SetLayout(width, height);

            return tcs.Task;
		}

        /// <summary>
        /// Reuses the OK/Cancel layout but shows only a Cancel button. The task ends with Cancel
        /// from the button or the listener, or faults when the token fires.
        /// </summary>
        public Task<EntryAlertOKCancelResult> ShowCancelDialog(string message, string cancel, CancellationToken ct)
        {
            var activity = Platform.CurrentActivity;

            var tcs = new TaskCompletionSource<EntryAlertOKCancelResult>();

            var builder = new AlertDialog.Builder(activity);
            var dialog = builder.Create();
            var view = activity.LayoutInflater.Inflate(Galrinor.Droid.Resource.Layout.OkCancelDialogLayout, null);
            dialog.SetView(view);
            dialog.SetCanceledOnTouchOutside(true);

            var lblMsg = view.FindViewById<TextView>(Galrinor.Droid.Resource.Id.lblMessage);
            lblMsg.Text = message;

            // Cancel ボタン
            var cancelButton = view.FindViewById<Button>(Galrinor.Droid.Resource.Id.btnCancel);
            cancelButton.Text = cancel;
            cancelButton.Click += (e, f) =>
            {
                tcs.SetResult(new EntryAlertOKCancelResult() { PressedButtonType = PressedButton.Cancel });
                dialog.Dismiss();
            };

            // フォーカスの変更時にドラフト画像を差し替える
            cancelButton.SetBackgroundResource(Galrinor.Droid.Resource.Layout.rounded_button);
            cancelButton.FocusChange += (sender, e) =>
            {
                Button b = (Button)sender;

                if (e.HasFocus)
                {
                    b.SetBackgroundResource(Galrinor.Droid.Resource.Layout.rounded_button2);
                }
                else
                {
                    // original
                    b.SetBackgroundResource(Galrinor.Droid.Resource.Layout.rounded_button);
                }
            };

            var okButton = view.FindViewById<Button>(Galrinor.Droid.Resource.Id.btnOK);
            // Gone, unlike Invisible, also removes the hidden OK button from the layout, so it
            // takes no space.
            okButton.Visibility = ViewStates.Gone;

            dialog.SetOnCancelListener(new OnCancelListerner(tcs));

            dialog.ShowHandy();

            // サイズ調整
            var width = 300;
            var height = 230;
            float density = global::Android.App.Application.Context.Resources.DisplayMetrics.Density;
            width = (int)((width * density) + 0.5f);
            height = (int)((height * density) + 0.5f);
            // Same dp-to-pixel rounding and fixed 300 x 230 dp size as ShowOKCancelDialog2.
            dialog.Window.SetLayout(width, height);

            // Unlike ShowOKCancelDialog, this watcher only checks the token and stops once the
            // dialog has closed. Closing the dialog is reported through the cancel listener instead.
            if (ct != CancellationToken.None)
            {
                Task.Factory.StartNew(() =>
                {
                    while (true)
                    {
                        try
                        {
                            ct.ThrowIfCancellationRequested();

                            if (!dialog.IsShowing)
                            {
                                break;
                            }
                        }
                        catch (OperationCanceledException ex)
                        {
                            dialog.Dismiss();
                            tcs.SetException(ex);
                            break;
                        }

                        Task.Delay(100).Wait();
                    }
                });
            }

            return tcs.Task;
        }

        /// <summary>
        /// Titled variant built from OkCancelTitleDialogLayout. Back press and outside touch are
        /// both disabled, and no cancel listener is attached, so the task completes only through a
        /// button. A null label hides its button, so at least one label must be non-null for the
        /// task to be able to finish.
        /// </summary>
        public Task<EntryAlertOKCancelResult> ShowOKCancelTitleDialog(string title, string message, string accepte, string cancel)
		{
            var activity = Platform.CurrentActivity;
            var tcs = new TaskCompletionSource<EntryAlertOKCancelResult>();

            // Density is read once here and captured by the posted sizing action below.
            float scale = global::Android.App.Application.Context.Resources.DisplayMetrics.Density;

            var builder = new AlertDialog.Builder(activity);
            var dialog = builder.Create();
            var view = activity.LayoutInflater.Inflate(Galrinor.Droid.Resource.Layout.OkCancelTitleDialogLayout, null);
            dialog.SetView(view);
            dialog.SetCanceledOnTouchOutside(false);
            dialog.SetCancelable(false);

            var lblTitle = view.FindViewById<TextView>(Galrinor.Droid.Resource.Id.lblTitle);
            lblTitle.Text = title;

            var lblMsg = view.FindViewById<TextView>(Galrinor.Droid.Resource.Id.lblMessage);
            lblMsg.Text = message;

            // Cancel ボタン
            var cancelButton = view.FindViewById<Button>(Galrinor.Droid.Resource.Id.btnCancel);

            // A null cancel label hides the button and attaches no click or focus handler to it.
            if (cancel != null)
            {
                cancelButton.Text = cancel;
                cancelButton.Click += (e, f) =>
                {
                    tcs.SetResult(new EntryAlertOKCancelResult() { PressedButtonType = PressedButton.Cancel });
                    dialog.Dismiss();
                };

                // フォーカスの変更時にドラフト画像を差し替える
                cancelButton.SetBackgroundResource(Galrinor.Droid.Resource.Layout.rounded_button);
                cancelButton.FocusChange += (sender, e) =>
                {
                    Button b = (Button)sender;

                    if (e.HasFocus)
                    {
                        b.SetBackgroundResource(Galrinor.Droid.Resource.Layout.rounded_button2);
                    }
                    else
                    {
                        // original
                        b.SetBackgroundResource(Galrinor.Droid.Resource.Layout.rounded_button);
                    }
                };

            }
            else
            {
                cancelButton.Visibility = ViewStates.Gone;
            }

            // OK ボタン
            var okButton = view.FindViewById<Button>(Galrinor.Droid.Resource.Id.btnOK);

            // Same rule for OK: a null label hides the button and leaves it unwired.
            if (accepte != null)
            {
                okButton.Text = accepte;
                okButton.Click += (e, f) =>
                {
                    tcs.SetResult(new EntryAlertOKCancelResult() { PressedButtonType = PressedButton.OK });
                    dialog.Dismiss();
                };

                // フォーカスの変更時にドラフト画像を差し替える
                okButton.SetBackgroundResource(Galrinor.Droid.Resource.Layout.rounded_button);
                okButton.FocusChange += (sender, e) =>
                {
                    Button b = (Button)sender;

                    if (e.HasFocus)
                    {
                        b.SetBackgroundResource(Galrinor.Droid.Resource.Layout.rounded_button2);
                    }
                    else
                    {
                        // original
                        b.SetBackgroundResource(Galrinor.Droid.Resource.Layout.rounded_button);
                    }
                };
            }
            else
            {
                okButton.Visibility = ViewStates.Gone;
            }

            dialog.ShowHandy();

            // Post queues the sizing to run later on the UI thread, after ShowHandy, so
            // lblMsg.Height is read at that later point rather than during setup.
            lblMsg.Post(new System.Action(() =>
                {
                    // サイズ調整
                    var width = 300;
                    var height = 215;
                    width = (int)((width * scale) + 0.5f);
                    height = (int)((height * scale) + 0.5f);
                    // The height grows with the message label. At density 2.0, 215 dp becomes
                    // 430.5 and then 430 pixels; a label 120 pixels high makes the window 550
                    // pixels tall.
                    height = height + lblMsg.Height;
                    dialog.Window.SetLayout(width, height);
                }));

            return tcs.Task;
        }

		/// <summary>
		/// Builder-based prompt with an EditText as the dialog view. Both buttons and the cancel
		/// event return the field's text at that moment, together with the pressed button. With the
		/// default arguments the field is plain, multi-line and empty.
		/// </summary>
		public Task<EntryAlertTextResult> ShowTextDialog(string title, string message, string accepte, string cancel, bool isPassword = false, string defaultText = "",bool isMultiLine=true)
		{
			var activity = Platform.CurrentActivity;

			TextView alertTitle = new TextView(activity);
			alertTitle.Text = title;
			alertTitle.TextSize = 25;
			alertTitle.SetTextColor(global::Android.Graphics.Color.ParseColor("#44AFCC"));
			alertTitle.SetPadding(50, 30, 50, 30);
            
			EditText editText = new EditText(activity);

			if (isPassword)
			{
				// Password mode replaces the field's input type so the typed characters are
				// masked.
				editText.InputType = InputTypes.ClassText | InputTypes.TextVariationPassword;
			}
			editText.SetTextColor(global::Android.Graphics.Color.ParseColor("#000000"));
			// defaultText must not be null, because its Length is used just below to place the
			// caret after the preset text.
			editText.SetText(defaultText, TextView.BufferType.Editable);

            if(!isMultiLine)
            {
                // The field is multi-line unless isMultiLine is false.
                editText.SetSingleLine();
            }

			// 入力欄に初期値を設定した時、入力欄にキャレットがあるため、キャレットを末尾に移動させる
			editText.SetSelection(defaultText.Length);

			TaskCompletionSource<EntryAlertTextResult> tcs = new TaskCompletionSource<EntryAlertTextResult>();

			var builder = new AlertDialog.Builder(activity, 16974393)
				.SetCustomTitle(alertTitle)
				.SetMessage(message)
				.SetView(editText)
				.SetNegativeButton(cancel, (o, e) => { tcs.SetResult(new EntryAlertTextResult() { PressedButtonType = PressedButton.Cancel, Text = editText.Text }); })
				.SetPositiveButton(accepte, (o, e) => { tcs.SetResult(new EntryAlertTextResult() { PressedButtonType = PressedButton.OK, Text = editText.Text }); });

			AlertDialog dialog = builder.Create();
			// A back press fires CancelEvent, which uses TrySetResult, so a cancel that arrives
			// after a button has completed the task is ignored.
			dialog.CancelEvent += (o, e) => { tcs.TrySetResult(new EntryAlertTextResult() { PressedButtonType = PressedButton.Cancel, Text = editText.Text }); };
            dialog.ShowHandy();

			return tcs.Task;
		}

		/// <summary>
		/// 登録番号入力ダイアログ
		/// </summary>
		/// <param name="message"></param>
		/// <param name="accepte"></param>
		/// <param name="digit"></param>
		/// <returns></returns>
		public Task<EntryAlertTextResult> ShowTextDialog2(string message, string accepte, int digit)
		{
			// Has only an OK button. Cancel can be reported only when an outside touch or back
			// press fires the cancel event below, and both results carry the field's current text.
			var activity = Platform.CurrentActivity;

			var tcs = new TaskCompletionSource<EntryAlertTextResult>();

			var builder = new AlertDialog.Builder(activity);
			var dialog = builder.Create();
			var view = activity.LayoutInflater.Inflate(Galrinor.Droid.Resource.Layout.TextDialogLayout, null);
			dialog.SetView(view);
			// Closing by an outside touch here is reported as Cancel through the cancel event
			// attached below.
			dialog.SetCanceledOnTouchOutside(true);

			var lblMsg = view.FindViewById<TextView>(Galrinor.Droid.Resource.Id.lblMessage);
			lblMsg.Text = message;

			// 下ボーダー色変更
			var editText = view.FindViewById<EditText>(Galrinor.Droid.Resource.Id.editText);
			// The SrcAtop filter keeps the shape of the field's background drawable but paints it
			// in the given color.
			editText.Background.SetColorFilter(Microsoft.Maui.Graphics.Color.FromArgb("#20ADDE").ToAndroid(), PorterDuff.Mode.SrcAtop);

			// 最大文字数を制限
			editText.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(digit) });

			// Because of the length filter above, input is limited to digit characters; with digit
			// 4, a fifth typed character is rejected.
			dialog.CancelEvent += (o, e) => { tcs.TrySetResult(new EntryAlertTextResult() { PressedButtonType = PressedButton.Cancel, Text = editText.Text }); };

			// OK ボタン
			var okButton = view.FindViewById<Button>(Galrinor.Droid.Resource.Id.btnOK);
			okButton.Text = accepte;
			okButton.Click += (e, f) =>
			{
				tcs.SetResult(new EntryAlertTextResult() { PressedButtonType = PressedButton.OK, Text = editText.Text });
				dialog.Dismiss();
			};

            // フォーカスの変更時にドラフト画像を差し替える
            okButton.SetBackgroundResource(Galrinor.Droid.Resource.Layout.rounded_button);
    		// As with the other buttons, the background switches between the two resources as
    		// focus enters and leaves.
    		okButton.FocusChange += (sender, e) =>
    		{
    			Button b = (Button)sender;

    			if (e.HasFocus)
    			{
    				b.SetBackgroundResource(Galrinor.Droid.Resource.Layout.rounded_button2);
    			}
    			else
    			{
    				// original
    				b.SetBackgroundResource(Galrinor.Droid.Resource.Layout.rounded_button);
    			}
    		};

			dialog.ShowHandy();

			// サイズ調整
			var width = 300;
			// Same 300 x 230 dp sizing as the other inflated dialogs.
			var height = 230;
			float density = global::Android.App.Application.Context.Resources.DisplayMetrics.Density;
			width = (int)((width * density) + 0.5f);
			height = (int)((height * density) + 0.5f);
			dialog.Window.SetLayout(width, height);

			return tcs.Task;
		}

		/// <summary>
		/// Builder-based prompt in which the message becomes the dialog title and the hint shows
		/// while the field is empty. As in ShowTextDialog, defaultText must not be null.
		/// </summary>
		public Task<EntryAlertTextResult> ShowTextDialog3(string message, string ok, string cancel, string defaultText = "", string textHint = "")
		{
			var activity = Platform.CurrentActivity;

			TaskCompletionSource<EntryAlertTextResult> tcs = new TaskCompletionSource<EntryAlertTextResult>();

			EditText editText = new EditText(activity);

			// SetWidth takes pixels, so this width does not scale with screen density.
			editText.SetWidth(480);
			editText.SetTextColor(Colors.Black.ToAndroid());
			editText.SetText(defaultText, TextView.BufferType.Editable);
			// 入力欄に初期値を設定した時、入力欄にキャレットがあるため、キャレットを末尾に移動させる
			editText.SetSelection(defaultText.Length);
			editText.SetHintTextColor(Colors.DarkGray.ToAndroid());
			editText.Hint = textHint;

			var builder = new AlertDialog.Builder(activity, 16974393).
						  SetTitle(message).
						  SetView(editText).
						  SetNegativeButton(cancel, (o, e) => { tcs.SetResult(new EntryAlertTextResult() { PressedButtonType = PressedButton.Cancel, Text = editText.Text }); }).
						  SetPositiveButton(ok, (o, e) => { tcs.SetResult(new EntryAlertTextResult() { PressedButtonType = PressedButton.OK, Text = editText.Text }); });

			var dialog = builder.Create();
			// The cancel event returns Cancel with the current text, and is ignored if a button
			// has already set the result.
			dialog.CancelEvent += (o, e) => { tcs.TrySetResult(new EntryAlertTextResult() { PressedButtonType = PressedButton.Cancel, Text = editText.Text }); };
			dialog.ShowHandy();

			return tcs.Task;
		}

		/// <summary>
		/// The arguments passed to the toast service are fixed, so isSmapho does not change the
		/// call.
		/// </summary>
		public void ShowToast(string message,bool isSmapho)
        {
            _toast.ShowToast(message, false, true);
        }

        /// <summary>
        /// Shows the progress HUD, waits for whichever task finishes first, and hides the HUD in
        /// the finally block even if that task threw.
        /// </summary>
        public async Task WaitTaskAny(Task task1, Task task2, bool showProgress = true)
        {
            if (showProgress)
                Microsoft.Maui.Controls.DependencyService.Get<IHUDProvider>().ShowProgress();
            
            try
            {
                // WhenAny returns the first finished task without throwing; awaiting that task
                // again rethrows its exception or cancellation. The other task keeps running and
                // is not observed. Because of ConfigureAwait(false), the finally block may run off
                // the original context.
                await await Task.WhenAny(task1, task2).ConfigureAwait(false);
            }
            finally
            {
                if (showProgress)
                    Microsoft.Maui.Controls.DependencyService.Get<IHUDProvider>().Dismiss();
            }
        }

		/// <summary>
		/// Always throws NotSupportedException, and no dialog is shown.
		/// </summary>
		public Task<EntryAlertOKCancelResult> ShowOKDialog(string title, string message, string accepte)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Adapts Android's cancel callback to a task. It derives from Java.Lang.Object so it can
		/// be handed to the Java dialog as a listener.
		/// </summary>
		public class OnCancelListerner : Java.Lang.Object, IDialogInterfaceOnCancelListener
		{
			TaskCompletionSource<EntryAlertOKCancelResult> _tcs;

			public OnCancelListerner(TaskCompletionSource<EntryAlertOKCancelResult> tcs)
			{
				_tcs = tcs;
			}

			public void OnCancel(IDialogInterface dialog)
			{
				// TrySetResult turns a repeated cancel, or a cancel after a button has set the
				// result, into a no-op.
				_tcs.TrySetResult(new EntryAlertOKCancelResult { PressedButtonType = PressedButton.Cancel });
			}
		}
    }
}
