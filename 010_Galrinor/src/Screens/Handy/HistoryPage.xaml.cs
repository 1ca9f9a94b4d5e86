/*
 * Code-behind for the history page: it binds a HistoryPageViewModel, keeps the view model's
 * selected talk log centred in the list, and asks the view model to refresh its layout each time
 * the page appears.
 */
using Microsoft.Maui.Controls;
using System.Collections.Generic;
using System.ComponentModel;
using Galrinor.Shared;

namespace Galrinor.Screens.Handy;

// 履歴画面
public partial class HistoryPage : ContentPageBase, IFocusController
{
    /// <summary>
    /// Holds only the list control; GetFocasables returns a copy of it as an array.
    /// </summary>
    private List<View> _focusables = new();

    // 新しいインスタンスを初期化します
    public HistoryPage()
    {
        // XAML ファイルで宣言された要素を初期化します。
        InitializeComponent();
        _focusables.Add(list);

        // バインディングコンテキスト（ビューモデル）を作成
        var vm = new HistoryPageViewModel();
        this.BindingContext = vm;
        vm.PropertyChanged += Vm_PropertyChanged;
    }

    private void Vm_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(HistoryPageViewModel.SelectedTalkLog))
        {
            var vm = (HistoryPageViewModel)this.BindingContext;
            if (vm.SelectedTalkLog != null)
            {
                // Scrolls without animation; a null selection leaves the scroll position
                // unchanged.
                list.ScrollTo(vm.SelectedTalkLog, ScrollToPosition.Center, false);
            }
        }
    }


    protected override void OnAppearing()
    {
        base.OnAppearing();

        // ビューモデルのレイアウト更新処理
        var vm = (HistoryPageViewModel)this.BindingContext;
        vm.RefleshLayout();
    }

    public View[] GetFocasables()
    {
        return _focusables.ToArray();
    }
}
