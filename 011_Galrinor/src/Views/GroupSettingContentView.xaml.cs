/*
 * Shows a checklist built from display names and their starting selection flags, toggles an item
 * when it is tapped, and handles arrow and center key events, with a check-all button as a
 * separate focus target. The constructor creates the view model and sets it as the binding
 * context. OnBindingContextChanged then subscribes to the view model's property changes, so a
 * newly selected row is scrolled into view. Key handling offers Up, Down and Center to the view
 * model first, then falls back to moving focus between the list and the button.
 */
using System;
using System.Collections.Generic;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Galrinor.Shared;
using Galrinor.Controls;

namespace Galrinor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupSettingContentView : ContentViewBase, IFocusController, IKeyEventHandler
    {
        public GroupSettingContentView(string[] displayList, bool[] selectList)
        {
            InitializeComponent();

            // Assigning BindingContext triggers OnBindingContextChanged, which attaches the
            // SelectedItem listener; every later cast assumes BindingContext stays this view model
            // type.
            BindingContext = new GroupSettingContentViewModel(displayList, selectList);

            listView.ItemTapped += ListView_ItemTapped;
        }

        /// <summary>
        /// Only the check-all button is returned as a focus target; list rows are navigated through
        /// the view model's SelectedItem instead.
        /// </summary>
        public View [] GetFocasables()
        {
            return new View[] { btnCheckAll };
        }

        public bool [] Selected
        {
            get
            {
                GroupSettingContentViewModel vm = (GroupSettingContentViewModel)BindingContext;

                return vm.GetSelectResult();
            }
        }

        List<View> _focusables = new List<View>();

        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            GroupSettingContentViewModel.DisplayInfo selItem = (GroupSettingContentViewModel.DisplayInfo)e.Item;
            // After flipping the flag, assigning SelectedItem makes the tapped row the key cursor
            // and scrolls it into view.
            selItem.Selected = !selItem.Selected;

            GroupSettingContentViewModel vm = (GroupSettingContentViewModel)BindingContext;
            vm.SelectedItem = selItem;
        }

        private void AllCheckItem_Tapped(object sender, EventArgs e)
        {
            GroupSettingContentViewModel vm = (GroupSettingContentViewModel)BindingContext;
            vm.AllCheckSelected = !vm.AllCheckSelected;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            ((GroupSettingContentViewModel)BindingContext).PropertyChanged += Vm_PropertyChanged;
        }

        public bool OnKeyEvent(string keyEvent)
        {
            GroupSettingContentViewModel vm = (GroupSettingContentViewModel)BindingContext;

            GroupSettingContentViewModel.DisplayInfo selItem = vm.SelectedItem;

            bool bRetValue = false;

            // Up and Center reach the view model only while a row is the cursor; Down also reaches
            // it while the check-all button has focus.
            if(BindingContext != null && BindingContext is IKeyEventHandler)
            {
                switch(keyEvent)
                {
                    case "UpKeyDown":
                        if(selItem != null)
                        {
                            bRetValue = ((IKeyEventHandler)BindingContext).OnKeyEvent(keyEvent);
                            // A handled Up that leaves SelectedItem null means the cursor moved
                            // off the list, so focus goes to the check-all button.
                            if(bRetValue == true && vm.SelectedItem == null) btnCheckAll.Focus();
                        }
                        break;

                    case "DownKeyDown":
                        if(selItem != null || btnCheckAll.IsFocused)
                        {
                            bRetValue = ((IKeyEventHandler)BindingContext).OnKeyEvent(keyEvent);
                            if(bRetValue == true) btnCheckAll.Unfocus();
                        }
                        break;

                    case "CenterKeyDown":
                        if(selItem != null)
                        {
                            bRetValue = ((IKeyEventHandler)BindingContext).OnKeyEvent(keyEvent);
                        }
                        break;
                }

                // Keys the view model did not handle fall through to the default handling below.
                if(bRetValue == true) return bRetValue;
            }

            switch(keyEvent)
            {
                // An unhandled Down clears the row cursor, focuses the check-all button and
                // reports the key as handled.
                case "DownKeyDown":
                    if(vm.SelectedItem != null) vm.SelectedItem = null;
                    btnCheckAll.Focus();
                    bRetValue = true;
                    break;

                // These keys only clear the row cursor and return false, so the caller can still
                // act on them.
                case "UpKeyDown":
                case "LeftKeyDown":
                case "RightKeyDown":
                    if (vm.SelectedItem != null) vm.SelectedItem = null;
                    break;
            }

            return bRetValue;
        }

        private void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "SelectedItem")
            {
                GroupSettingContentViewModel vm = (GroupSettingContentViewModel)BindingContext;
                if(vm.SelectedItem != null)
                {
                    // Centers the row without animation; a null SelectedItem is skipped because
                    // there is no row to scroll to.
                    listView.ScrollTo(vm.SelectedItem, ScrollToPosition.Center, false);
                }
            }
        }
    }
}
