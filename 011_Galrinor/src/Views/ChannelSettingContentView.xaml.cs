/*
 * Shows a channel settings list whose view model is built from the group code passed in, and
 * routes key events between that list and a single add button. Tapping a row runs that row's check
 * command. Key presses reach the view model only when a row is selected or the button's focus
 * state allows it, and the result decides where focus goes. Whenever the selection changes, the
 * list scrolls the selected row to its center.
 */
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Galrinor.Shared;

namespace Galrinor.Views
{
    public partial class ChannelSettingContentView : ContentViewBase, IDisposable, IFocusController, IKeyEventHandler
    {
        public ChannelSettingContentView(string mainGroupCd)
        {
            InitializeComponent();

            // Setting BindingContext runs OnBindingContextChanged, which subscribes to the view
            // model's PropertyChanged, so selection-driven scrolling works from here on.
            BindingContext = new ChannelSettingContentViewModel(mainGroupCd);
            listView.ItemTapped += ListView_ItemTapped;
        }

        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ChannelSettingContentViewModel.DisplayInfo item = (ChannelSettingContentViewModel.DisplayInfo)e.Item;
            // The CanExecute check makes taps on rows whose command is disabled do nothing.
            if (item.CheckCommand.CanExecute(item))
            {
                item.CheckCommand.Execute(item);
            }
        }
        public void Dispose()
        {
        }

        /// <summary>
        /// Only the add button is offered as focusable; list rows are navigated through the view
        /// model's selected item instead.
        /// </summary>
        public View[] GetFocasables()
        {
            return new View[] { btnAdd };
        }

        public Plugin.Galrinor.Models.Channel MyChannel
        {
            get
            {
                var vm = (ChannelSettingContentViewModel)BindingContext;
                return vm.MyChannel;
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            ((ChannelSettingContentViewModel)BindingContext).PropertyChanged += Vm_PropertyChanged;
        }

        public bool OnKeyEvent(string keyEvent)
        {
            ChannelSettingContentViewModel vm = (ChannelSettingContentViewModel)BindingContext;
            var item = vm.SelectedItem;
            bool result = false;
            if (BindingContext != null)
            {
                if (BindingContext is IKeyEventHandler)
                {
                    switch (keyEvent)
                    {
                        // Up is forwarded only when a row is selected or the button has focus; if
                        // the view model handles it, the button drops focus.
                        case KeyEvents.UpKeyDown:
                            if (item != null || btnAdd.IsFocused)
                            {
                                result = ((IKeyEventHandler)BindingContext).OnKeyEvent(keyEvent);
                            }
                            if (result) btnAdd.Unfocus();
                            break;
                        // If the view model handles Down and leaves no row selected, focus moves
                        // to the add button.
                        case KeyEvents.DownKeyDown:
                            if (item != null || !btnAdd.IsFocused)
                            {
                                result = ((IKeyEventHandler)BindingContext).OnKeyEvent(keyEvent);
                            }
                            if (result && vm.SelectedItem == null) btnAdd.Focus();
                            break;
                        case KeyEvents.LeftKeyDown:
                        case KeyEvents.RightKeyDown:
                        case KeyEvents.CenterKeyDown:
                            // フォーカスが当たり、かつ、ListviewのListItemにフォーカスがあたっている場合
                            if (item != null)
                            {
                                result = ((IKeyEventHandler)BindingContext).OnKeyEvent(keyEvent);
                            }
                            break;

                    }

                    // Returns true only when the view model handled the key, so the caller can
                    // process unhandled keys itself.
                    if (result)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ChannelSettingContentViewModel.SelectedItem))
            {
                ChannelSettingContentViewModel vm = (ChannelSettingContentViewModel)BindingContext;
                if (vm.SelectedItem != null)
                {
                    // Scrolls without animation.
                    listView.ScrollTo(vm.SelectedItem, ScrollToPosition.Center, false);
                }
            }
        }
    }
}
