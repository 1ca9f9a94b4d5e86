/*
 * Hosts the sound settings view and passes keyboard events on to whatever binding context it is
 * given; this class does not set that context itself.
 */
using Microsoft.Maui.Controls;
using Galrinor.Shared;

namespace Galrinor.Views;

/// <summary>
/// 音声設定コンテントビュー
/// </summary>
public partial class SoundSetting : ContentViewBase, IKeyEventHandler
{
	/// <summary>
	/// コンストラクタ
	/// </summary>
	public SoundSetting()
	{
		InitializeComponent();
	}

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
    }

	#region キーボード入力イベント通知
    /// <summary>
    /// キーボード入力イベント通知
    /// </summary>
    /// <param name="keyEvent"></param>
    /// <returns></returns>
    public bool OnKeyEvent(string keyEvent)
    {
		bool recodeEvent = false;
		
		if (BindingContext != null && BindingContext is IKeyEventHandler)
		{
            //キーボードイベントを通知
            recodeEvent = ((IKeyEventHandler)BindingContext).OnKeyEvent(keyEvent);
            if (recodeEvent == true)
            {
				return recodeEvent;
            }
        }
        return recodeEvent;
	}
    #endregion
}
