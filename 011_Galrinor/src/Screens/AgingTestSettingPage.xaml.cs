/*
 * Builds the aging test settings page from its XAML layout and gives it a new settings view model
 * as binding context.
 */
using Microsoft.Maui.Controls;
using Galrinor.Controls;
using Galrinor.Shared;
using Plugin.Galrinor;
using Plugin.Chat;
using Newtonsoft.Json;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Plugin.XamarinUtil;
using Plugin.XamarinUtil.Logging;

namespace Galrinor.Screens
{
    public partial class AgingTestSettingPage : ContentPageBase
    {
        public AgingTestSettingPage()
        {
            InitializeComponent();

            // Each page instance gets its own view model, which the XAML bindings resolve against.
            this.BindingContext = new AgingSettingPageViewModel();

        }

        


    }
}
