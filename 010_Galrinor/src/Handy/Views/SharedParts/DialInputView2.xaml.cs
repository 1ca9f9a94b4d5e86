/*
 * Keeps a typed reference to the view's binding context as a dial input view model, and disposes
 * the previous one whenever the binding context is replaced.
 */
using PluginCore = Plugin.Galrinor;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Galrinor.Shared;

namespace Galrinor.Handy.Views.SharedParts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialInputView2 : ContentViewBase
    {
        DialInputViewModel _viewModel;

        public DialInputView2()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            _viewModel?.Dispose();

            // A binding context of any other type, or none, leaves the field null, so ViewModel
            // returns null.
            _viewModel = this.BindingContext as DialInputViewModel;
        }

        internal DialInputViewModel ViewModel
        {
            get { return _viewModel; }
        }
    }
}
