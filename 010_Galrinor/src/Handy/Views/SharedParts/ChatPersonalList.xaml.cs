/*
 * Shows a personal chat list with a keyword search entry and connects itself to the
 * ChatPersonalListModel found in its binding context. When the binding context changes, it removes
 * its handlers from the previous model, subscribes to the new one, and gives that model its search
 * entry, list, layout grid and text color style. A change to the model's FocusedListItem, and
 * every size allocation, scrolls the list to center that item. Taps that the model raises are
 * raised again as this view's ItemTapped event, and IsEnabledInput clears the keyword and shows or
 * hides the entry.
 */
using Galrinor.Controls;
using Galrinor.Shared;

using Microsoft.Maui.Controls.Xaml;
using System.ComponentModel;

namespace Galrinor.Handy.Views.SharedParts;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ChatPersonalList : ContentViewBase
{
    /// <summary>
    /// Model this view is subscribed to, kept so its handlers can be removed when the binding
    /// context is replaced.
    /// </summary>
    ChatPersonalListModel _viewModel;

    /// <summary>
    /// Last style key applied; the setter compares against it so an unchanged key is not looked up
    /// again.
    /// </summary>
    string _backgroundColorStyle;

    /// <summary>
    /// Kept here so a model bound later still receives it in OnBindingContextChanged.
    /// </summary>
    string _textColorStyle;

    /// <summary>
    /// One-way, defaulting to false; each change runs OnIsEnabledInputPropertyChanged.
    /// </summary>
    public static BindableProperty IsEnabledInputProperty = BindableProperty.Create(
        nameof(IsEnabledInput),
        typeof(bool),
        typeof(ChatPersonalList),
        false,
        BindingMode.OneWay,
        propertyChanged: OnIsEnabledInputPropertyChanged);


    public bool IsEnabledInput
    {
        get { return (bool)GetValue(IsEnabledInputProperty); }

        set { SetValue(IsEnabledInputProperty, value); }
    }

    private static void OnIsEnabledInputPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        ChatPersonalList view = bindable as ChatPersonalList;

        if (view == null || !(newValue is bool))
        {

            return;
        }

        view.entrySearchKeyword.Text = string.Empty; // 키워드 초기화

        try
        {   // 키보드 Hide 시도
            // Errors from hiding the keyboard are swallowed so the entry state below is still
            // updated.
            DependencyService.Get<IApplicationService>().HideKeyboard(view.entrySearchKeyword);
        }
        catch
        {
        }

        try
        {
            if ((bool)newValue)
            {
                view.entrySearchKeyword.IsVisible = true;
                view.entrySearchKeyword.IsEnabled = true;
                view.entrySearchKeyword.Keyboard = Keyboard.Text;
            }
            else
            {
                // Disabling turns off the entry's focus, input, visibility and keyboard type
                // together.
                view.entrySearchKeyword.Unfocus();
                view.entrySearchKeyword.IsEnabled = false;

                view.entrySearchKeyword.IsVisible = false;
                view.entrySearchKeyword.Keyboard = null;
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Raised only while BindingContext is a ChatPersonalListModel; the item is the model's
    /// SelectedListItem and the index is -1.
    /// </summary>
    public event EventHandler<ItemTappedEventArgs> ItemTapped;

    public ChatPersonalList()
    {
        InitializeComponent();

        // Also runs when OnIsEnabledInputPropertyChanged clears a non-empty keyword.
        this.entrySearchKeyword.TextChanged += (sender, e) =>
        {
            // ListView Height 갱신 방법
            // ListView VerticalOptions을 변경시키면 Height가 갱신되어 지는 현상
            // xaml에서 최초 VerticalOptions을 아무값(FillAndExpand)으로 주어도 다른값으로 변경 후 원래 VerticalOptions로 변경해도 재계산됨
            var orgVerticalOptions = this.listView.VerticalOptions;

            this.listView.VerticalOptions = LayoutOptions.Start;
            this.listView.VerticalOptions = orgVerticalOptions;
        };
    }

    /// <summary>
    /// Reads the binding context each time and is null when it is not a ChatPersonalListModel,
    /// unlike the cached _viewModel.
    /// </summary>
    internal ChatPersonalListModel ViewModel
    {
        get { return BindingContext as ChatPersonalListModel; }
    }

    public string BackgroundColorStyle
    {
        get { return _backgroundColorStyle; }
        set
        {
            if (_backgroundColorStyle != value)
            {
                _backgroundColorStyle = value;

                // A null key is stored but leaves the current colors in place; the style value
                // must be a Color for the cast.
                if (value != null)
                {
                    this.listView.BackgroundColor = (Color)StyleUtil.GetValue(value);
                    this.viewLayout.BackgroundColor = (Color)StyleUtil.GetValue(value);
                }
            }
        }
    }

    public string TextColorStyle
    {
        get { return _textColorStyle; }
        set
        {
            if (_textColorStyle != value)
            {
                _textColorStyle = value;

                // With no model bound yet, the value reaches the model later in
                // OnBindingContextChanged.
                if (this.ViewModel != null)
                {
                    this.ViewModel.ListItemTextColorStyle = value;
                }
            }
        }
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();

        // A null or other binding context leaves the previous model and its subscriptions in
        // place.
        if (this.BindingContext != null && this.BindingContext is ChatPersonalListModel)
        {
            if (_viewModel != null)
            {
                // 변경되기 전 ViewModel에 PropertyChanged를 Unbind
                _viewModel.PropertyChanged -= Vm_PropertyChanged;
                _viewModel.ItemTapped -= Vm_ItemTapped;
            }

            _viewModel = this.BindingContext as ChatPersonalListModel;

            // ViewModel 초기 설정
            if (_viewModel != null)
            {
                _viewModel.PropertyChanged += Vm_PropertyChanged;
                // The rows' TapCommand is where a tap arrives (a CollectionView has no ItemTapped).
                _viewModel.ItemTapped += Vm_ItemTapped;

                _viewModel.ListItemTextColorStyle = TextColorStyle;

                // The model receives direct references to these controls.
                _viewModel.EntrySearchKeyword = entrySearchKeyword;

                _viewModel.ChatPersonalListView = listView;

                _viewModel.LayoutGrid = viewLayout;
            }
        }
    }

    /// <summary>
    /// MaxViewlistHeight only grows, so allocations of 400 and then 300 leave it at 400.
    /// </summary>
    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        // 최대 ViewListHeight 갱신
        if (_viewModel != null && _viewModel.MaxViewlistHeight < height)
            _viewModel.MaxViewlistHeight = height;

        this.ScrollToCurrentItem(false); // 스크롤이 안되서 추가
    }

    private void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(_viewModel.FocusedListItem))
        {
            this.ScrollToCurrentItem(false);
        }
    }

    private void Vm_ItemTapped(object sender, EventArgs e)
    {
        var vm = (ChatPersonalListModel)sender;
        // The tap comes from the model rather than the list, so there is no group and the index is
        // -1.
        ListView_ItemTapped(listView, new ItemTappedEventArgs(null, vm.SelectedListItem, -1));
    }

    private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
    {
        object item = e.Item;

        if (this.BindingContext is ChatPersonalListModel)
        {
            this.ItemTapped?.Invoke(this, e);
        }
    }

    /// <summary>
    /// Does nothing when no model is bound or no item is focused.
    /// </summary>
    private void ScrollToCurrentItem(bool animated)
    {
        var vm = this.BindingContext as ChatPersonalListModel;

        if (vm != null && vm.FocusedListItem != null)
        {
            // 같은 아이템인 경우 스크롤 효과 방지
            if (vm.SelectedListItem == vm.FocusedListItem)
            {
                // When the focused item is already the selected one, the list jumps there without
                // animation.
                animated = false;
            }

            try
            {
                // 자기 자신을 Scroll시키는 에러 발생
                this.listView.ScrollTo(vm.FocusedListItem, position: ScrollToPosition.Center, animate: animated);
            }
            catch (Exception ex)
            {
                // The error is logged and swallowed so a failed scroll does not escape from size
                // allocation or the property-change handler.
                Plugin.XamarinUtil.Logging.EventLogger.LogError("iMESH", "ListView Scroll Error", ex);
            }
        }
    }
}
