/*
 * Shows a list of users built from the given users and fixed user id, held in a view model that
 * becomes the binding context. The list follows the model's selection and focus by scrolling, and
 * taps and key events are handed on to the model. InitializeComponent runs before the binding
 * context is set, so listView exists when OnBindingContextChanged subscribes to PropertyChanged
 * and when the first scroll runs.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Galrinor.Shared;

namespace Galrinor.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class MLocaUserFixedUserSettingContentView : ContentViewBase, IKeyEventHandler
{
	public MLocaUserFixedUserSettingContentView(IEnumerable<Plugin.Chat.Models.User> mlocaUsers, string fixedUserId)
	{
		InitializeComponent();
		// Assigning here triggers OnBindingContextChanged, which hooks Vm_PropertyChanged to this
		// view model.
		BindingContext = new MLocaUserFixedUserSettingContentViewModel(mlocaUsers, fixedUserId);

		listView.ItemTapped += ListView_ItemTapped;
		//選択時にリストが見えない位置では自動でスクロールさせる
		var vm = (MLocaUserFixedUserSettingContentViewModel)BindingContext;
		if (vm.SelectedItem != null)
		{
			// Scrolls without animation so that a preselected user is centred when the view first
			// appears.
			this.listView.ScrollTo(vm.SelectedItem, ScrollToPosition.Center, false);
		}
	}

	public int SelectedIndex
	{
		get
		{
			var vm = (MLocaUserFixedUserSettingContentViewModel)BindingContext;
			if (vm == null)
				return 0;

			// IndexOf gives -1 when the selection is null or not in Items, and the > 0 test maps
			// that and index 0 to 0; for example, index 3 returns 3 and -1 returns 0.
			return vm.Items.IndexOf(vm.SelectedItem) > 0 ? vm.Items.IndexOf(vm.SelectedItem) : 0;
		}
	}

	private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
	{
		var item = (MLocaUserFixedUserSettingContentViewModel.DisplayInfo)e.Item;
		// The tapped row runs its own command with the row as parameter, and only when CanExecute
		// allows it.
		if (item.CheckCommand.CanExecute(item))
		{
			item.CheckCommand.Execute(item);
		}
	}

	

	/// <summary>
	/// ViewModel プロパティ
	/// </summary>
	public MLocaUserFixedUserSettingContentViewModel ViewModel => BindingContext as MLocaUserFixedUserSettingContentViewModel;

	/// <summary>
	/// 子 View のバインディング コンテキスト変更時の処理
	/// </summary>
	protected override void OnBindingContextChanged()
	{
		base.OnBindingContextChanged();
		var viewModel = (MLocaUserFixedUserSettingContentViewModel)BindingContext;
		viewModel.PropertyChanged += Vm_PropertyChanged;
	}



	/// <summary>
	/// ViewModel のプロパティ変更時の処理
	/// </summary>
	/// <param name="sender">イベント発行元</param>
	/// <param name="e">イベント データ</param>
	private void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		// Only FocusedItem changes cause a scroll, and a null focus keeps the current position.
		if (e.PropertyName == nameof(ViewModel.FocusedItem))
		{
			var viewModel = (MLocaUserFixedUserSettingContentViewModel)BindingContext;
			if (viewModel.FocusedItem != null)
			{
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

		// Returns the view model's answer, or false when the view model does not handle key
		// events.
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
