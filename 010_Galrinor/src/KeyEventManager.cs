/*
 * Routes hardware key and push-to-talk events to the page on top of the app's navigation. One
 * shared instance subscribes to PTT device messages and Bluetooth PTT events and turns them into
 * string key codes that it passes to Handle. Handle first offers an event to the top page's
 * BindingContext, then to the page itself. If neither consumes it, built-in handling applies:
 * showing the PTT screen, switching the microphone, moving focus among the page's focusable views
 * and closing modals on end-call. A true result means the event was consumed, and IsMicPressing
 * records the last microphone state seen.
 */
using System;
using System.Linq;
using Microsoft.Maui.Controls;

using Plugin.XamarinUtil.Logging;
using Galrinor.Screens;
using Galrinor.Shared;
using Galrinor.Shared.ViewHelpers;
using Galrinor.Devices;
using Galrinor.Views;
using System.Threading.Tasks;

namespace Galrinor
{
	public class KeyEventManager
    {
		#region MEMBERS

		/// <summary>
		/// Created lazily by GetInstance, so the subscriptions made in the private constructor
		/// happen once, on that first call.
		/// </summary>
		private static KeyEventManager _instance;

        #endregion

        #region PROPERTY

        /// <summary>
        /// Set by Handle(KeyEvent) before routing. It becomes true for MicPressed and MicPressHold,
        /// and false for MicReleased and for any other key code, because the default case also
        /// clears it.
        /// </summary>
        public bool IsMicPressing { get; private set; }

        #endregion

        public static KeyEventManager GetInstance()
        {
            if (_instance == null)
            {
				_instance = new KeyEventManager();
			}

			return _instance;
		}

		private KeyEventManager()
        {
            //iMESH Ptt
            MessagingCenter.Subscribe<PTTDeviceManager>(this, "MicPressed", (sender) =>
            {
                // PTT device messages become plain key codes, so they follow the same routing as
                // every other key.
                Handle("MicPressed");
            });
            MessagingCenter.Subscribe<PTTDeviceManager>(this, "MicReleased", (sender) =>
            {
                Handle("MicReleased");
            });
            // The Bluetooth handlers are attached only if Global.BTSppConnector is already set
            // when the instance is first created. A connector assigned later is not hooked here.
            if (Global.BTSppConnector != null)
            {
                Global.BTSppConnector.PttPressed += OnBluetoothPttPressed;
                Global.BTSppConnector.PttPressHold += OnBluetoothPttPressHold;
                Global.BTSppConnector.PttReleased += OnBluetoothPttReleased;
            }
        }

        /// <summary>
        /// Offers a numeric key to the top page's BindingContext, then to the page, then to the
        /// local fallback. Unlike the string path, the page's result is returned as it is, so a
        /// false from the page skips the fallback. Any exception is logged and the key is reported
        /// as not consumed.
        /// </summary>
        public bool Handle(int num)
        {
            try
            {
                var page = GetTopPage();

                var numEventArgs = new NumKeyEventArgs(num);

                var blocked = false;
                // A null BindingContext fails the type test, so the page is tried next.
                if (page.BindingContext is INumKeyEventHandler)
                {
                    blocked = (page.BindingContext as INumKeyEventHandler).OnNumKeyEvent(numEventArgs);
                    if (blocked == true)
                    {
                        return true;
                    }
                }

                if (page is INumKeyEventHandler)
                {
                    return (page as INumKeyEventHandler).OnNumKeyEvent(numEventArgs);
                }

                return OnNumKeyEvent(numEventArgs);
            }
            catch (Exception ex)
            {
                EventLogger.LogError("iMESH", "KeyEventManager.Handle(num) Error", ex);
            }

            return false;
        }

        /// <summary>
        /// Wraps the code in a KeyEvent whose flag is true only for MicPressHold. For example,
        /// Handle("MicReleased") passes false.
        /// </summary>
        public bool Handle(string keyEvent, string sender = "")
        {
            var micPressHold = false;
            if (keyEvent == "MicPressHold")
            {
                micPressHold = true;
            }
            return Handle(new KeyEvent(keyEvent, micPressHold), sender);
        }

        public bool Handle(KeyEvent keyEvent, string sender = "")
        {
            // Every key code is traced except MicPressHold.
            if (keyEvent.KeyCode != "MicPressHold")
            {
                EventLogger.LogTrace("iMESH", $"KeyEventManager.Handle({keyEvent.KeyCode})");
            }
            // IsMicPressing is updated before any handler runs, so handlers called below already
            // see the new value.
            switch (keyEvent.KeyCode)
            {
                case "MicReleased":
                    IsMicPressing = false;
                    break;
                case "MicPressed":
                    IsMicPressing = true;
                    break;
                case "MicPressHold":
                    IsMicPressing = true;
                    break;
                default:
                    IsMicPressing = false;
                    break;
            }
            try
            {
                // 핸들러를 BindingContext에 있는 경우부터 처리 함.
                var topPage = GetTopPage();

                var blocked = false;
                var bContext = topPage.BindingContext;
                // When the BindingContext implements both interfaces, only the IKeyEventHandler
                // overload is called, and it receives the bare key code.
                if (bContext != null && (bContext is IKeyEventHandler || bContext is IKeyEventHandlerV2))
                {
                    // For this one sender, the handler runs through the dispatcher while the
                    // calling thread blocks on Task.Result until SetResult is called. Other
                    // senders call the handler on the current thread.
                    if (sender == "SoundFit Alpha")
                    {
                        var taskCompletionSource = new TaskCompletionSource<bool>();
                        Application.Current.Dispatcher.Dispatch(() =>
                        {
                            if (bContext is IKeyEventHandler)
                            {
                                blocked = (bContext as IKeyEventHandler).OnKeyEvent(keyEvent.KeyCode);
                            }
                            else if (bContext is IKeyEventHandlerV2)
                            {
                                blocked = (bContext as IKeyEventHandlerV2).OnKeyEvent(keyEvent);
                            }
                            taskCompletionSource.SetResult(blocked);
                        });

                        // A false result falls through to the page and then to the built-in
                        // handling, the same as in the non-dispatched branch.
                        if (taskCompletionSource.Task.Result == true)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (bContext is IKeyEventHandler)
                        {
                            blocked = (bContext as IKeyEventHandler).OnKeyEvent(keyEvent.KeyCode);
                        }
                        else if (bContext is IKeyEventHandlerV2)
                        {
                            blocked = (bContext as IKeyEventHandlerV2).OnKeyEvent(keyEvent);
                        }

                        if (blocked == true)
                        {
                            return true;
                        }
                    }
                }

                // Reached only when the BindingContext is not a handler or did not consume the
                // event.
                if (topPage is IKeyEventHandler || topPage is IKeyEventHandlerV2)
                {
                    if (sender == "SoundFit Alpha")
                    {
                        var taskCompletionSource = new TaskCompletionSource<bool>();
                        Application.Current.Dispatcher.Dispatch(() =>
                        {
                            if (topPage is IKeyEventHandler)
                            {
                                // If neither branch matches, SetResult is never called and the
                                // wait on Task.Result below never returns. The outer check only
                                // admits these two interfaces, so one branch is always taken
                                // here.
                                taskCompletionSource.SetResult((topPage as IKeyEventHandler).OnKeyEvent(keyEvent.KeyCode));
                            }
                            else if (topPage is IKeyEventHandlerV2)
                            {
                                taskCompletionSource.SetResult((topPage as IKeyEventHandlerV2).OnKeyEvent(keyEvent));
                            }
                        });
                        // The page's answer is returned directly, so a false result never reaches
                        // the built-in OnKeyEvent. The non-dispatched branch below falls through
                        // on false instead.
                        return taskCompletionSource.Task.Result;
                    }
                    else
                    {
                        if (topPage is IKeyEventHandler)
                        {
                            blocked = (topPage as IKeyEventHandler).OnKeyEvent(keyEvent.KeyCode);
                        }
                        else if (topPage is IKeyEventHandlerV2)
                        {
                            blocked = (topPage as IKeyEventHandlerV2).OnKeyEvent(keyEvent);
                        }

                        if (blocked == true)
                        {
                            return true;
                        }
                    }
                }

                if (sender == "SoundFit Alpha")
                {
                    var taskCompletionSource = new TaskCompletionSource<bool>();
                    Application.Current.Dispatcher.Dispatch(() =>
                    {
                        // For the same sender, the built-in handling also runs through the
                        // dispatcher while this thread waits for its result.
                        taskCompletionSource.SetResult(OnKeyEvent(keyEvent, topPage));
                    });
                    return taskCompletionSource.Task.Result;
                }
                else
                {
                    blocked = OnKeyEvent(keyEvent, topPage);
                    if (blocked == true)
                    {
                        return true;
                    }

                    return false;
                }
            }
            catch (Exception ex)
            {
                // Exceptions raised on this thread, for example by GetTopPage or a non-dispatched
                // handler, are logged and the event counts as not consumed.
                EventLogger.LogError("iMESH", "KeyEventManager.Handle(keyEvent) Error", ex);
            }

            return false;
        }

        /// <summary>
        /// Walks down from MainPage, taking the last modal page at each level if there is one, and
        /// otherwise the last page of the navigation stack. For example, with no modals and a stack
        /// [A, B], B becomes current. B's Navigation then yields B again, so the loop stops and
        /// returns B. The loop also ends when no page is found or when Navigation is null.
        /// </summary>
        private Page GetTopPage()
        {
            var currentPage = Application.Current.MainPage;
            while (currentPage.Navigation != null)
            {
                var navigation = currentPage.Navigation;

                var page = navigation.ModalStack.LastOrDefault();
                if (page == null)
                {
                    page = navigation.NavigationStack.LastOrDefault();
                }

                if (page != null && page != currentPage)
                {
                    currentPage = page;
                }
                else
                {
                    break;
                }
            }
            return currentPage;
        }

       

        /// <summary>
        /// Applies the built-in behaviour in two passes. The first switch only has microphone side
        /// effects and never returns. The second switch decides whether navigation and call keys
        /// are consumed.
        /// </summary>
        private bool OnKeyEvent(KeyEvent keyEvent, Page topPage)
        {
            switch (keyEvent.KeyCode)
            {
                case "MicPressed":
                case "MicPressHold":
                    if (Global.UserAgent != null)
                    {
                        // The PTT screen is shown only when the talk status is Ready. In any other
                        // state, the press has no effect here.
                        if (Global.UserAgent.TalkStatus == Plugin.Galrinor.GalrinorTalkStatus.Ready)
                        {
                            ScreenTranslation.ShowPttDefault();
                        }
                    }
                    break;
                case "MicReleased":
                    // A release in Pro mode leaves the microphone as it is. In every other case,
                    // including a null user agent or peer, which makes the comparison false, the
                    // microphone is switched off whenever a user agent exists.
                    if (Global.UserAgent?.CurrentPeer?.Mode == Plugin.Galrinor.Models.TsuuwaModes.Pro)
                    {

                    }
                    else
                    {
                        if (Global.UserAgent != null)
                        {
                            Global.UserAgent.MicrophoneOn = false;
                        }
                    }
                    break;
            }

            // Mic keys match no case below, so they end as not consumed even after the side
            // effects above.
            switch (keyEvent.KeyCode)
            {
                case "DownKeyDown":
                case "RightKeyDown":
                    // NextFocus and BackFocus return false only when the page is not a focus
                    // controller. In that case the key falls through to the final false.
                    if (NextFocus(topPage))
                    {
                        return true;
                    }
                    break;

                case "UpKeyDown":
                case "LeftKeyDown":
                    if (BackFocus(topPage))
                    {
                        return true;
                    }
                    break;

                case "CenterKeyDown":
                    // CurrentView 에서 Focus를 찾아서 Focused 된 View를 가지고 있지 않으면, center key 이벤트 처리를 하지 않는다.
                    {
                        // The key is reported as consumed when nothing is focused, which includes
                        // pages that are not focus controllers, so callers stop there. With a
                        // focused view the result is false.
                        var focusedView = GetCurrentFocustView(topPage);
                        if (focusedView == null)
                        {
                            return true;
                        }
                    }
                    return false;

                case "EndcallKeyDown":
                    // Returns true at once, while the modal popping and settings refresh run later
                    // on the dispatcher.
                    Application.Current.Dispatcher.Dispatch(async () =>
                    {
                        if (Application.Current.MainPage.Navigation.ModalStack.Count > 0)
                        {
                            try
                            {
                                // The count is checked again after each awaited pop, so modals are
                                // removed one at a time until none remain. If a pop fails, popping
                                // stops, but the refresh below still runs.
                                while (Application.Current.MainPage.Navigation.ModalStack.Count > 0)
                                {
                                    await Application.Current.MainPage.Navigation.SafePopModalAsync();
                                }
                            }
                            catch (Exception ex)
                            {
                                EventLogger.LogError("iMESH", "KeyEventManager EndcallKeyDown SafePopModalAsync Failed.", ex);
                            }
                        }

                        // Multi-VM이 startuppage 에 대해서만 작동하여 startuppage에서만 활성으로 제한.
                        try
                        {
                            // If MainPage is not a CustomNavigationPage, the as-cast yields null
                            // and the resulting exception is swallowed by the empty catch.
                            if ((Application.Current.MainPage as CustomNavigationPage).RootPage is StartupPage)
                            {
                                var page = (StartupPage)(Application.Current.MainPage as CustomNavigationPage).RootPage;
                                if (page.CurrentView != null && page.CurrentView.BindingContext is MainViewModelBase)
                                {
                                    var vm = (MainViewModelBase)page.CurrentView.BindingContext;
                                    vm.RefreshAdminSettings(true);
                                }
                            }
                        }
                        catch
                        {
                            // 혹시 모를 에러 방지.
                        }
                    });
                    return true;
            }

            return false;
        }
        
        private bool OnNumKeyEvent(NumKeyEventArgs e)
        {
            return false;
        }

        /// <summary>
        /// Moves focus to the next visible, enabled view after the focused one. For example, with
        /// [A focused, B hidden, C], index is 0, B is skipped and C.Focus() is returned. With
        /// nothing focused, the search starts at index 0. With no candidate, it returns true, so
        /// the key is consumed and focus stays where it is.
        /// </summary>
        private bool NextFocus(Page topPage)
        {
            if (topPage is IFocusController)
            {
                var focuables = GetFocasables(topPage as IFocusController);
                var index = -1;
                for (var i = 0; i < focuables.Length; i++)
                {
                    if (focuables[i].IsFocused == true)
                    {
                        index = i;
                        break;
                    }
                }

                for (var j = index + 1; j < focuables.Length; j++)
                {
                    if (focuables[j].IsVisible == true && focuables[j].IsEnabled == true)
                    {
                        return focuables[j].Focus();
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Mirrors NextFocus going backwards. With nothing focused, index is -1, the loop starts at
        /// -2 and never runs, so focus does not move but true is still returned.
        /// </summary>
        private bool BackFocus(Page topPage)
        {
            if (topPage is IFocusController)
            {
                var focuables = GetFocasables(topPage as IFocusController);
                var index = -1;
                for (var i = 0; i < focuables.Length; i++)
                {
                    if (focuables[i].IsFocused == true)
                    {
                        index = i;
                        break;
                    }
                }

                for (var j = index - 1; j >= 0; j--)
                {
                    if (focuables[j].IsVisible == true && focuables[j].IsEnabled == true)
                    {
                        return focuables[j].Focus();
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the first focused view in the flattened list. It returns null when nothing is
        /// focused or the page is not a focus controller.
        /// </summary>
        private View GetCurrentFocustView(Page topPage)
        {
            if (topPage is IFocusController)
            {
                var focuables = GetFocasables(topPage as IFocusController);
                for (var i = 0; i < focuables.Length; i++)
                {
                    if (focuables[i].IsFocused == true)
                    {
                        return focuables[i];
                    }
                }

                return null;
            }

            return null;
        }

        /// <summary>
        /// Flattens exactly one level while keeping the order. For example, [A, G(B, C), D], where
        /// G is a controller, becomes [A, B, C, D]. A controller found inside G is added as itself
        /// and is not expanded.
        /// </summary>
        private View[] GetFocasables(IFocusController focusController)
        {
            var result = new System.Collections.Generic.List<View>();
            var focuables = focusController.GetFocasables();
            foreach (var el in focuables)
            {
                if (el is IFocusController)
                {
                    var subArr = (el as IFocusController).GetFocasables();
                    result.AddRange(subArr);
                }
                else
                {
                    result.Add(el);
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// A press with the microphone off asks the application service to start on Bluetooth PTT.
        /// With the microphone on, nothing is routed, and the hold event drives MicPressHold
        /// instead.
        /// </summary>
        private void OnBluetoothPttPressed(object sender, EventArgs e)
        {
            var micOn = Global.UserAgent.MicrophoneOn;
            if (micOn == false)
            {
                DependencyService.Get<IApplicationService>().StartupOnBluetoothPtt();
            }
        }

        private void OnBluetoothPttPressHold(object sender, EventArgs e)
        {
            var micOn = Global.UserAgent.MicrophoneOn;
            if (micOn == false)
            {
                DependencyService.Get<IApplicationService>().StartupOnBluetoothPtt();
            }
            else
            {
                Handle("MicPressHold");
            }
        }

        /// <summary>
        /// A release is routed only while the microphone is on. A release with the microphone off
        /// produces no MicReleased.
        /// </summary>
        private void OnBluetoothPttReleased(object sender, EventArgs e)
        {
            var micOn = Global.UserAgent.MicrophoneOn;
            if (micOn == true)
            {
                Handle("MicReleased");
            }
        }
    }
}
