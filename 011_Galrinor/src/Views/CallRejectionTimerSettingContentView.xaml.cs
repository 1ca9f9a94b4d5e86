/*
 * Shows a list of rejection-timer choices backed by a view model that the constructor creates for
 * itself. Setting that view model subscribes the view to its property changes, so later
 * FocusedItem changes scroll the list. A tap on a row runs that row's check command, and the
 * read-only properties read the selection state back from the view model. Key input goes to the
 * binding context when it handles keys.
 */
using Galrinor.Shared;

namespace Galrinor.Views
{
    /// <summary>着信拒否タイマー設定画面。</summary>
    public partial class CallRejectionTimerSettingContentView : ContentViewBase, IKeyEventHandler
    {
        /// <summary>選択された配列のインデックス値。</summary>
        public int SelectedIndex
        {
            get
            {
                var vm = BindingContext as CallRejectionTimerSettingContentViewModel;
                // IndexOf is called twice and the result is clamped: a missing view model, or a
                // SelectedItem not in Items (IndexOf gives -1), yields 0, while an item at
                // position 3 yields 3.
                return vm != null && vm.Items.IndexOf(vm.SelectedItem) > 0 ? vm.Items.IndexOf(vm.SelectedItem) : 0;
            }
        }

        /// <summary>選択項目の数値。</summary>
        public int Selected
        {
            get
            {
                var vm = BindingContext as CallRejectionTimerSettingContentViewModel;
                return vm.GetSelectResult();
            }
        }

        /// <summary>1件以上選択されているかどうかを返す。</summary>
        public bool IsSelected
        {
            get
            {
                var vm = BindingContext as CallRejectionTimerSettingContentViewModel;
                return vm.Items.Any(x => x.Selected);
            }
        }


        /// <summary>コンストラクタ。</summary>
        public CallRejectionTimerSettingContentView()
        {
            InitializeComponent();
            // Assigning the context raises OnBindingContextChanged, which subscribes
            // Vm_PropertyChanged, so this must happen before any focus change is expected.
            BindingContext = new CallRejectionTimerSettingContentViewModel();

            listView.ItemTapped += ListView_ItemTapped;

            var vm = BindingContext as CallRejectionTimerSettingContentViewModel;
            // Centers a preselected item on first display, without animation.
            if (vm.SelectedItem != null)
            {
                listView.ScrollTo(vm.SelectedItem, ScrollToPosition.Center, false);
            }
        }


        /// <summary>
        /// リストビューアイテム選択時。
        /// </summary>
        /// <param name="sender">イベント通知元。</param>
        /// <param name="e">イベント引数。</param>
        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The tapped row is a DisplayInfo, and that row's own command decides whether the tap
            // may toggle it.
            var vm = e.Item as CallRejectionTimerSettingContentViewModel.DisplayInfo;
            if (vm.CheckCommand.CanExecute(vm))
            {
                vm.CheckCommand.Execute(vm);
            }
        }

        /// <summary>
        /// BindingContextが変更されたら。
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            (BindingContext as CallRejectionTimerSettingContentViewModel).PropertyChanged += Vm_PropertyChanged;
        }

        /// <summary>
        /// ViewModelのプロパティが変更されたら。
        /// </summary>
        /// <param name="sender">イベント発行元。</param>
        /// <param name="e">イベント引数。</param>
        private void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only FocusedItem changes move the list; other property changes are ignored.
            if (e.PropertyName == nameof(CallRejectionTimerSettingContentViewModel.FocusedItem))
            {
                var vm = BindingContext as CallRejectionTimerSettingContentViewModel;
                if (vm.FocusedItem != null)
                {
                    listView.ScrollTo(vm.FocusedItem, ScrollToPosition.Center, false);
                }
            }
        }

        /// <summary>
        /// キー入力イベント受信時処理。
        /// </summary>
        /// <param name="keyEvent">キーイベント文字列。</param>
        /// <returns>TRUE：ハンドリングした / FALSE：ハンドリングしていない。</returns>
        public bool OnKeyEvent(string keyEvent)
        {
            // Viewにバインドされているデータコンテキストからインタフェースを取得する
            bool retval = false;
            if (BindingContext != null && BindingContext is IKeyEventHandler)
            {
                var context = (IKeyEventHandler)BindingContext;

                // データコンテキストのインタフェースを呼び出す
                retval = context.OnKeyEvent(keyEvent);
                // Handled keys stop here; otherwise execution reaches the false return below.
                if (retval)
                {
                    // データコンテキストでハンドリングされていたら、ここまで
                    return true;
                }
            }

            // Reached when the context cannot handle keys or did not handle this key.
            return false;
        }
    }
}
