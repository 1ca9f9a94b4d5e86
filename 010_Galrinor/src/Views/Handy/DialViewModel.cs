/*
 * Drives the dial screen by coordinating a dial-input model and a contact-list model that share
 * one user-agent provider. Changes to the input's PeerNo, Mode and GroupType re-evaluate command
 * availability and list availability, and choosing a list item writes that item's code into
 * PeerNo. Commands cover calling, number keys, clearing, switching group type, moving next or
 * previous, and showing or hiding the list. When the list is hidden, moving next or previous
 * cycles PeerNo directly through the users, groups or contact entries. CallCommand blocks reentry
 * with a flag that the done callback clears, and CallAsync pairs the call with a timeout taken
 * from the user agent.
 */
using Microsoft.Maui.Controls;
using Plugin.Galrinor;
using ErrorEventArgs = Plugin.Galrinor.ErrorEventArgs;
using Plugin.Galrinor.Models;
using Plugin.XamarinUtil.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Galrinor.Handy.Views.SharedParts;
using Galrinor.Shared;
using Galrinor.Shared.ViewHelpers;

namespace Galrinor.Views.Handy
{
    public class DialViewModel: ViewModelBase, IDisposable
    {
        /// <summary>
        /// Raised with the exception's message when the dial input throws
        /// DialInputViewModelException during CallAsync.
        /// </summary>
        public event EventHandler<ErrorEventArgs> Error;
        /// <summary>
        /// The provider is called each time a user agent is needed, so it returns the current agent
        /// and may return null.
        /// </summary>
        private Func<IUserAgent?> _userAgent;
        public DialViewModel(Func<IUserAgent?> ua)
        {
            _userAgent = ua;

            DialInputViewModel = new DialInputViewModel(ua, DialInputViewModel.ViewVersion.v1);
            DialInputViewModel.PropertyChanged += DialInputViewModel_PropertyChanged;

            SetupCommands();

            ContactListViewModel = new ContactListModel(ua);
            ContactListViewModel.PropertyChanged += ContactListViewModel_PropertyChanged;
        }

        public void Dispose()
        {
            Error = null;

            if (DialInputViewModel != null)
            {
                DialInputViewModel.PropertyChanged -= DialInputViewModel_PropertyChanged;
                DialInputViewModel.Dispose();
            }

            if(ContactListViewModel != null)
            {
                ContactListViewModel.PropertyChanged -= ContactListViewModel_PropertyChanged;
                ContactListViewModel.Dispose();
            }
        }

        public DialInputViewModel DialInputViewModel { get; private set; }
        public ContactListModel ContactListViewModel { get; private set; }

        /// <summary>
        /// A PeerNo change refreshes whether Call, NumKey and Clear can run. A Mode change
        /// re-announces ListIsEnabled and copies the mode into the contact list. A GroupType change
        /// re-announces ListIsEnabled and, in GROUP_LIST mode, refreshes NumKey.
        /// </summary>
        void DialInputViewModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DialInputViewModel.PeerNo))
            {
                ((Command)CallCommand).ChangeCanExecute();
                ((Command)NumKeyCommand).ChangeCanExecute();
                ((Command)ClearCommand).ChangeCanExecute();
            }

            if (e.PropertyName == nameof(DialInputViewModel.Mode))
            {
                OnPropertyChanged(nameof(ListIsEnabled));
                if (DialInputViewModel.Mode == DialModes.GROUP_LIST) ((Command)NumKeyCommand).ChangeCanExecute();
                ContactListViewModel.Mode = DialInputViewModel.Mode;
            }

            if (e.PropertyName == nameof(DialInputViewModel.GroupType))
            {
                OnPropertyChanged(nameof(ListIsEnabled));
                if (DialInputViewModel.Mode == DialModes.GROUP_LIST) ((Command)NumKeyCommand).ChangeCanExecute();
            }
        }

        /// <summary>
        /// A UserAgent or Group selection puts its Cd into PeerNo, and any other item puts its
        /// DisplayName there. A null selection leaves PeerNo unchanged, but CallCommand is still
        /// re-evaluated.
        /// </summary>
        void ContactListViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ContactListViewModel.SelectedListItem))
            {
                var item = ContactListViewModel.SelectedListItem;
                if (item != null)
                {
                    if (item.Item is UserAgent) DialInputViewModel.PeerNo = ((UserAgent)item.Item).Cd.ToString();
                    else if (item.Item is Group) DialInputViewModel.PeerNo = ((Group)item.Item).Cd.ToString();
                    else DialInputViewModel.PeerNo = item.DisplayName;
                }

                ((Command)CallCommand).ChangeCanExecute();
            }
        }

        GalrinorViewLayouts _layout = GalrinorViewLayouts.Handy;  
        public GalrinorViewLayouts Layout
        {
            get => _layout;
            set
            {
                if (_layout != value)
                {
                    _layout = value;
                    OnPropertyChanged(nameof(Layout));
                }
            }
        }
        public ICommand CallCommand { get; private set; }
        public ICommand NumKeyCommand { get; private set; }
        public ICommand ClearCommand { get; private set; }
        public ICommand SwitchModeCommand { get; private set; }
        public ICommand NextItemCommand { get; private set; }
        public ICommand PrevItemCommand { get; private set; }

        public ICommand SwitchListViewCommand { get; private set; }

        /// <summary>
        /// Computed on every read. SINGLE_LIST is enabled only with at least one user agent.
        /// GROUP_LIST is enabled only for the PTT group type with at least one group, so non-PTT
        /// types return false. CONTACT, LIBRARY and CUSTOM are always enabled, while DIRECT and any
        /// other mode are disabled.
        /// </summary>
        public bool ListIsEnabled
        {
            get
            {
                if (DialInputViewModel.Mode == DialModes.SINGLE_LIST)
                {
                    var list = ContactListUtility.GetUserAgents(false);
                    if (list == null || Enumerable.Count(list) == 0) return false;
                    else return true;
                }
                else if (DialInputViewModel.Mode == DialModes.GROUP_LIST)
                {
                    if (DialInputViewModel.GroupType == GroupTypes.PTT)
                    {
                        var list = ContactListUtility.GetGroups(false);
                        if (list == null || Enumerable.Count(list) == 0) return false;
                        return true;
                    }
                }
                else if (DialInputViewModel.Mode == DialModes.CONTACT || DialInputViewModel.Mode == DialModes.LIBRARY || DialInputViewModel.Mode == DialModes.CUSTOM)
                {
                    return true;
                }
                else if(DialInputViewModel.Mode == DialModes.DIRECT)
                {
                    return false;
                }

                return false;
            }
        }

        bool _listIsVisible = false;
        public bool ListIsVisible
        {
            get { return _listIsVisible; }
            // Raises a change notification on every assignment, even when the value is unchanged.
            private set
            {
                _listIsVisible = value;
                base.OnPropertyChanged(nameof(ListIsVisible));
            }
        }

        void SetupCommands()
        {
            //CallCommand
            CallCommand = new Command<string>(async (key) =>
            {
                if(_pageShowBlocking)
                    return;

                _pageShowBlocking = true;

                try
                {
                    await CallAsync(() =>{ _pageShowBlocking = false; }, key == "F" ? DialInputViewModel.CanForce() : false);
                }
                catch (Exception ex)
                {
                    EventLogger.LogError("iMESH", "DialViewModel.CallCommand Failed.", ex, false);
                }
            }, (key) =>
            {
                return CanCall();
            });

            //NumKeyCommand
            NumKeyCommand = new Command<string>((key) =>
            {
                DialInputViewModel.PressNumKey(key);
            }, (key) =>
            {
                return DialInputViewModel.CanPressNumKey(key);
            });

            //ClearCommand
            ClearCommand = new Command<string>((key) =>
            {
                DialInputViewModel.Clear();
            }, (key) =>
            {
                return DialInputViewModel.CanClear();
            });



            // SwitchModeCommand
            SwitchModeCommand = new Command<string>((key) =>
            {
                // "0" selects PTT, and any other parameter, including null, selects CREATED.
                DialInputViewModel.GroupType = key == "0" ? GroupTypes.PTT : GroupTypes.CREATED;
            });

            //NextItemCommand
            NextItemCommand = new Command<string>(key =>
            {
                if (!ListIsEnabled)
                {
                }
                else if (ListIsVisible)
                {
                    ContactListViewModel.MoveNext(key);
                }
                else ChangeItemsIndex(1);
            });

            //PrevItemCommand
            PrevItemCommand = new Command<string>(key =>
            {
                if (!ListIsEnabled)
                {
                }
                else if (ListIsVisible)
                {
                    ContactListViewModel.MovePrev(key);
                }
                else ChangeItemsIndex(-1);
            });

            //SwitchListViewCommand
            SwitchListViewCommand = new Command<string>((key) =>
            {
                if(!ListIsEnabled)
                {
                    return;
                }

                if (ContactListViewModel.ListItems == null || ContactListViewModel.ListItems.Count == 0) return;
                bool v = !ListIsVisible;
                if (v && ContactListViewModel.SelectedListItem == null)
                {
                    ContactListViewModel.MoveFirst();
                }
                ListIsVisible = v;
            });
        }

        /// <summary>
        /// With the list visible, calling needs a selected item; otherwise the dial input decides.
        /// </summary>
        bool CanCall()
        {
            if (ListIsVisible)
            {
                return ContactListViewModel.SelectedListItem != null;
            }
            else return DialInputViewModel.CanCall();
        }

        /// <summary>
        /// Every early exit and every failure here calls done, including an exception thrown by
        /// CanCall. On the normal path, done is passed to the dial input's CallAsync. That call
        /// task and a delay of the user agent's WaitTimeout are both handed to
        /// IEntryAlertService.WaitTaskAny.
        /// </summary>
        public async Task CallAsync(Action done, bool isForce = false)
        {
            try
            {
                if (!CanCall())
                {
                    done();
                    return;
                }
            }
            catch
            {
                done();
                return;
            }

            try
            {
                var task = DialInputViewModel.CallAsync(done: done, isForce: isForce);
                var ua = _userAgent();
                var cancelTask = Task.Delay(ua!.WaitTimeout);
                await DependencyService.Get<IEntryAlertService>().WaitTaskAny(task, cancelTask);
            }
            catch (DialInputViewModelException dialEx)
            {
                done();
                Error?.Invoke(this, new ErrorEventArgs(dialEx.Message));
            }
            catch (Exception ex)
            {
                done();
                EventLogger.LogError("GalrinorXamarinSDK", "予期しないエラーが発生しました。", ex, false);
            }
        }

        /// <summary>
        /// Cycles PeerNo through the current mode's entries and wraps at both ends. For example,
        /// with 3 user agents, the current one at index 2 and a skip of 1, the index becomes 3,
        /// which is not below the count of 3, so it wraps to 0. With no current entry the index
        /// starts at 0, so the first Next goes to index 1 and the first Prev wraps to the last
        /// entry. Returns without change if there is no user agent or the source list is null.
        /// </summary>
        void ChangeItemsIndex(int skip)
        {
            var ua = _userAgent();
            if (ua == null) return;

            if (DialInputViewModel.Mode == DialModes.SINGLE_LIST || DialInputViewModel.Mode == DialModes.DIRECT)
            {
                var cur = (UserAgent?)DialInputViewModel.GetCurrentUaOrGroup();
                var list = ContactListUtility.GetUserAgents(false)?.ToList();
                if (list == null)
                {
                    return;
                }

                // The sequence is copied into a List so FindIndex and indexing can be used.
                var uas = (new List<UserAgent>(list));

                var index = 0;
                if (cur != null)
                {
                    // A current entry that is not found gives -1, so a Next step lands on index 0.
                    index = uas.FindIndex(p => p == cur);
                }

                index += skip;
                if (index < 0)
                {
                    index = uas.Count - 1;
                }
                else if (index >= uas.Count)
                {
                    index = 0;
                }
                var next = uas[index];
                DialInputViewModel.PeerNo = next.Cd.ToString();
            }
            else if(DialInputViewModel.Mode == DialModes.GROUP_LIST && DialInputViewModel.GroupType == GroupTypes.PTT)
            {
                var groups = new List<Group>();
                var cur = (Group?)DialInputViewModel.GetCurrentUaOrGroup();
                var list = ContactListUtility.GetGroups(false);
                if (list == null)
                {
                    return;
                }

                groups.AddRange(list);

                var index = 0;
                if (cur != null)
                {
                    index = groups.FindIndex(p => p == cur);
                }

                index += skip;
                if (index < 0)
                {
                    index = groups.Count - 1;
                }
                else if (index >= groups.Count)
                {
                    index = 0;
                }
                var next = groups[index];
                DialInputViewModel.PeerNo = next.Cd.ToString();
            }
            else if (DialInputViewModel.Mode == DialModes.CONTACT || DialInputViewModel.Mode == DialModes.LIBRARY || DialInputViewModel.Mode == DialModes.CUSTOM)
            {
                if (ContactListViewModel.ListItems == null || ContactListViewModel.ListItems.Count == 0) return;
                // Entries are matched by comparing DisplayName with the current entry's ToString.
                // If nothing matches, the index starts at -1, so Next goes to the first item and
                // Prev (-2) wraps to the last.
                var index = ContactListViewModel.ListItems.FindIndex(p => p.DisplayName == DialInputViewModel.GetCurrentUaOrGroup()?.ToString());
                index += skip;
                if (index < 0)
                {
                    index = ContactListViewModel.ListItems.Count - 1;
                }
                else if (index >= ContactListViewModel.ListItems.Count)
                {
                    index = 0;
                }
                DialInputViewModel.PeerNo = ContactListViewModel.ListItems[index].DisplayName;
            }
        }

        /// <summary>
        /// Set by CallCommand before calling and cleared only by the done callback, which blocks
        /// overlapping calls.
        /// </summary>
        bool _pageShowBlocking = false;
    }
}
