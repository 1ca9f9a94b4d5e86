/*
 * Shows an incoming-call prompt over the lock screen, built from the title and body extras of the
 * launching intent. Each intent that arrives gives its extras to a fresh IncomingDialogFragment.
 * The fragment builds an accept/reject AlertDialog, starts the ringtone and subscribes to the user
 * agent's call events. A static _dialog holds the newest dialog while each fragment keeps its own
 * in _ownDialog, so a fragment replaced by a newer one tears down without stopping the ringtone or
 * rejecting. A prompt closed without an answer rejects the call.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Media;
using Android.OS;
using Android.Views;
using KeyEvent = Android.Views.KeyEvent;
using AndroidX.Fragment.App;
using Microsoft.Maui.Controls;
using Plugin.Galrinor;
using Plugin.Galrinor.Models;
using Galrinor.Shared;
using Galrinor.Shared.Resx;
using DialogFragment = Android.App.DialogFragment;

namespace Galrinor.Droid
{

    [Activity(Name = "jp.renvero.imesh.type.m.IncomingDialogActivity",
		LaunchMode = LaunchMode.SingleInstance, Theme = "@style/Theme.Translucent", Exported = false)]
	public class IncomingDialogActivity : FragmentActivity
	{
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			if (this.Intent == null)
			{
				return;         // ダイアログを終了する。
			}

			this.Window.AddFlags(
				WindowManagerFlags.ShowWhenLocked |         // ロック画面の上に表示可能にする
				WindowManagerFlags.DismissKeyguard          // キーガードを解除する
			);

			ShowIncomingDialog(this.Intent.Extras);
		}

		protected override void OnNewIntent(Intent intent)
		{
			if (intent == null)
			{
				return;         // ダイアログを終了する。
			}

			// A later call reaching this single-instance activity lands here and opens another
			// fragment with the new extras.
			ShowIncomingDialog(intent.Extras);
		}

		protected override void OnStop()
		{
			base.OnStop();
		}

		private void ShowIncomingDialog(Bundle extra)
		{
			if (extra == null)
			{
				return;
			}

			IncomingDialogFragment alert = new IncomingDialogFragment();
			alert.Arguments = extra;

			try
			{
				alert.Show(this.FragmentManager, "incoming_dialog");
			}
			catch
			{
				; // すでに表示されていたら、何もしない。
			}
		}
	}

	public class IncomingDialogFragment : DialogFragment
	{
		// ダイアログ画面
		private static AlertDialog _dialog = null;
		/// <summary>
		/// Static, so it is shared with whichever fragment is current; OnCreateDialog resets it for
		/// each new prompt.
		/// </summary>
		private static bool _answered = false;
		/// <summary>
		/// This fragment's own dialog; when it differs from _dialog, a newer fragment has taken
		/// over.
		/// </summary>
		private AlertDialog _ownDialog = null;

		public override Dialog OnCreateDialog(Bundle bundle)
		{
			// Only one prompt stays up, because the previous fragment's dialog is cancelled before
			// this one replaces it.
			if (_dialog != null)
			{
				_dialog.Cancel();
				_dialog.Dispose();
				_dialog = null;
			}
			_answered = false;

			AlertDialog.Builder builder = new AlertDialog.Builder(this.Activity, 16974393);
			builder.SetTitle(this.Arguments.GetString("title"));
			builder.SetIcon(Resource.Drawable.app_icon);
			builder.SetMessage(this.Arguments.GetString("body"));
			builder.SetPositiveButton(AppResources.IncomingDialog_Btn_AcceptIncoming, (senderAlert, args) =>
			{
				AcceptCall();
			});
			builder.SetNegativeButton(AppResources.IncomingDialog_Btn_RejectIncoming, (senderAlert, args) =>
			{
				RejectCall();
			});

			builder.SetOnKeyListener(new AlertDialogOnKeyListener());

			// Subscribed per fragment and removed in Close, including when the fragment has been
			// superseded.
			Global.UserAgent.CallIncoming += UserAgent_CallIncoming;
			Global.UserAgent.TalkingEnded += UserAgent_TalkingEnded;

			_dialog = builder.Create();
			_ownDialog = _dialog;
			_dialog.GetButton((int)DialogButtonType.Positive)?.RequestFocus();

			// 着信音、バイブレーションを鳴らし続ける
			DependencyService.Get<IRingtoneService>().Play();

			return _dialog;
		}

		public override void OnDismiss(IDialogInterface dialog)
		{
			base.OnDismiss(dialog);
			// A superseded fragment leaves the ringtone alone, since it now belongs to the newer
			// prompt.
			if (!Superseded())
			{
				DependencyService.Get<IRingtoneService>().Stop();
			}
			// Close can run twice, here and from OnStop. On the second run _answered is already
			// true and _dialog is null, so the call is not rejected a second time.
			Close();
		}

		public override void OnStop()
		{
			base.OnStop();
			if (!Superseded())
			{
				DependencyService.Get<IRingtoneService>().Stop();
			}
			Close();
		}

		private void AcceptCall()
		{
			try
			{
				DependencyService.Get<IRingtoneService>().Stop();
				// If stopping the ringtone throws, the accept is skipped along with it.
				try
				{
					Galrinor.Shared.Global.UserAgent.AcceptIncomingCall();

					try
					{
						Console.WriteLine("ScreenTranslation ShowTalkingPage from AcceptCall");
						Screens.ScreenTranslation.ShowTalkingPage();
					}
					catch (Exception e)
					{
						Plugin.XamarinUtil.Logging.EventLogger.LogError("iMESH", "ScreenTranslation.ShowTalkingPageに失敗しました。", e);
					}
				}
				catch (Exception e)
				{
					Plugin.XamarinUtil.Logging.EventLogger.LogError("iMESH", "UserAgent.AcceptIncomingCallに失敗しました。", e);
				}
			}
			catch (Exception e)
			{
				Plugin.XamarinUtil.Logging.EventLogger.LogError("iMESH", "RingtoneService.Stopに失敗しました。", e);
			}

			// Set even when the nested calls failed, so Close does not also reject this call.
			_answered = true;
		}

		private void RejectCall()
		{
			try
			{
				DependencyService.Get<IRingtoneService>().Stop();
				try
				{
					Galrinor.Shared.Global.UserAgent.EndTalk(false);
				}
				catch (Exception e)
				{
					Plugin.XamarinUtil.Logging.EventLogger.LogError("iMESH", "UserAgent.EndTalkに失敗しました。", e);
				}
			}
			catch (Exception e)
			{
				Plugin.XamarinUtil.Logging.EventLogger.LogError("iMESH", "RingtoneService.Stopに失敗しました。", e);
			}

			_answered = true;
		}

		private bool Superseded()
		{
			// Example: when fragment A's dialog is replaced by B's, _dialog holds B's dialog and
			// A's check is true. After B's Close nulls _dialog, the check is false for every
			// fragment.
			return _ownDialog != null && _dialog != null && _ownDialog != _dialog;
		}

		private void Close()
		{
			if (Superseded())
			{
				Global.UserAgent.CallIncoming -= UserAgent_CallIncoming;
				Global.UserAgent.TalkingEnded -= UserAgent_TalkingEnded;
				return;
			}

			if (!_answered)
			{
				RejectCall();       // 反応なしの場合は、拒否とみなす。
			}

			Global.UserAgent.CallIncoming -= UserAgent_CallIncoming;
			Global.UserAgent.TalkingEnded -= UserAgent_TalkingEnded;

			if (_dialog != null)
			{
				_dialog.Cancel();
				_dialog.Dispose();
				_dialog = null;
			}

			// アクティビティを終了する
			try
			{
				this.Activity.Finish();
			}
			catch
			{
				; // すでに削除されている場合は、何もしない。
			}
		}

		/// <summary>
		/// Only a new incoming call from a handy-mode peer closes this prompt. Since no button was
		/// pressed, Close then calls RejectCall.
		/// </summary>
		private void UserAgent_CallIncoming(object sender, CallIncomingEventArgs e)
		{
			// 別の相手からの着呼があったら、自分の着呼画面を閉じる
			if (e.Peer.Mode == TsuuwaModes.handy)
			{
				// 着信音、バイブレーションを消す。
				DependencyService.Get<IRingtoneService>().Stop();

				Close();
			}
		}

		/// <summary>
		/// Any ended talk closes the prompt, with the same reject-if-unanswered step in Close.
		/// </summary>
		private void UserAgent_TalkingEnded(object sender, TalkEndEventArgs e)
		{
			// 着信音、バイブレーションを消す。
			DependencyService.Get<IRingtoneService>().Stop();

			Close();
		}


		public class AlertDialogOnKeyListener : Java.Lang.Object, IDialogInterfaceOnKeyListener
		{
			public bool OnKey(IDialogInterface dialog, Keycode keyCode, KeyEvent e)
			{
				// D-pad and volume keys return false, so the dialog's normal focus, click and
				// volume handling still runs for them.
				if (keyCode == Keycode.DpadCenter
					|| keyCode == Keycode.DpadLeft
					|| keyCode == Keycode.DpadRight
					|| keyCode == Keycode.VolumeUp
					|| keyCode == Keycode.VolumeDown
					|| keyCode == Keycode.VolumeMute
				)
				{
					return false;
				}

				// 応答
				if ((e.Action == KeyEventActions.Down && keyCode == Keycode.Refresh) || keyCode == Keycode.Call)
				{
					// Refresh answers on key-down only, while Call answers on any action. Both go
					// through the positive button's click handler, which the static _dialog makes
					// reachable from this nested class.
					if (_dialog != null)
					{
						_dialog.GetButton((int)DialogButtonType.Positive)?.CallOnClick();
					}
				}

				// 拒否
				if (e.Action == KeyEventActions.Down && (keyCode == Keycode.Endcall || keyCode == Keycode.Back))
				{
					if (_dialog != null)
					{
						_dialog.GetButton((int)DialogButtonType.Negative)?.CallOnClick();
					}
				}

				return true;        // ここでイベント処理終了
			}
		}
	}
}
