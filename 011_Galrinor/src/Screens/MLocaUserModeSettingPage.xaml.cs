/*
 * Shows a modal page that hosts a content view supplied by the caller under a given title. The
 * constructor adds that content to the contents layout and binds a model that holds the title and
 * a BackCommand. Focus and key handling ask the content first. Going back, whether by the Back key
 * or by BackCommand, disposes the content if it is disposable, queues a pop of the modal on the
 * dispatcher and runs the caller's callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Galrinor.Shared;
using Galrinor.Shared.ViewHelpers;
using Galrinor.Controls;
using Plugin.XamarinUtil.Logging;

namespace Galrinor.Screens
{
    public partial class MLocaUserModeSettingPage : ContentPageBase, IFocusController, IKeyEventHandler
    {
        private ContentViewBase _content;
        private Func<Task> _callback;

        public MLocaUserModeSettingPage(string title, ContentViewBase content, Func<Task> callback)
        {
            InitializeComponent();

            _content = content;
            _callback = callback;
            BindingContext = new MLocaUserModeSettingPageModel(title, content, callback);

            contents.Children.Add(content);
            content.VerticalOptions = LayoutOptions.FillAndExpand;
            contents.VerticalOptions = LayoutOptions.FillAndExpand;
        }

        public View[] GetFocasables()
        {
            var focasables = new List<View>();
            focasables.AddRange(this.GetChildFocasables());

            return focasables.ToArray();
        }

        /// <summary>
        /// Only the first child of contents is asked, and only when it implements IFocusController.
        /// Otherwise an empty array is returned, and GetFocasables passes that on unchanged.
        /// </summary>
        private View[] GetChildFocasables()
        {
            var child = contents.Children.FirstOrDefault();
            if (child != null && child is IFocusController)
            {
                var controller = child as IFocusController;
                return controller.GetFocasables();
            }

            return new View[] { };
        }

        private async void Return()
        {
            if (_content is IDisposable)
            {
                ((IDisposable)_content).Dispose();
            }

            // Close only queues the pop on the dispatcher, so the callback is awaited without
            // waiting for the page to be removed. A failing callback is logged and not rethrown.
            Close();
            if (_callback != null)
            {
                try
                {
                    await _callback();
                }
                catch (Exception ex)
                {
                    EventLogger.LogError("iMESH", "MLocaUserModeSettingPage.Cancel() callback Failed.", ex, false);
                }
            }
        }

        private void Close()
        {
            Application.Current.Dispatcher.Dispatch(async () =>
            {
                try
                {
                    await Application.Current.MainPage.Navigation.SafePopModalAsync();
                }
                catch (Exception ex)
                {
                    EventLogger.LogError("iMESH", "MLocaUserModeSettingPage.Close() SafePopModalAsync Failed.", ex, false);
                }
            });
        }

        /// <summary>
        /// Focuses the first focusable view the content offers, each time the page appears. When
        /// the content offers none, nothing is focused.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            var focasables = this.GetChildFocasables();
            var firstFocasable = focasables.FirstOrDefault();
            if (firstFocasable != null)
            {
                firstFocasable.Focus();
            }
        }

        /// <summary>
        /// The content gets each key first. The page looks at the key itself only when the content
        /// is not a handler or returns false.
        /// </summary>
        public bool OnKeyEvent(string keyEvent)
        {
            var result = false;
            if (_content != null && _content is IKeyEventHandler)
            {
                result = (_content as IKeyEventHandler).OnKeyEvent(keyEvent);
                if (result == true)
                {
                    return true;
                }
            }

            // Left, Right and Center keys fall through to return false, the same as unknown keys,
            // so callers treat them as unhandled.
            switch (keyEvent)
            {
                case "LeftKeyDown":
                    break;
                case "RightKeyDown":
                    break;
                case "CenterKeyDown":
                    break;
                // Back is the only key the page itself reports as handled; it runs the dispose,
                // pop and callback sequence in Return.
                case "Back":
                    this.Return();
                    return true;
                default:
                    return false;
            }

            return false;
        }
    }

    public class MLocaUserModeSettingPageModel : ViewModelBase
    {
        public MLocaUserModeSettingPageModel(string title, ContentViewBase content, Func<Task> callback)
        {
            this.SetupCommands(content, callback);
            this.NavigationBarTitle = title;
        }

        public string NavigationBarTitle { get; protected set; }

        #region Command

        public System.Windows.Input.ICommand BackCommand { get; protected set; }

        #endregion

        #region Setup logic

        /// <summary>
        /// This duplicates the back sequence of Return with two differences: it passes false to
        /// SafePopModalAsync, and it starts the callback without awaiting it. As a result the
        /// callback's exceptions are not logged here, and the callback can run before the queued
        /// pop does.
        /// </summary>
        private void SetupCommands(ContentViewBase content, Func<Task> callback)
        {
            this.BackCommand = new Command<string>((key) =>
            {
                if (content is IDisposable)
                {
                    ((IDisposable)content).Dispose();
                }
                Application.Current.Dispatcher.Dispatch(async () =>
                {
                    try
                    {
                        await Application.Current.MainPage.Navigation.SafePopModalAsync(false);
                    }
                    catch (Exception ex)
                    {
                        EventLogger.LogError("iMESH", "MLocaUserModeSettingPageModel.BackCommand SafePopModalAsync Failed.", ex, false);
                    }
                });
                if (callback != null) callback();
            });
        }

        #endregion
    }
}
