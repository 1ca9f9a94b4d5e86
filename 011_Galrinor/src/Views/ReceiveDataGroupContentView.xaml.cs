/*
 * Lists data groups for the given configuration name, held in a view model that becomes the
 * binding context. The list scrolls to the model's selected item at start and to its focused item
 * whenever that changes. Taps run the tapped row's command, and key events go to the model when it
 * handles keys. InitializeComponent must run before the binding context is set, so listView exists
 * for the subscription and the first scroll.
 */
using Microsoft.Maui.Controls;
using System.Collections.Generic;
using Galrinor.Shared;

namespace Galrinor.Views;

//001002 ログイン後に自動選択されたグループがグループ設定の画面に反映されない不具合の修正.

public partial class ReceiveDataGroupContentView : ContentViewBase, IKeyEventHandler
{
	public ReceiveDataGroupContentView(string configName, IEnumerable<DataGroupSet> dataNames)
	{
		InitializeComponent();
		BindingContext = new ReceiveDataGroupContentViewModel(configName, dataNames);

		listView.ItemTapped += ListView_ItemTapped;

		var vm = (ReceiveDataGroupContentViewModel)BindingContext;
		if (vm.SelectedItem != null)
		{
			// Centres the preselected group without animation when the view first appears.
			this.listView.ScrollTo(vm.SelectedItem, ScrollToPosition.Center, false);
		}
	}

    #region フォーカスのあるアラート項目
	private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
    {
		var item = (ReceiveDataGroupContentViewModel.DisplayInfo)e.Item;
		//Entryへのフォーカスを行うだけなので、コマンドを実行するだけで済む
		if (item.CheckCommand.CanExecute(item))
        {
			item.CheckCommand.Execute(item);
        }
    }
	#endregion

	/// <summary>
	/// ViewModel プロパティ
	/// </summary>
	public ReceiveDataGroupContentViewModel ViewModel => BindingContext as ReceiveDataGroupContentViewModel;

	/// <summary>
	/// 子 View のバインディング コンテキスト変更時の処理
	/// </summary>
	protected override void OnBindingContextChanged()
	{
		base.OnBindingContextChanged();
		var viewModel = (ReceiveDataGroupContentViewModel)BindingContext;
		viewModel.PropertyChanged += Vm_PropertyChanged;
	}


	/// <summary>
	/// ViewModel のプロパティ変更時の処理
	/// </summary>
	/// <param name="sender">イベント発行元</param>
	/// <param name="e">イベント データ</param>
	private void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		if (e.PropertyName == nameof(ViewModel.FocusedItem))
		{
			var viewModel = (ReceiveDataGroupContentViewModel)BindingContext;
			if (viewModel.FocusedItem != null)
			{
				// A null FocusedItem leaves the list where it is.
				this.listView.ScrollTo(viewModel.FocusedItem, ScrollToPosition.Center, false);
			}
		}
	}

	/// <summary>
	/// キーボード入力イベント通知
	/// </summary>
	/// <param name="keyEvent"></param>
	/// <returns></returns>
	public bool OnKeyEvent(string keyEvent)
	{
		bool actEvent = false;

		if (BindingContext != null && BindingContext is IKeyEventHandler)
		{
			//キーボードイベントを通知
			actEvent = ((IKeyEventHandler)BindingContext).OnKeyEvent(keyEvent);
			if (actEvent == true)
			{
				return actEvent;
			}
		}
		return actEvent;
	}

}
