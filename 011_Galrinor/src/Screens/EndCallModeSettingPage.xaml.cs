/*
 * Shows a given content view as a titled modal page and hands focus and key input to that content.
 * Keys go to the content first when it implements IKeyEventHandler. Only an unhandled Back closes
 * the page: it disposes the content, dispatches the modal pop and then awaits the caller's
 * callback. The view model's BackCommand does the same teardown from the navigation bar, but
 * passes false to the pop and starts the callback without awaiting it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Galrinor.Shared;
using Galrinor.Shared.ViewHelpers;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls;
using Command = Microsoft.Maui.Controls.Command;
using View = Microsoft.Maui.Controls.View;
using StackOrientation = Microsoft.Maui.Controls.StackOrientation;

namespace Galrinor.Screens
{
    [global::Microsoft.Maui.Controls.Xaml.XamlCompilation(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
    public partial class EndCallModeSettingPage : Galrinor.Shared.ContentPageBase, IFocusController, IKeyEventHandler
    {
        private Galrinor.Shared.ContentViewBase _content;
        /// <summary>
        /// Run after the page is closed; may be null.
        /// </summary>
        private Func<System.Threading.Tasks.Task> _callback;

        public EndCallModeSettingPage(string title, Galrinor.Shared.ContentViewBase content, Func<System.Threading.Tasks.Task> callback)
        {
            InitializeComponent();

            _content = content;
            _callback = callback;

            // The view model receives the same content and callback, so its BackCommand can close
            // the page without going through this class.
            BindingContext = new EndCallModeSettingPageViewModel(title, content, callback);

            // The content becomes the first child of contents, which is the only child
            // GetChildFocasables looks at.
            contents.Children.Add(content);
            content.VerticalOptions = LayoutOptions.FillAndExpand;
            contents.VerticalOptions = LayoutOptions.FillAndExpand;
        }

        public View[] GetFocasables()
        {
            var result = new List<View>();
            result.AddRange(GetChildFocasables());
            return result.ToArray();
        }

        /// <summary>
        /// Returns the first child's focusables when that child implements IFocusController,
        /// otherwise an empty array, so callers never get null.
        /// </summary>
        private View[] GetChildFocasables()
        {
            var child = contents.Children.FirstOrDefault();

            if (child != null && child is IFocusController)
            {
                var c = child as IFocusController;

                return c.GetFocasables();
            }

            return new View[0];
        }

        private async void Return()
        {
            // Disposal happens before the pop is dispatched, so the content is released whether or
            // not the pop later fails.
            if (_content is IDisposable)
            {
                ((IDisposable)_content).Dispose();
            }

            // Close only queues the pop on the dispatcher, so the callback below may start before
            // the page has left the stack.
            Close();

            if (_callback != null)
            {
                try
                {
                    await _callback();
                }
                catch (Exception ex)
                {
                    Plugin.XamarinUtil.Logging.EventLogger.LogError("iMESH", "EndCallModeSettingPage.Cancel() callback Failed.", ex);
                }
            }
        }

        private void Close()
        {
            // The pop runs on the UI thread through the dispatcher, and any failure is logged
            // rather than reported to the caller.
            Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(async () =>
            {
                try
                {
                    await global::Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.SafePopModalAsync();
                }
                catch (Exception ex)
                {
                    Plugin.XamarinUtil.Logging.EventLogger.LogError("iMESH", "EndCallModeSettingPage.Close() SafePopModalAsync Failed.", ex);
                }
            });

        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Each time the page appears, focuses the content's first focusable view if it has
            // one.
            var focasables = GetChildFocasables();
            var first = focasables.FirstOrDefault();

            if (first != null)
            {
                first.Focus();
            }
        }

        public bool OnKeyEvent(string keyEvent)
        {
            bool result = false;

            // If the content handles the key, the page takes no further action on it.
            if (_content != null && _content is IKeyEventHandler)
            {
                result = ((IKeyEventHandler)_content).OnKeyEvent(keyEvent);

                if(result)
                {
                    return true;
                }
            }

            switch (keyEvent)
            {
                // Left, right and center keys fall through to return false, leaving them unhandled
                // by this page.
                case "LeftKeyDown":
                    break;
                case "RightKeyDown":
                    break;
                case "CenterKeyDown":
                    break;
                // Back is always reported as handled once it reaches this point.
                case "Back":
                    Return();
                    return true;
            }

            return false;
        }
    }

    public class EndCallModeSettingPageViewModel : ViewModelBase
    {
        public EndCallModeSettingPageViewModel(string title, Galrinor.Shared.ContentViewBase content, Func<System.Threading.Tasks.Task> callback)
        {
            SetupCommands(content, callback);
            NavigationBarTitle = title;
        }

        public string NavigationBarTitle { get; protected set; }

        public ICommand BackCommand { get; protected set; }

        private void SetupCommands(Galrinor.Shared.ContentViewBase content, Func<System.Threading.Tasks.Task> callback)
        {
            // The key parameter is ignored.
            BackCommand = new Command<string>(key =>
            {
                if (content is IDisposable)
                {
                    ((IDisposable)content).Dispose();
                }

                Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(async () =>
                {
                    try
                    {
                        await global::Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.SafePopModalAsync(false);
                    }
                    catch (Exception ex)
                    {
                        Plugin.XamarinUtil.Logging.EventLogger.LogError("iMESH", "EndCallModeSettingPageViewModel.BackCommand SafePopModalAsync Failed.", ex);
                    }
                });

                if (callback != null)
                {
                    // The returned task is neither awaited nor observed, so callback exceptions
                    // are not logged here, unlike in the page's Return.
                    callback();
                }
            });
        }
    }
}
