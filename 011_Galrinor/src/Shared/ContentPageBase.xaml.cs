using System;
using System.Linq;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Galrinor.Shared
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContentPageBase : ContentPage
    {
        /// <summary>
        /// Each page subscribes to app-level events while loaded and unsubscribes when unloaded,
        /// so the app's events only reference pages in the visual tree.
        /// </summary>
        public ContentPageBase()
        {
            InitializeComponent ();

            // Tapping outside an input dismisses the keyboard.
            HideSoftInputOnTapped = true;
            Loaded += (s, e) =>
            {
                App.Resumed -= OnAppResumed;
                App.Resumed += OnAppResumed;
                App.Paused -= OnAppPaused;
                App.Paused += OnAppPaused;
            };
            Unloaded += (s, e) =>
            {
                App.Resumed -= OnAppResumed;
                App.Paused -= OnAppPaused;
            };
        }

        /// <summary>
        /// How the page opens: Push onto the navigation it is in, or Modal, modally in a
        /// navigation of its own (SafePushModalAsync), where the pages it pushes go.
        /// </summary>
        public enum TransitionType
        {
            Push,
            Modal,
        }

        public TransitionType Transition { get; } = TransitionType.Push;

        public ContentPageBase(TransitionType transitionType)
            : this()
        {
            Transition = transitionType;
        }

        private void OnAppResumed(object sender, EventArgs e)
        {
            try
            {
                var lastPage = Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.ModalStack.LastOrDefault();
                // Only the visible page refreshes on resume: the top modal, or the navigation root
                // when no modal is open. The cast assumes MainPage is a CustomNavigationPage, and
                // any failure is swallowed.
                if (lastPage == this || (lastPage == null && ((CustomNavigationPage)Microsoft.Maui.Controls.Application.Current.MainPage).RootPage == this))
                {
                    OnAppearing();
                }
            }
            catch { }
        }

        private void OnAppPaused(object sender, EventArgs e)
        {
            try
            {
                // Runs on every subscribed page, visible or not.
                OnDisappearing();
            }
            catch { }
        }
    }
}
