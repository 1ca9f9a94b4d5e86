/*
 * Settings view for push-to-talk button options that gives its three pickers to a new view model
 * and routes hardware key events between a row of buttons and the view model's selectable list.
 * Each picker sends focus back to its matching button when it closes. Key events go to the view
 * model only when a list item is selected or focus is on a boundary button. Selection changes
 * scroll the list to the selected item. Appearing, disappearing and Dispose all pass through to
 * the view model.
 */
using Microsoft.Maui.Controls.Xaml;
using Galrinor.Shared;

namespace Galrinor.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PttButtonSettingContentView : ContentViewBase, IDisposable, IFocusController, IKeyEventHandler {

    public PttButtonSettingContentView() {
        InitializeComponent();
        // Assigning BindingContext runs OnBindingContextChanged, which subscribes
        // Vm_PropertyChanged; the ViewModel getter used on the next lines reads this same value.
        BindingContext = new PttButtonSettingContetnViewModel();
        ViewModel.PkrHeadsethook = pkrHeadsethook;
        pkrHeadsethook.Unfocused += PkrHeadsethook_Unfocused;
        ViewModel.PkrChattering = pkrChattering;
        pkrChattering.Unfocused += PkrChattering_Unfocused;
        ViewModel.PkrKeyUpChattering = pkrKeyUpChattering;
        pkrKeyUpChattering.Unfocused += PkrKeyUpChattering_Unfocused;
    }

    public void Dispose()
    {
        // Does the same teardown as OnDisappearing.
        ViewModel.OnDisappearing();
    }

    public void OnAppearing() {
        ViewModel.OnAppearing();
    }

    public void OnDisappearing() {
        ViewModel.OnDisappearing();
    }

    /// <summary>
    /// Yields null when BindingContext is not this view model type.
    /// </summary>
    public PttButtonSettingContetnViewModel ViewModel { get { return BindingContext as PttButtonSettingContetnViewModel; } }



    /// <summary>
    /// Only buttons are listed; each picker is reached through the button paired with it.
    /// </summary>
    public View[] GetFocasables()
    {
        return new View[] {
            btnHeadsethook,
            btnChattering,
            btnKeyUpChattering,
            btnAdd
        };
    }

    /// <summary>
    /// Sends focus back to the picker's button so key navigation continues from there.
    /// </summary>
    private void PkrHeadsethook_Unfocused(object sender, FocusEventArgs e) {
        btnHeadsethook.Focus();
    }


    private void PkrChattering_Unfocused(object sender, FocusEventArgs e) {
        btnChattering.Focus();
    }


    private void PkrKeyUpChattering_Unfocused(object sender, FocusEventArgs e) {
        btnKeyUpChattering.Focus();
    }

    /// <summary>
    /// Returns true when the view model handled the key or when focus was moved here; otherwise
    /// false.
    /// </summary>
    public bool OnKeyEvent(string keyEvent) {
        var vm = (PttButtonSettingContetnViewModel)BindingContext;
        var selected = vm.SelectedItem;
        var result = false;
        if (BindingContext != null && BindingContext is IKeyEventHandler) {
            switch(keyEvent) {
                case "UpKeyDown":
                    // Up is forwarded when the list has a selection or btnAdd is focused. If no
                    // selection remains afterwards, focus moves up to btnKeyUpChattering;
                    // otherwise btnAdd gives up focus to the list. This branch always returns
                    // true.
                    if (selected != null || btnAdd.IsFocused) {
                        result = (BindingContext as IKeyEventHandler).OnKeyEvent(keyEvent);
                        if (vm.SelectedItem == null) {
                            btnKeyUpChattering.Focus();
                        } else {
                            if (btnAdd.IsFocused) {
                                btnAdd.Unfocus();
                            }
                        }
                        return true;
                    } else if (pkrHeadsethook.IsFocused) {
                        btnHeadsethook.Focus();
                        return true;
                    } else if (pkrChattering.IsFocused) {
                        btnChattering.Focus();
                        return true;
                    } else if (pkrKeyUpChattering.IsFocused) {
                        btnKeyUpChattering.Focus();
                        return true;
                    }
                    break;
                case "DownKeyDown":
                    // Mirrors Up from btnKeyUpChattering into the list, but falls through, so true
                    // is returned only if the view model reports the key handled.
                    if (selected != null || btnKeyUpChattering.IsFocused) {
                        result = (BindingContext as IKeyEventHandler).OnKeyEvent(keyEvent);
                        if (vm.SelectedItem == null) {
                            btnAdd.Focus();
                        } else {
                            if (btnKeyUpChattering.IsFocused) {
                                btnKeyUpChattering.Unfocus();
                            }
                        }
                    } else if (pkrHeadsethook.IsFocused) {
                        btnHeadsethook.Focus();
                        return true;
                    } else if (pkrChattering.IsFocused) {
                        btnChattering.Focus();
                        return true;
                    } else if (pkrKeyUpChattering.IsFocused) {
                        btnKeyUpChattering.Focus();
                        return true;
                    }
                    break;
                case "LeftKeyDown":
                case "RightKeyDown":
                case "CenterKeyDown":
                    // Left, Right and Center are passed on only while an item is selected.
                    if (selected != null) {
                        result = (BindingContext as IKeyEventHandler).OnKeyEvent(keyEvent);
                    }
                    break;
            }
            if (result) return true;
        }
        return false;
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        (BindingContext as PttButtonSettingContetnViewModel).PropertyChanged += Vm_PropertyChanged;
    }

    private void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "SelectedItem") {
            var vm = (PttButtonSettingContetnViewModel)BindingContext;
            if (vm.SelectedItem != null) {
                var index = 0;
                foreach (var item in listView.ItemsSource) {
                    // Index is raised before the match test, so the first item gives 1 and the
                    // scroll offset is 1*85+85 = 170. The third gives 340. Non-matching types
                    // still count, and with no match the index equals the item count.
                    index++;
                    if (item is SppConfigViewModel) {
                        if ((item as SppConfigViewModel).Config.DeviceName.Equals(vm.SelectedItem.Config.DeviceName)) break;
                    }
                }
                if (vm.SelectedItem != null) {
                    scrollView.ScrollToAsync(0, index * 85 + 85, false);
                }
            }
        }
    }

    void PickerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
        var picker = (Galrinor.Controls.CustomPicker)sender;
        switch (e.PropertyName) {
            case "BackgroundColor":
                // A picker whose background turns to the highlight colour is stored on the
                // selected item, but only if none is stored yet; later highlights do not replace
                // it.
                if (picker.BackgroundColor == (Color)Application.Current.Resources["BackgroundColor_HeighLight"]) {
                    var vm = (PttButtonSettingContetnViewModel)BindingContext;
                    if (vm.SelectedItem != null) {
                        if (vm.SelectedItem.SettingPicker == null) {
                            vm.SelectedItem.SettingPicker = picker;
                        }
                    }
                }
                break;
        }
    }
}
