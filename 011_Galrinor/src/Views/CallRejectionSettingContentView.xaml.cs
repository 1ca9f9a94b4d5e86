/*
 * A content view for picking call-rejection entries from a list. Tapping an item toggles its
 * Selected flag and makes it the view model's SelectedItem, and tapping the all-check item flips
 * AllCheckSelected. Key events are first offered to the view model when it implements
 * IKeyEventHandler; otherwise arrow keys move focus between the list and btnCheckAll. Whenever
 * SelectedItem becomes non-null the list scrolls to centre it, and Selected reads the chosen
 * entries back from the view model.
 */
using Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages;
using System.ComponentModel;
using Galrinor.Shared;

namespace Galrinor.Views;

public partial class CallRejectionSettingContentView : ContentViewBase, IFocusController, IKeyEventHandler
{
    List<View> _focusables = new List<View>();
    public CallRejectionSettingContentView()
    {
        InitializeComponent();
        // Assigning BindingContext runs OnBindingContextChanged, which subscribes
        // Vm_PropertyChanged, so the scroll-to-selection behaviour depends on this assignment.
        BindingContext = new CallRejectionSettingContentViewModel();

        listView.ItemTapped += ListView_ItemTapped;

    }
    /// <summary>
    /// Only btnCheckAll is returned, so list rows are not offered as focus targets.
    /// </summary>
    public View[] GetFocasables()
    {
        return new View[] { btnCheckAll };
    }

    public List<RejectTsuuwaKbns> Selected
    {
        get
        {
            var vm = (CallRejectionSettingContentViewModel)BindingContext;
            return vm.GetSelectResult();
        }
    }
    private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
    {

        var selectedItem = (CallRejectionSettingContentViewModel.DisplayInfo)e.Item;
        // The entry is toggled in place, and assigning it to SelectedItem then makes it the
        // current row and scrolls it into view.
        selectedItem.Selected = !selectedItem.Selected;

        var vm = (CallRejectionSettingContentViewModel)BindingContext;
        vm.SelectedItem = selectedItem;

    }

    private void AllCheckItem_Tapped(object sender, EventArgs e)
    {
        var vm = (CallRejectionSettingContentViewModel)BindingContext;
        vm.AllCheckSelected = !vm.AllCheckSelected;

    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        ((CallRejectionSettingContentViewModel)BindingContext).PropertyChanged += Vm_PropertyChanged;
    }

    public bool OnKeyEvent(string keyEvent)
    {
        var vm = (CallRejectionSettingContentViewModel)BindingContext;
        // Captured before delegating, so the cases below test whether a row was current before the
        // view model handled the key.
        var selectedItem = vm.SelectedItem;
        bool handled = false;


        //キーイベント
        if (BindingContext != null && BindingContext is IKeyEventHandler keyEventHandler)
        {
            switch (keyEvent)
            {
                case "UpKeyDown":
                    //優先順位1:Listにフォーカスがあった場合はListViewControlBaseの処理を優先する
                    if (selectedItem != null)
                    {
                        handled = keyEventHandler.OnKeyEvent(keyEvent);
                        //優先順位4:内部で処理が終わらなかった場合は外部に処理を引き渡し、フォーカスを移動する
                        if (handled)
                            if (vm.SelectedItem == null)
                                btnCheckAll.Focus();
                    }
                    break;
                case "DownKeyDown":
                    // Down is delegated when a row is current or the all-check button has focus,
                    // and the button gives up focus if the view model consumes it.
                    if (selectedItem != null || btnCheckAll.IsFocused)
                    {
                        handled = keyEventHandler.OnKeyEvent(keyEvent);
                        if (handled)
                            btnCheckAll.Unfocus();
                    }
                    break;
                case "CenterKeyDown":
                    //優先順位1:Listにフォーカスがあった場合はListViewControlBaseの処理を優先する
                    if (selectedItem != null)
                        handled = keyEventHandler.OnKeyEvent(keyEvent);
                    break;
            }
            //優先順位3:内部で方向キー処理が行われた場合は、入力処理は行わない
            if (handled)
            {
                return true;
            }
        }

        //優先順位2:内部で処理が行われなかったが、方向キー操作だった場合はフォーカスを移動させる
        switch (keyEvent)
        {
            // An unconsumed Down clears the current row, focuses btnCheckAll and reports the key
            // as handled.
            case "DownKeyDown":
                if (vm.SelectedItem != null)
                {
                    vm.SelectedItem = null;
                }
                btnCheckAll.Focus();
                return true;
            // Other arrows only clear the current row and fall through to false, leaving focus
            // movement to the caller.
            case "UpKeyDown":
            case "LeftKeyDown":
            case "RightKeyDown":
                if (vm.SelectedItem != null)
                {
                    vm.SelectedItem = null;
                }
                break;
        }
        return false;
    }

    private void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(CallRejectionSettingContentViewModel.SelectedItem))
        {
            var vm = (CallRejectionSettingContentViewModel)BindingContext;
            // Clearing SelectedItem to null leaves the scroll position unchanged.
            if (vm.SelectedItem != null)
                listView.ScrollTo(vm.SelectedItem, ScrollToPosition.Center, false);
        }
    }
}
