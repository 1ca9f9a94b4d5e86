/*
 * Hosts one swappable view at a time. The page starts with a splash view, and SwitchView later
 * replaces it, disposing the outgoing view's binding context when that context is disposable and
 * adopting the new view's binding context as the page's own. Each time the page appears, it
 * refreshes admin settings on a main view model and, on iOS, records the safe-area insets into
 * shared view settings.
 */
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using Microsoft.Maui.Controls.Xaml;
using Galrinor.Shared;
using static Galrinor.Shared.Global;
using Galrinor.Shared.Views;
using Galrinor.Views;

namespace Galrinor.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StartupPage : ContentPageBase, IFocusController
	{
		public StartupPage()
		{
            // This runs before Content is assigned, so the splash view replaces whatever content
            // the XAML set.
            InitializeComponent();

            // 最初はSplash画面を表示
            Content = new SplashView();
        }

        /// <summary>
        /// 画面の切り替え
        /// </summary>
        /// <param name="view"></param>
        public void SwitchView(View view)
        {
            if (Content != null)
            {
                // Only the binding context is disposed, not the view itself, and a null view
                // passed in throws on the next lines.
                if (Content.BindingContext is IDisposable)
                {
                    ((IDisposable)Content.BindingContext).Dispose();
                }
            }
            Content = view;
            BindingContext = view.BindingContext;
        }

        /// <summary>
        /// 現在表示している画面
        /// </summary>
        public View CurrentView
        {
            get
            {
                return Content;
            }
        }

        public View[] GetFocasables()
        {
            // In the handy layout the whole current content is the single focus target, while
            // other layouts report nothing focusable.
            if (ViewSettings.IsHandyViewLayout)
            {
                return new View[] { this.Content };
            }
            return new View[] { };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (Content != null && Content.BindingContext is MainViewModelBase)
            {
                var viewModel = (MainViewModelBase)Content.BindingContext;
                viewModel.RefreshAdminSettings(showWaitMessage: false);
            }

            if (Device.RuntimePlatform == Device.iOS)
            {
                ViewSettings.SafeAreaInsets = On<iOS>().SafeAreaInsets();
            }
        }
    }
}
