/*
 * Shows an integer stepper made of a minus button, a framed value label and a plus button, laid
 * out horizontally in a StackLayout inside this Grid. Each button press adds or subtracts
 * Increment, clamps the result to Minimum and Maximum, stores it in the two-way bindable IntValue,
 * and marks the control as selected. The label is bound to IntValue, so it redraws whenever the
 * property changes. Selection switches the inner frame and the label between normal and highlight
 * colours and raises Selected. Dispose only unhooks the Focused handler.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Galrinor.Controls
{
	// 数値入力用のステッパー
	// ページの幅から ButtonとEntryの幅をリサイズしない
	public class IntInputStepper : Grid, IDisposable
	{
		/// <summary>
		/// These static colours are read from the application's resources when the type is first
		/// initialised, so every key must already exist there before any stepper is built.
		/// </summary>
		static Color _highlightInputBkColor = (Color)Application.Current.Resources["BackgroundColor_Stepper_Input_Highlight"];
		static Color _normalInputBkColor = (Color)Application.Current.Resources["BackgroundColor_Stepper_Input"];

		static Color _highlightPlusBtnBkColor = (Color)Application.Current.Resources["BackgroundColor_Stepper_Plus_Button_Highlight"];
		static Color _normalPlusBtnBkColor = (Color)Application.Current.Resources["BackgroundColor_Stepper_Plus_Button"];

		static Color _highlightMinusBtnBkColor = (Color)Application.Current.Resources["BackgroundColor_Stepper_Minus_Button_Highlight"];
		static Color _normalMinusBtnBkColor = (Color)Application.Current.Resources["BackgroundColor_Stepper_Minus_Button"];

		static Color _borderColor = (Color)Application.Current.Resources["Line_Color_Stepper"];

		static Color _fontColorInput = (Color)Application.Current.Resources["Font_Color_Stepper_Input"];
		static Color _fontColorInputHighlight = (Color)Application.Current.Resources["Font_Color_Stepper_Input_Highlight"];

		static Color _fontColorPlusBtn = (Color)Application.Current.Resources["Font_Color_Stepper_PlusButton"];
		static Color _fontColorMinusBtn = (Color)Application.Current.Resources["Font_Color_Stepper_MinusButton"];

		StackLayout _layout;
		ButtonBase _plusBtn;
		ButtonBase _minusBtn;
		Label _labelValue;
		Frame _frameText;
		Frame _frameExText;

		// Label は、ユーザーが入力した値の「文字列長」で表示範囲が決まるため、
		// 制限範囲に依存して文字列長が決まってしまうため、このステッパーコントロールの
		// 最大文字数制限を持たせてしまっている。
		// こちらの値をユースケースに合わせているため、制限範囲が大きい足場ステッパーでは、
		// 以下の制限値を小さくする必要が出てくるだろう。
		const int ENTRY_MAX_DIGIT = 2;
		const int ENTRY_MAX_CHARS = 3;

		const int BORDER_LINE_WIDTH = 1;

		public static readonly BindableProperty IntValueProperty = BindableProperty.Create(
			nameof(IntValue), typeof(int), typeof(IntInputStepper),
			defaultValue: 0,
			defaultBindingMode: BindingMode.TwoWay);
		/// <summary>
		/// A binding that pushes a value calls SetValue directly, so it does not run this setter
		/// and does not select the control.
		/// </summary>
		public int IntValue
		{
			get { return (int)GetValue(IntValueProperty); }
			set
			{
				// OnSelected runs before SetValue, so Selected handlers still read the old
				// IntValue.
				if (value != IntValue)
				{
					OnSelected();
				}
				SetValue(IntValueProperty, value);
			}
		}

		// 最大値
		public int Maximum { get; set; }
		// 最小値
		public int Minimum { get; set; }
		// 増減値
		public int Increment { get; set; } = 1;

		bool _isSelectedItem = false;
		public bool IsSelectedItem
		{
			get { return _isSelectedItem; }
			set
			{
				// The control is recoloured only when the flag actually changes.
				if (_isSelectedItem != value)
				{
					_isSelectedItem = value;

					UpdaetItemSelectColor();
				}
			}
		}

		public IntInputStepper()
		{
			_minusBtn = new ButtonBase()
			{
				Text = "-",
				WidthRequest = 80,
				FontAttributes = FontAttributes.Bold,
				FontSize = (double)Application.Current.Resources["FontSize_L2"],
			};
			_plusBtn = new ButtonBase()
			{
				Text = "+",
				WidthRequest = 80,
				FontAttributes = FontAttributes.Bold,
				FontSize = (double)Application.Current.Resources["FontSize_L2"],
			};

			// 押下中に「追加」や「減少」値を繰り返し加算する場合に true
			// ("+"押下中に値を追加しつづける動作：Androidでは標準動作。iOSでは非標準のため false)
			_minusBtn.DefenceDoubleTouch = false;
			_plusBtn.DefenceDoubleTouch = false;

			_plusBtn.BackgroundColor = _normalPlusBtnBkColor;
			_minusBtn.BackgroundColor = _normalMinusBtnBkColor;
			_plusBtn.TextColor = _fontColorPlusBtn;
			_minusBtn.TextColor = _fontColorMinusBtn;
			_plusBtn.BorderColor = _borderColor;
			_minusBtn.BorderColor = _borderColor;
			_plusBtn.BorderWidth = BORDER_LINE_WIDTH;
			_minusBtn.BorderWidth = BORDER_LINE_WIDTH;

			_plusBtn.CornerRadius = 2;
			_minusBtn.CornerRadius = 2;

			_plusBtn.Clicked += PlusBtn_Clicked;
			_minusBtn.Clicked += MinusBtn_Clicked;

			_labelValue = new Label()
			{
				WidthRequest = 60,
				TextColor = _fontColorInput,

				HorizontalTextAlignment = TextAlignment.Center,
				BackgroundColor = Colors.Transparent,

				FontSize = (double)Application.Current.Resources["FontSize_M"],
			};

			_labelValue.HorizontalOptions = LayoutOptions.Center;
			_labelValue.VerticalOptions = LayoutOptions.Center;
			// With this control as the binding source, the label's text always follows IntValue.
			_labelValue.SetBinding(Label.TextProperty, new Binding(nameof(IntValue), stringFormat: "{0}", source: this));

			_frameText = new Frame
			{
				BackgroundColor = _normalInputBkColor,
				BorderColor = _normalInputBkColor,
				Margin = new Thickness(0),
				CornerRadius = 0,
				Padding = new Thickness(0)
			};
			_frameText.HorizontalOptions = LayoutOptions.Center;
			_frameText.Content = _labelValue;
			_frameText.HasShadow = false;

			// The outer frame's background is the border colour. Its padding shows that colour
			// only above and below the inner frame, which lines up with the one-unit borders of
			// the buttons.
			_frameExText = new Frame
			{
				BackgroundColor = _borderColor,
				BorderColor = _borderColor,
				Margin = new Thickness(0),
				CornerRadius = 0,

			};

			_frameExText.HorizontalOptions = LayoutOptions.Center;
			_frameExText.Content = _frameText;
			_frameExText.HasShadow = false;

			var hMargin = 0;
			var vMargin = BORDER_LINE_WIDTH;

			_frameExText.Padding = new Thickness(hMargin, vMargin, hMargin, vMargin);

			_layout = new StackLayout
			{
				// orientationを、HorizonalOption.CenterExpandで中央寄せしているため
				// orientation.Horizonalにしていると、横方向へのLayoutOption設定は無視されてしまう
				// orientation.Verticalの方で、横方向のLayoutOPtion設定が生きている。
				// もしくは、orientation.Horizonalで、垂直方向をCenterExpandであれば、
				// 垂直方向は効いてしまい、中央に寄ったあと、押した場所で拡大してしまう
				Orientation = StackOrientation.Horizontal,

				Padding = new Thickness(0),
				HorizontalOptions = LayoutOptions.Center,

			};

			_layout.Children.Add(_minusBtn);
			_layout.Children.Add(_frameExText);
			_layout.Children.Add(_plusBtn);

			// 親のコントローラ自体に、高さ制限を与えてはならない。
			// 表示されない場合がある。
			// (今回の場合は「親のView→本コントローラ」 の順でTableViewセルにあり、
			// 　親→本コントローラの各コントロールでの高さ制限設定が、内部は制約として生きてこない現象が発生）
			Children.Add(_layout);

			// This centres the whole control inside its parent.
			HorizontalOptions = LayoutOptions.Center;

			Focused += IntInputStepper_Focused;
		}

		public void Dispose()
		{
			// イベントの呼び出し時の登録解除
			Focused -= IntInputStepper_Focused;
		}

		private void IntInputStepper_Focused(object sender, FocusEventArgs e)
		{
			OnSelected();
		}

		public event EventHandler Selected;
		/// <summary>
		/// Selected is raised on every call, even when the control is already selected. The colours
		/// change only on the first call.
		/// </summary>
		public void OnSelected()
		{
			IsSelectedItem = true;

			Selected?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// This clears the highlight without raising any event.
		/// </summary>
		public void OnLeaveSelect()
		{
			IsSelectedItem = false;
		}

		/// <summary>
		/// The inner frame's border is given the same colour as its background, so no separate edge
		/// is visible.
		/// </summary>
		void UpdaetItemSelectColor()
		{
			var bkColor = IsSelectedItem ? _highlightInputBkColor : _normalInputBkColor;
			var fontColor = IsSelectedItem ? _fontColorInputHighlight : _fontColorInput;

			_frameText.BorderColor = bkColor;
			_frameText.BackgroundColor = bkColor;
			_labelValue.TextColor = fontColor;
		}

		public void MoveMinus()
		{
			// With Minimum 0, Increment 1 and IntValue 0, the value -1 is clamped back to 0.
			// Because the value does not change, the setter skips OnSelected, but the next line
			// still selects the control.
			IntValue = AdjustValueRange(IntValue - Increment);
			OnSelected();
		}

		public void MovePlus()
		{
			// With Maximum 10, Increment 3 and IntValue 9, the value 12 is clamped to 10.
			IntValue = AdjustValueRange(IntValue + Increment);
			OnSelected();
		}

		private void MinusBtn_Clicked(object sender, EventArgs e)
		{
			MoveMinus();
		}

		private void PlusBtn_Clicked(object sender, EventArgs e)
		{
			MovePlus();
		}

		// 値を上限/下限内に調整
		int AdjustValueRange(int input)
		{
			// Maximum is tested first. Minimum and Maximum both default to 0, so until they are
			// set every result is 0. For example, with Minimum 0 and Maximum 10, an input of 12
			// gives 10 and an input of -1 gives 0.
			return input > Maximum ? Maximum : input < Minimum ? Minimum : input;
		}
	}
}
