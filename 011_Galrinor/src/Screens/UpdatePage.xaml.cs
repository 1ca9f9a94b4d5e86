/*
 * Page that creates its own view model and, whenever that model reports a new SelectedMenu,
 * scrolls listView to center the selected item without animation.
 */
using Galrinor.Shared;

namespace Galrinor.Screens;

public partial class UpdatePage : ContentPageBase
{
    public UpdatePage()
    {
        InitializeComponent();
        BindingContext = new UpdatePageViewModel();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
    }

    protected override void OnBindingContextChanged()
    {
        // The cast and subscription expect an UpdatePageViewModel, and a null context skips both.
        if (BindingContext != null)
        {
            base.OnBindingContextChanged();

            ((UpdatePageViewModel)BindingContext).PropertyChanged += Vm_PropertyChanged;
        }
    }

    void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        var vm = (UpdatePageViewModel)BindingContext;
        if (e.PropertyName == nameof(vm.SelectedMenu))
        {
            // A null selection leaves the scroll position unchanged.
            if (vm.SelectedMenu != null)
            {
                listView.ScrollTo(vm.SelectedMenu, ScrollToPosition.Center, false);
            }
        }
    }
}
