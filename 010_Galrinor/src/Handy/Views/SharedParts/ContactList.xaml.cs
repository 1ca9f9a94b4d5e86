/*
 * Shows a searchable contact list driven by a ContactListModel. When that model becomes the
 * binding context, the view passes it the search entry, the list and the layout grid, and
 * subscribes to its property changes and tap events. It also links the entry to the parent's key
 * handler when the parent's context implements IKeyEventHandlerV2. A selection change scrolls the
 * list to center the item, and taps from the model are raised again as this view's ItemTapped.
 * IsEnabledInput clears and shows or hides the search entry, and the two style properties apply
 * colors.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Plugin.XamarinUtil.Logging;
using System;
using System.ComponentModel;
using Galrinor.Controls;
using Galrinor.Shared;

namespace Galrinor.Handy.Views.SharedParts;

public partial class ContactList : ContentViewBase
{
    ContactListModel _viewModel;
    String _backgroundColorStyle;
    String _textColorStyle;
    
    public ContactList()
    {
        this.InitializeComponent();

        // This also runs when the IsEnabledInput callback clears the text, if the text was not
        // already empty.
        this.entrySearchKeyword.TextChanged += (sender, e) =>
        {
            // it is broken when delete a character from 2 or more characters in the search field in Android
            // force to redraw listview fix it.
            var tmpVertical = listView.VerticalOptions;
            listView.VerticalOptions = LayoutOptions.Start;
            listView.VerticalOptions = tmpVertical;
        };

    }

        /// <summary>
        /// The default is false. The change callback runs only when the value actually changes, so
        /// the entry keeps its XAML state until then.
        /// </summary>
        public static BindableProperty IsEnabledInputProperty = BindableProperty.Create("IsEnabledInput", typeof(bool), typeof(ContactList), false, BindingMode.OneWay, null, OnIsEnabledInputPropertyChanged);
        public bool IsEnabledInput {
            get {
                return (bool)GetValue(IsEnabledInputProperty);
            }
            set {
                SetValue(IsEnabledInputProperty, value);
            }
        }

        /// <summary>
        /// Each change first clears the search text and asks the platform service to hide the
        /// keyboard. Any exception there, including one from an unregistered service, is swallowed
        /// so the show or hide step still runs.
        /// </summary>
        static void OnIsEnabledInputPropertyChanged(BindableObject bindable, Object oldValue, Object newValue)
        {
            ContactList view = bindable as ContactList;
            // Bindables of another type and non-bool values are ignored.
            if (view == null || !(newValue is bool))
            {
                return;
            }
            view.entrySearchKeyword.Text = string.Empty;
            try
            {
                DependencyService.Get<IApplicationService>().HideKeyboard(view.entrySearchKeyword);
            }
            catch
            {
            }
            try {
                if ((bool)newValue) {
                    view.entrySearchKeyword.IsVisible = true;
                    view.entrySearchKeyword.IsEnabled = true;
                    view.entrySearchKeyword.Keyboard = Keyboard.Text;                    
                } else {
                    // Unfocus is called while the entry is still enabled and visible, before it is
                    // disabled and hidden.
                    view.entrySearchKeyword.Unfocus();
                    view.entrySearchKeyword.IsEnabled = false;
                    view.entrySearchKeyword.IsVisible = false;
                    view.entrySearchKeyword.Keyboard = null;
                }
            } catch {
            }

        }

    /// <summary>
    /// This reads BindingContext on every call, so it is null until a ContactListModel is bound. It
    /// can differ from _viewModel, which keeps the last model subscribed to.
    /// </summary>
    internal ContactListModel ViewModel
    {
        get
        {
            return BindingContext as ContactListModel;
        }      
    }

    /// <summary>
    /// Setting the same value does nothing. A non-null value is resolved through StyleUtil, cast to
    /// Color and applied to both the list and the layout. A null value is stored but leaves the
    /// current colors.
    /// </summary>
    public String BackgroundColorStyle
    {
        get
        {
            return _backgroundColorStyle;
        }
        set
        {
            if (_backgroundColorStyle != value)
            {
                _backgroundColorStyle = value;
                if (value != null)
                {

                    listView.BackgroundColor = (Color)StyleUtil.GetValue(value);
                    viewLayout.BackgroundColor = (Color)StyleUtil.GetValue(value);

                }
            }
        }
    }

    /// <summary>
    /// The value goes to the model at once if one is bound; otherwise OnBindingContextChanged
    /// copies it when a model arrives.
    /// </summary>
    public String TextColorStyle
    {
        get
        {
            return  _textColorStyle;
        }
        set
        {
            if (_textColorStyle != value)
            {
                _textColorStyle = value;
                if (ViewModel != null)
                {
                    ViewModel.ListItemTextColorStyle = value;
                }
            }
        }
    }

    public event EventHandler<ItemTappedEventArgs> ItemTapped;

    /// <summary>
    /// A context that is not a ContactListModel leaves the previous model subscribed. Detaching
    /// before attaching stops a replaced model from still driving this view and avoids duplicate
    /// handlers when the same model is set again.
    /// </summary>
    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        if (this.BindingContext != null && this.BindingContext is ContactListModel)
        {
            if (_viewModel != null)
            {
                _viewModel.PropertyChanged -= Vm_PropertyChanged;
                _viewModel.ItemTapped -= Vm_ItemTapped;
            }
            _viewModel = this.BindingContext as ContactListModel;
            if (_viewModel != null)
            {
                _viewModel.PropertyChanged += Vm_PropertyChanged;
                // The rows' TapCommand is where a tap arrives (a CollectionView has no ItemTapped).
                _viewModel.ItemTapped += Vm_ItemTapped;
                _viewModel.ListItemTextColorStyle = this.TextColorStyle;
                
                // The model gets direct references to these controls and can act on them itself.
                _viewModel.EntrySearchKeyword = entrySearchKeyword;
                _viewModel.ContactListView = listView;
                _viewModel.LayoutGrid = viewLayout;

                var parent = this.Parent;
                // This assumes the view already has a parent when its context changes. With no
                // parent, no parent key handler is set.
                var parentBindingContext = parent?.BindingContext;
                var isKeyEventHandler = parentBindingContext is IKeyEventHandlerV2;

                EventLogger.LogTrace("iMESH", $"ContactList.OnBindingContextChanged: Parent.BindingContext is IKeyEventHandlerV2={isKeyEventHandler}");

                if (isKeyEventHandler)
                {
                    entrySearchKeyword.SetParentKeyEventhandler(parentBindingContext as IKeyEventHandlerV2);
                }
            }
        }
    }

    /// <summary>
    /// MaxViewlistHeight only grows: allocations of 400 and then 300 leave it at 400.
    /// </summary>
    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        if (_viewModel != null && _viewModel.MaxViewlistHeight < height) _viewModel.MaxViewlistHeight = height;
    }

    /// <summary>
    /// Only SelectedListItem changes are handled, and a null selection does nothing. The list
    /// scrolls without animation, and a scroll failure is logged instead of thrown.
    /// </summary>
    void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "SelectedListItem")
        {
            var vm = BindingContext as ContactListModel;
            if (vm != null && vm.SelectedListItem != null) { 
                var idx = vm.ListItems.IndexOf(vm.SelectedListItem);
                
                try
                {
                    listView.ScrollTo(vm.SelectedListItem, position: ScrollToPosition.Center, animate: false);
                }
                catch (Exception ee)
                {
                    EventLogger.LogError("iMESH", "ListView Scroll Error", ee, false);
                }
                _lastSelectedIdx = idx; 
            }
        }
    }

    int _lastSelectedIdx = 0;

    /// <summary>
    /// The sender must be the model. The tapped item is its current SelectedListItem, paired with
    /// that item's index in ListItems and no group.
    /// </summary>
    void Vm_ItemTapped(object sender, EventArgs e)
    {
        var vm = (ContactListModel)sender;
        ListView_ItemTapped(listView, new ItemTappedEventArgs(null, vm.SelectedListItem, vm.ListItems.IndexOf(vm.SelectedListItem)));
    }

    /// <summary>
    /// ItemTapped is raised only while the context is a ContactListModel, with this view as sender.
    /// </summary>
    private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
    {
        var t = e.Item;
        if (BindingContext is ContactListModel)
        {
            ItemTapped?.Invoke(this, e);
        }
    }
}
