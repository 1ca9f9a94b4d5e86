/*
 * Builds the page's XAML-defined controls, then binds them to a newly created view model.
 */
using Galrinor.Shared;

namespace Galrinor.Screens;

public partial class FlushLogIntervalSettingPage : ContentPageBase
{
    public FlushLogIntervalSettingPage()
    {
        InitializeComponent();
        // Each page instance gets its own view model.
        this.BindingContext = new FlushLogIntervalSettingPageViewModel();
    }
}
