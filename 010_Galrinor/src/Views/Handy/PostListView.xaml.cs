/*
 * Keeps a post list scrolled to the right place as its view model changes. Once bound to a
 * PostListViewModel, the view follows its post creation, post update and property change events:
 * new or updated posts and a new Items collection scroll to the last item, and a new selection is
 * centered. Each row appearance is passed on to the view model. The first appearance also starts a
 * background poll that waits until appearances stop for 200 ms, then scrolls to the newest post
 * already read.
 */
using Microsoft.Maui.Controls.Xaml;
using System.Linq;
using System.Threading.Tasks;
using Galrinor.Shared;

namespace Galrinor.Views.Handy;

/// <summary>
/// PostListView
/// 掲示板などの投稿一覧を表示するための表示（UI）です。
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PostListView : ContentViewBase
{
    // PostListViewModel に対するバインディングです。
    PostListViewModel _vm;

    // 最初に Appear　したかどうかのフラグです
    bool _isAppearedFirst = false;

    /// <summary>
    /// Time of the latest ItemAppearing, read by the background poll to tell when appearances have
    /// settled.
    /// </summary>
    DateTime _lastApperedItemTime = DateTime.MinValue;

    public PostListView()
    {
        InitializeComponent();

        // バインドされている PostListViewModel を受信
        this.BindingContextChanged += PostListView_BindingContextChanged;

        listView.ItemAppearing += PostListView_ItemAppearing;
    }

    /// <summary>
    /// BindingContext（ViewModel→投稿一覧を表示するモデル）にバインドされたタイミングで呼ばれます。
    /// PostListViewModel クラスのみ有効です。
    /// </summary>
    void PostListView_BindingContextChanged(object sender, EventArgs e)
    {
        // Any other kind of binding context is ignored, and the previous view model stays
        // subscribed.
        if(this.BindingContext is PostListViewModel)
        {
            var vm = (PostListViewModel)this.BindingContext;
            if( _vm != null)
            {
                // Rebinding the same instance returns early, so its handlers are not added twice.
                if(_vm == vm) { return; }

                // Detaching from the old view model keeps its events from scrolling this view
                // after a new one is bound.
                _vm.PostCreated -= Vm_PostCreated;
                _vm.PostUpdated -= Vm_PostUpdated;
                _vm.PropertyChanged -= Vm_PropertyChanged;
            }
            _vm = vm;

            _vm.PostCreated += Vm_PostCreated;
            _vm.PostUpdated += Vm_PostUpdated;

            _vm.PropertyChanged += Vm_PropertyChanged;
        }
    }

    /// <summary>
    /// 投稿された後、呼ばれます。一番下にスクロールします。
    /// </summary>
    void Vm_PostCreated(object sender, EventArgs e)
    {
        ScrollToEnd((PostListViewModel)sender);
    }

    /// <summary>
    /// 投稿が更新された後、呼ばれます。
    /// </summary>
    void Vm_PostUpdated(object sender, EventArgs e)
    {
        ScrollToEnd((PostListViewModel)sender);
    }

    /// <summary>
    /// 投稿一覧が取得された後、呼ばれます
    /// </summary>
    void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if(e.PropertyName == "Items")
        {
            var vm = (PostListViewModel)sender;
            ScrollToEnd(vm);
        }
        else if(e.PropertyName == "SelectedItem")
        {
            var vm = (PostListViewModel)this.BindingContext;
            if (vm.SelectedItem != null)
            {
                // Centers the selection without animation; clearing the selection to null causes
                // no scroll.
                this.listView.ScrollTo(vm.SelectedItem, ScrollToPosition.Center, false);
            }
        }
    }

    /// <summary>
    /// 掲示板のサーバから取得したデータを一番下にスクロールする
    /// </summary>
    void ScrollToEnd(PostListViewModel vm)
    {
        if(vm.Items == null) { return; }
        var vmItem = vm.Items.LastOrDefault();
        listView.ScrollTo(vmItem, ScrollToPosition.End, false);
    }

    void ScrollToLastReadPost(PostListViewModel vm)
    {
        if( vm.Items == null) { return; }
        PostListItemViewModel item = null;
        // Walks from the end, so the first read post found is the latest one; if none is read,
        // nothing scrolls.
        foreach(var i in vm.Items.Reverse())
        {
            if(i.IsAlreadyRead)
            {
                item = i;
                break;
            }
        }
        if(item != null)
        {
            listView.ScrollTo(item, ScrollToPosition.End, false);
        }
    }

    /// <summary>
    /// リストビューの行が表示されたときに呼ばれる処理。
    /// ScrollTo（）をやると ItemAppearing が複数回受信されるので、最後の1回だけ受信して処理
    /// する。
    /// </summary>
    void PostListView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
    {
        if(this.BindingContext is PostListViewModel)
        {
            // ここで処理を行っていると実画面に反映されていなかったり、ScrollTo() で
            // スクロールしてほしかった場所と違う場所にスクロールしたりすることがあった
            // ので、200ミリ秒後に呼ぶようにしました。
            _lastApperedItemTime = DateTime.Now;

            var vm = (PostListViewModel)this.BindingContext;
            vm.OnListItemAppearing(sender, e);

            // The flag is never reset, so only the first appearance in the view's lifetime starts
            // the poll, even after rebinding.
            if(_isAppearedFirst == false)
            {
                _isAppearedFirst = true;
                Task.Run( async () =>
                {
                    while(true)
                    {
                        // Checked every 50 ms; with appearances at 0, 30 and 60 ms, the first
                        // check past 260 ms fires the scroll.
                        if((DateTime.Now - this._lastApperedItemTime).TotalMilliseconds > 200)
                        {
                            // The scroll runs on the UI thread through the dispatcher, using the
                            // view model captured at the first appearance.
                            Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(()=>
                            {
                                ScrollToLastReadPost(vm);
                            });
                            break;
                        }
                        await Task.Delay(50);
                    }
                });
            }
        }
    }
}
