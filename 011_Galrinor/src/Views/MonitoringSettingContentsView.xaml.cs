/*
 * Builds a settings panel with two pickers, each paired with a button. The constructor sets the
 * view model and passes both pickers to it. Focus is kept on the buttons: when a picker loses
 * focus, or gets an Up or Down key, focus returns to its own button.
 */
using Galrinor.Controls;
using Galrinor.Shared;

namespace Galrinor.Views;

/// <summary>
/// 「見守り設定」詳細メニュー
/// </summary>
public partial class MonitoringSettingContentsView : ContentViewBase, IFocusController, IKeyEventHandler
{

	/// <summary>
	/// コンストラクタ
	/// </summary>
	public MonitoringSettingContentsView()
	{
		InitializeComponent();
		// コントロールにModelを設定
		BindingContext = new MonitoringSettingContentsViewModel();

		// コントロールに直接依存した処理はここで定義する
		this.ViewModel.PkrMonitorMode = pkrMonitorMode;
		pkrMonitorMode.Unfocused += this.PkrMonitorMode_Unfocused;
		this.ViewModel.PkrMonitorTime = pkrMonitorTime;
		pkrMonitorTime.Unfocused += this.PkrMonitorTime_Unfocused;
	}

	/// <summary>
	/// Modelを取得
	/// </summary>
	public MonitoringSettingContentsViewModel ViewModel
	{
		// Yields null if BindingContext is later set to an object of another type, because the
		// cast uses as.
		get { return this.BindingContext as MonitoringSettingContentsViewModel; }
	}

	/// <summary>
	/// フォーカス可能なViewを配列で返す
	/// ※上から順にフォーカスがあたるように定義すること
	/// </summary>
	/// <returns></returns>
	public View[] GetFocasables()
	{
		// Only the two buttons are listed, so the pickers never appear in this focus order.
		return new View[] { this.btnMonitorMode, this.btnMonitorTime, };
	}

	/// <summary>
	/// UnfocusedEventArgs イベントハンドラ
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	private void PkrMonitorMode_Unfocused(object sender, FocusEventArgs e)
	{
		this.btnMonitorMode.Focus();
	}
	/// <summary>
	/// UnfocusedEventArgs イベントハンドラ
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	private void PkrMonitorTime_Unfocused(object sender, FocusEventArgs e)
	{
		this.btnMonitorTime.Focus();
	}

	/// <summary>
	/// キーイベントをcodeから送るメソッド
	/// </summary>
	/// <param name="keyEvent"></param>
	/// <returns></returns>
	public bool OnKeyEvent(string keyEvent)
	{
		switch (keyEvent)
		{
			// Up and Down behave the same way: either key moves focus from a focused picker to its
			// button and reports the key as handled.
			case "UpKeyDown":
				if (this.pkrMonitorMode.IsFocused)
				{
					this.btnMonitorMode.Focus();
					return true;
				}
				if (this.pkrMonitorTime.IsFocused)
				{
					this.btnMonitorTime.Focus();
					return true;
				}
				break;
			case "DownKeyDown":
				if (this.pkrMonitorMode.IsFocused)
				{
					this.btnMonitorMode.Focus();
					return true;
				}
				if (this.pkrMonitorTime.IsFocused)
				{
					this.btnMonitorTime.Focus();
					return true;
				}
				break;
		}
		// Any other key, or Up or Down with neither picker focused, returns false so the caller
		// can handle it.
		return false;
	}
}
