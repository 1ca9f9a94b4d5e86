/*
 * Shows one toast at a time over the current MAUI activity and keeps the last one so it can be
 * cancelled or left on screen. With cancelView, any previous toast is cancelled. Otherwise, below
 * API 30, a toast whose view is still shown makes the call return without showing anything. Unless
 * defaultView is set, the toast is centred, and below API 30 it is recoloured to black text on
 * white.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.Lifecycle;
using Toast = Android.Widget.Toast;



namespace Galrinor.Android.Handy {
	/// <summary>
	/// 画面固定表示のトースト
	/// </summary>
	public class ToastService {

		/// <summary>
		/// 現在表示中のToast
		/// </summary>
		private Toast _toast;


		/// <summary>
		/// Toastを表示する
		/// </summary>
		public void ShowToast(string message, bool defaultView = false, bool cancelView = true) {

			// カレントアクティビティ
			var currentActivity = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity;
			// With no activity, or one that is finishing, nothing is shown and _toast keeps its
			// old value.
			if ((currentActivity == null) || currentActivity.IsFinishing) {

				return;
			}

			// 長さ
			ToastLength length = ToastLength.Short;

			try {

				// 表示中かもしれないので取り消し
				if (cancelView) {

					_toast?.Cancel();

				} else {

					// API30以降はToast表示中はキューに入るだけなので表示優先される
					if ((int)global::Android.OS.Build.VERSION.SdkInt < 30) {

						if ((_toast != null) && (_toast.View != null) && _toast.View.IsShown) {

							return;
						}
					}
				}

				// 生成
				_toast = Toast.MakeText(currentActivity, message, length);

				if (!defaultView) {

					// 画面の真ん中に表示する
					_toast.SetGravity(GravityFlags.Center, 0, 0);

					// 黒塗り問題対策
					if ((int)global::Android.OS.Build.VERSION.SdkInt < 30) {

						// Only TextViews that are direct children of the toast's view get black
						// text; deeper children keep their colours.
						var view = _toast.View;
						view.SetBackgroundColor(Color.White);

						if (view is ViewGroup viewGroup) {

							for (int i = 0; i < viewGroup.ChildCount; i++) {

								var child = viewGroup.GetChildAt(i);

								if (child is TextView textView) {

									textView.SetTextColor(Color.Black);
								}
							}
						}
					}
				}

				// 表示
				_toast.Show();

			} catch {

				// 何もしない
			}
		}
	}
}
