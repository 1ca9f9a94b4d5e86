/*
 * Hosts the handset dial screen. It watches its DialViewModel binding context and rebuilds its
 * content whenever the view model's Layout changes.
 */
using Plugin.Galrinor;
using System;
using System.ComponentModel;
using Galrinor.Shared;
using Galrinor.Shared.Messages;

namespace Galrinor.Views.Handy;

public partial class DialView : ContentViewBase
{
    public DialView()
    {
        InitializeComponent();
        BindingContextChanged += OnBindingContextChanged;
    }

    /// <summary>
    /// Removing the handler before adding it keeps one subscription when the same view model is
    /// assigned again. A previously bound view model is not unhooked here.
    /// </summary>
    void OnBindingContextChanged(object? sender, EventArgs e)
    {
        if (BindingContext is DialViewModel vm)
        {
            ChangeLayout(vm.Layout);
            vm.PropertyChanged -= DialViewModel_PropertyChanged;
            vm.PropertyChanged += DialViewModel_PropertyChanged;
        }
    }

    void DialViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if(e.PropertyName == nameof(DialViewModel.Layout))
        {
            if(BindingContext is DialViewModel vm)
            {
                ChangeLayout(vm.Layout);
            }
        }
    }

    /// <summary>
    /// Every call replaces Content with a new DialView_Handy instance.
    /// </summary>
    void ChangeLayout(GalrinorViewLayouts layout)
    {
        this.Content = new DialView_Handy();
    }
}
