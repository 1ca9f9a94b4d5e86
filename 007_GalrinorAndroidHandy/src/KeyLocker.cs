/*
 * Decides whether a hardware key event should be swallowed, using a process-wide lock flag, a
 * driving-mode setting and the configured lock type. IsIgnore is the single entry point. Outside
 * exclusive mode, a fresh key press releases an active lock or driving mode and every key passes.
 * In exclusive mode, a long press (repeat count above zero) on Pound toggles the lock and on Star
 * toggles driving mode, and a shared long-press flag makes each hold act once until the key comes
 * up. While locked, the lock type chooses which keys are blocked, and Switch and IgnoreMessage
 * give vibration and toast feedback.
 */
using Android.Views;
using AndroidX.Lifecycle;
using Plugin.Galrinor;
using System;
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;
using Galrinor.Shared.Resx;



namespace Galrinor.Android.Handy {

	/// <summary>
	/// キーロックの判定
	/// </summary>
	public class KeyLocker {

		/// <summary>
		/// キーロック中か
		/// </summary>
		private static bool _inLock = false;

		/// <summary>
		/// 長押し中か
		/// </summary>
		private static bool _inLongPressing = false;

		/// <summary>
		/// トースト
		/// </summary>
		private static ToastService _toast = new ToastService();


		/// <summary>
		/// キーロック判定ユーティリティ
		/// </summary>
		private static KeyLocker _keyLocker = null;


		/// <summary>
		/// 排他用オブジェクト
		/// </summary>
		private static object _keyLockObject = new object();


		/// <summary>
		/// キーロック判定ユーティリティの取得
		/// </summary>
		public static KeyLocker GetKeyLocker() {

			// 無ければ生成して返す
			if (_keyLocker == null) {
				// Created lazily on first use; the constructor is private, so this is the only
				// instance Switch and IgnoreMessage run on.
				_keyLocker = new KeyLocker();
			}
			return _keyLocker;
		}


		/// <summary>
		/// キーロック判定ユーティリティ生成
		/// </summary>
		private KeyLocker() { }


		/// <summary>
		/// ボタン制限判定
		/// </summary>
		public static bool IsIgnore(Keycode key, KeyEventActions act, int rep = 0, bool withmsg = true) {

			// The lock covers only the mode and toggle handling; the lock-type checks after this
			// block read _inLock outside it.
			lock (_keyLockObject) {

				// ロック状態・ドライブモードの解除処理・・・常時自動ロックを使用している場合は自動ロック設定保存時に処理される
				if (!Settings.IsExclusiveMode()) {

					// キーロック解除中
					if (_inLock && (act == KeyEventActions.Down) && rep == 0) {

						// ロック切替・メッセージは表示しない（IsProtectCoreBackgroundで表示しているため）
						GetKeyLocker().Switch(false);
					}

					// 画面がOnになった
					if (Settings.DrivingModeOn && (act == KeyEventActions.Down) && (rep == 0)) {

						// ドライブ解除
						Settings.DrivingModeOn = false;
						// Passes the now-false flag, so the notification reports driving mode as
						// off.
						KeyLockUtility.DrivingMode(Settings.DrivingModeOn);
					}

					// 止めない
					return false;
				}

				// 切替ボタンは止めない・・・切替にIgnoreを返すと切替できないため
				if (key == Keycode.Pound) {

					// 画面が点いているときのキーロック
					if ((rep > 0) && (!_inLongPressing)) {

						// 長押し開始
						_inLongPressing = true;

						// ロック切替
						GetKeyLocker().Switch(withmsg);

						// Ignore
						return true;

					} else if (act == KeyEventActions.Up) {

						// 長押し終了
						_inLongPressing = false;
					}
				}

				// ドライブモード
				if (Settings.AdminSettings.FunctionRestrictions.DrivingMode && (key == Keycode.Star)) {

					// Shares _inLongPressing with the Pound branch, so while one key is held,
					// repeats of the other do not toggle anything until an Up clears the flag.
					if ((rep > 0) && (!_inLongPressing)) {

						// 長押し開始
						_inLongPressing = true;

						// モードを切り替える
						Settings.DrivingModeOn = !Settings.DrivingModeOn;

						// 通知
						KeyLockUtility.DrivingMode(Settings.DrivingModeOn);

						// 止める（＝決定ボタンを抑止する）
						return true;

					} else if (act == KeyEventActions.Up) {

						// 長押し終了
						_inLongPressing = false;
					}
				}
			}

			// ロックしてないなら止めない
			if (!_inLock) {

				// 止めない
				return false;
			}

			// 音量上下は無視されない
			if ((key == Keycode.VolumeUp) || (key == Keycode.VolumeDown)) {

				// Volume keys pass even while locked, before the lock type is looked at.
				return false;
			}

			// キーロック判定・一部機能を停止する・・・PMの操作
			if (Settings.KeyLockType == KeyLockUtility.KeyLockType.All) {

				// 発着信不可
				if (((int)key == 285) || (key == Keycode.Headsethook) || ((int)key == 295)) {

					// PTT通話中はキーロックしない
					if (Global.UserAgent != null) {

						// In All mode the call keys pass only during an engaged PTT talk;
						// otherwise they fall through and are blocked like any other key, whereas
						// ExcludingPtt always lets them pass.
						if (Global.UserAgent.TalkStatus == GalrinorTalkStatus.Engaged) {

							// 無視判定：しない
							return false;
						}
					}
				}

				// 止める場合
				if (withmsg && (act == KeyEventActions.Down) && (rep == 0) && (key != Keycode.Pound)) {

					// メッセージ表示
					GetKeyLocker().IgnoreMessage();
				}

				// 無視判定：する
				return true;
			}

			// フル機能を停止する
			if (Settings.KeyLockType == KeyLockUtility.KeyLockType.ExcludingPtt) {

				// 発着信不可
				if (((int)key == 285) || (key == Keycode.Headsethook) || ((int)key == 295)) {

					// 無視判定：しない
					return false;
				}

				// 止める場合
				if (withmsg && (act == KeyEventActions.Down) && (rep == 0) && (key != Keycode.Pound)) {

					// メッセージ表示
					GetKeyLocker().IgnoreMessage();
				}

				// 無視判定：する
				return true;
			}

			// 止めない
			return false;
		}


		/// <summary>
		/// ロック切替
		/// </summary>
		private void Switch(bool withmsg) {

			// 何もしない
			if ((Settings.KeyLockType == KeyLockUtility.KeyLockType.Off) && !_inLock) {

				// With lock type Off an unlocked device stays unlocked, but an existing lock can
				// still be released.
				return;
			}

			// ロック状態を反転させる
			_inLock = !_inLock;

			// 振動なしでもロック解除はバイブレータで知らせたいので、メッセージ無しのパターンもある
			try {

				// ロック状態
				if (_inLock) VivrationUtility.GetVivrator().StartOnce(VivrationUtility.Pattern.Type5);

				// ロック解除状態
				else VivrationUtility.GetVivrator().StartOnce(VivrationUtility.Pattern.Type4);

			} catch {

				// 何もしない
			}

			// The exclusive-mode-off path in IsIgnore passes false, so there only the vibration
			// signals the unlock.
			if (withmsg) {

				try {

					// The toast is posted to the UI dispatcher; _inLock is read when the action
					// runs, so another toggle before then changes which text appears.
					Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(() => {
						try {

							// A null resource string becomes empty, and cancelView true replaces
							// any toast still on screen.
							_toast.ShowToast((_inLock ? AppResources.KeyLockSetting_Switch_Keylock_On : AppResources.KeyLockSetting_Switch_Keylock_Off) ?? "", true, true);

						} catch {
						}
					});

				} catch {

					// 何もしない
				}
			}

			// Reports the new state on every toggle, whether or not a message was shown.
			KeyLockUtility.KeyLoked(_inLock);
		}


		/// <summary>
		/// ロック中であることのメッセージ
		/// </summary>
		private void IgnoreMessage() {

			Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch( () => {
				try {

					// cancelView false leaves an already visible lock message in place on older
					// Android versions, so repeated blocked presses don't restart the toast.
					_toast.ShowToast(AppResources.KeyLockSetting_InKeylock, true, false);

				} catch (Exception) {

					// 何もしない
				}
			});
		}
	}
}
