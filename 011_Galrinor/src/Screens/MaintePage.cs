/*
 * Hosts a menu list driven by its view model: assigning the view model subscribes to its changes,
 * and a non-null SelectedMenu is scrolled to the list's center.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls;
using Galrinor.Shared;

namespace Galrinor.Screens
{
    public partial class MaintePage : ContentPageBase
    {
        public MaintePage()
        {
            InitializeComponent();
            // This assignment fires OnBindingContextChanged, which attaches the handler below.
            BindingContext = new MaintePageViewModel();
        }
        protected override void OnBindingContextChanged()
        {
            if (this.BindingContext != null)
            {
                // A null context skips both the base call and the subscription.
                base.OnBindingContextChanged();
                ((MaintePageViewModel)this.BindingContext).PropertyChanged += Vm_PropertyChanged;
            }
        }
        void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var vm = (MaintePageViewModel)this.BindingContext;
            //メニューが初期化された時
            if (e.PropertyName == nameof(vm.SelectedMenu))
            {
                if (vm.SelectedMenu != null)
                {
                    // Passing false turns the scroll animation off.
                    listView.ScrollTo(vm.SelectedMenu, ScrollToPosition.Center, false);
                }
            }
        }
    }
}
