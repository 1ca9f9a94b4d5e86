/*
 * Shows the joined channel numbers as a list of rows, lets the user add a number through a text
 * dialog and remove one by tapping a row or pressing the center key. The constructor copies the
 * channel and group data from ChannelSettingManager into static fields, builds one DisplayInfo row
 * per number and publishes the rows through Items. Adding and deleting both rewrite the channel's
 * number array in ascending order, rebuild the whole row list and reassign Items so the view
 * refreshes. A successful add also sends "ChannelListChanged" through MessagingCenter. Key event
 * strings move a highlight through the rows by setting SelectedItem, which swaps row background
 * colors taken from the application resources.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Plugin.Galrinor.Models;
using Plugin.XamarinUtil.Logging;
using Galrinor.Shared;
using Galrinor.Shared.Resx;

namespace Galrinor.Views
{
    /// <summary>
    /// チャンネル設定 の ViewModel
    /// </summary>
    public class ChannelSettingContentViewModel : ViewModelBase, IKeyEventHandler
    {
        #region...field
        // SDKマイチャンネル格納クラス.
        private static Channel _myChannel = null;
        // グループ一覧情報.
        private static GroupList _groupList = null;
        // 画面表示用一覧.
        public List<DisplayInfo> _displayList = null;
        // 選択中の項目.
        private DisplayInfo _selectedItem = null;
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ChannelSettingContentViewModel(string groupCd)
        {
            SetupCommands();

            // The fields are static, so every instance shares them and each constructor call
            // replaces them; AddMyChannel and DeleteMyChannel later reassign Nos on the Channel
            // object stored here.
            _myChannel = ChannelSettingManager.MyChannel;
            _groupList = ChannelSettingManager.GroupList;

            MakeDisplayList(_myChannel);
            // MakeDisplayList has already filled _displayList, so this assignment mainly raises
            // the Items change notification.
            this.Items = _displayList;
        }

        #region...property
        public string ModeName { get { return AppResources.ChannelSettingPage_Title; } }
        public Channel MyChannel { get { return _myChannel; } }
        public List<DisplayInfo> Items
        {
            get { return _displayList; }
            set
            {
                _displayList = value;
                OnPropertyChanged("Items");
            }
        }
        public DisplayInfo SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // Assigning the item already selected does nothing; assigning null only resets the
                // old row, so no row stays highlighted.
                if (_selectedItem != value)
                {
                    if (value != null)
                    {
                        // The indexer and cast expect the key to exist in the application
                        // resources and to hold a Color.
                        value.BackgroundColor = (Color)Microsoft.Maui.Controls.Application.Current.Resources["BackgroundColor_HeighLight"];
                    }

                    if (_selectedItem != null)
                    {
                        _selectedItem.BackgroundColor = (Color)Microsoft.Maui.Controls.Application.Current.Resources["BackgroundColor_Default"];
                    }

                    _selectedItem = value;
                    OnPropertyChanged("SelectedItem");
                }
            }
        }
        public ICommand MenuCommand { get; protected set; }
        public ICommand BackCommand { get; protected set; }
        #endregion

        /// <summary>
        /// コマンドハンドラ登録処理
        /// </summary>
        private void SetupCommands()
        {
            //メニューコマンドハンドラ.
            MenuCommand = new Command<string>((key) =>
            {
                // Only "ADD" is handled; any other key string does nothing.
                switch (key)
                {
                    case "ADD":     //追加.
                        // Dispatch queues the async work on the UI dispatcher, so the command
                        // returns before the dialog closes.
                        Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(async () =>
                        {
                            // 登録可能なチャンネル数を超えている場合は追加できないようにする。
                            if (_myChannel != null && _myChannel.Nos != null && _myChannel.Nos.Count() >= _groupList.MaxJoinChannelCount)
                            {
                                // Reached when the joined count is at or above the group limit,
                                // e.g. 10 numbers with a limit of 10; a null channel or null Nos
                                // skips this check.
                                string message = string.Format(AppResources.Msg_ChannelSetting_Over, _groupList.MaxJoinChannelCount);
                                // The second argument is true only for the phone layout.
                                DependencyService.Get<IEntryAlertService>().ShowToast(message, ViewSettings.Layout == GalrinorViewLayouts.Phone);
                                return;
                            }
                            try
                            {

                                EntryAlertTextResult result = await DependencyService.Get<IEntryAlertService>()
                                    .ShowTextDialog2(AppResources.Popup_Msg_Request_ChannelNo, AppResources.Btn_OK, 3);

                                // Only a Save press leads to AddChannel; any other button leaves
                                // the list unchanged.
                                if (result.PressedButtonType == PressedButton.Save)
                                {
                                    // AddChannel runs inside this try, so a FormatException or
                                    // OverflowException from its number conversion is caught and
                                    // logged here instead of showing the invalid-number toast.
                                    AddChannel(result.Text);
                                }
                            }
                            catch (System.Exception ex)
                            {
                                EventLogger.LogError("iMESH", "ChannelSettingContentViewModel.MenuCommand ShowTextDialog2 Failed.", ex, false);
                            }
                        });
                        break;
                }
            });
        }

        /// <summary>
        /// 一覧の作成
        /// </summary>
        /// <param name="myChannel"></param>
        private void MakeDisplayList(Channel myChannel)
        {
            int selectIndex = 0;
            // A new list is made on each call, so rows from the previous build are dropped; a null
            // channel or null Nos leaves it empty.
            _displayList = new List<DisplayInfo>();
            if (myChannel == null) return;
            if (myChannel.Nos == null) return;

            for (int i = 0; i < myChannel.Nos.Length; i++)
            {

                // For number 12 the name is the label text followed by "12".
                string _channelName = AppResources.Phone_Channel_Label + myChannel.Nos[i].ToString();

                DisplayInfo info = new DisplayInfo()
                {
                    No = myChannel.Nos[i],
                    Name = _channelName
                };
                // The subscription ties the row's CheckCommand to deleting this number.
                info.SelectEvent += new System.EventHandler(Item_SelectEvent);
                _displayList.Add(info);

                selectIndex++;
            }
        }

        /// <summary>
        /// チャンネルを追加する。
        /// </summary>
        /// <param name="entry"></param>
        private void AddChannel(string entry)
        {
            // Null or empty input shows the invalid-number toast and adds nothing.
            if (string.IsNullOrEmpty(entry))
            {
                DependencyService.Get<IEntryAlertService>().ShowToast(
                    AppResources.Msg_ChannelSetting_InvalidNo_Error, ViewSettings.Layout == GalrinorViewLayouts.Phone);
            }
            else if (System.Convert.ToInt32(entry) < 1 || System.Convert.ToInt32(entry) > 999)
            {
                // Numbers outside 1 to 999, such as 0 or 1000, get the same toast.
                DependencyService.Get<IEntryAlertService>().ShowToast(
                    AppResources.Msg_ChannelSetting_InvalidNo_Error, ViewSettings.Layout == GalrinorViewLayouts.Phone);
            }
            else
            {
                //マイチャンネルに追加する
                bool result = AddMyChannel(System.Convert.ToInt32(entry));

                // AddMyChannel returns false for a number already joined, so no message is sent
                // then.
                if (result == true)
                {
                    //MainPageにメッセージを送信
                    try
                    {
                        // Subscribers of "ChannelListChanged" learn about the new number; a
                        // failure here is logged and not rethrown.
                        MessagingCenter.Send<ChannelSettingContentViewModel>(this, "ChannelListChanged");
                    }
                    catch (System.Exception ex)
                    {
                        EventLogger.LogError("iMESH", "MessagingCenter.Send(ChannelListChanged) Failed.", ex, false);
                    }
                }
            }
        }

        /// <summary>
        /// マイチャンネルにチャンネルを追加する。
        /// </summary>
        /// <param name="no"></param>
        private bool AddMyChannel(int no)
        {
            // A missing channel is replaced by an empty one that lives only in the static field,
            // so the add can start from nothing.
            if (_myChannel == null)
            {
                _myChannel = new Channel();
                _myChannel.Nos = new int[0];
            }

            List<int> myChannelNos = _myChannel.Nos.ToList<int>();

            // 既に追加済みかをチェック
            if (_myChannel.Nos.Contains(no))
            {
                // A duplicate leaves Nos and the rows unchanged.
                return false;
            }

            myChannelNos.Add(no);


            // Sorting keeps the numbers ascending: adding 5 to {3, 8} gives {3, 5, 8}.
            _myChannel.Nos = myChannelNos.ToArray().OrderBy(p => p).ToArray();

            MakeDisplayList(_myChannel);
            // Reassigning Items raises the change notification that refreshes the bound list.
            this.Items = _displayList;

            return true;
        }

        /// <summary>
        /// マイチャンネルからチャンネルを削除する。
        /// </summary>
        /// <param name="no"></param>
        private bool DeleteMyChannel(int no)
        {
            // With no channel, an empty one is created and the Contains check below returns false.
            if (_myChannel == null)
            {
                _myChannel = new Channel();
                _myChannel.Nos = new int[0];
            }

            List<int> myChannelNos = _myChannel.Nos.ToList<int>();

            // 登録されているかをチェック
            if (!_myChannel.Nos.Contains(no))
            {
                return false;
            }

            myChannelNos.Remove(no);

            // Sorting keeps the remaining numbers ascending, matching the order AddMyChannel
            // produces.
            _myChannel.Nos = myChannelNos.ToArray().OrderBy(p => p).ToArray();

            MakeDisplayList(_myChannel);
            this.Items = _displayList;

            return true;
        }

        /// <summary>
        /// アイテム選択時イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Item_SelectEvent(object sender, System.EventArgs e)
        {
            // sender is the DisplayInfo that raised SelectEvent; its number is removed and the
            // rows rebuilt, and no ChannelListChanged message is sent on this path.
            DisplayInfo info = (DisplayInfo)sender;
            //マイチャンネルから削除する.
            DeleteMyChannel(info.No);
        }

        #region...key operate
        /// <summary>
        /// キーイベント処理
        /// </summary>
        /// <param name="keyEvent"></param>
        /// <returns></returns>
        public bool OnKeyEvent(string keyEvent)
        {
            // -1 stands for no selection, so Down from no selection moves to index 0.
            int selectedIndex = -1;

            // With no rows every key returns false.
            if (Items.Count == 0)
                return false;

            switch (keyEvent)
            {
                case "DownKeyDown":
                    if (SelectedItem != null)
                    {
                        selectedIndex = Items.IndexOf(SelectedItem);
                    }
                    // Down from the last row, e.g. index 4 of 5 rows (5 > 5 is false), clears the
                    // selection; both branches return true.
                    if (Items.Count > (selectedIndex + 1))
                    {
                        SelectedItem = Items[selectedIndex + 1];
                        return true;
                    }
                    else {
                        SelectedItem = null;
                        return true;
                    }
                case "UpKeyDown":
                    if (SelectedItem != null)
                    {
                        selectedIndex = Items.IndexOf(SelectedItem);
                        // Up from index 0 fails this test, clears the selection and falls through
                        // to return false; Up with nothing selected picks the last row.
                        if (Items.Count > (selectedIndex - 1) && (selectedIndex - 1) >= 0)
                        {
                            SelectedItem = Items[selectedIndex - 1];
                            return true;
                        }
                        else
                        {
                            SelectedItem = null;
                        }
                    }
                    else 
                    {
                        SelectedItem = Items[Items.Count - 1];
                        return true;
                    }
                    break;
                case "LeftKeyDown":
                case "RightKeyDown":
                    // Left and Right only clear an existing selection and still return false; with
                    // nothing selected they also return false.
                    if (SelectedItem != null)
                    {
                        SelectedItem = null;
                        return false;
                    }
                    break;
                case "CenterKeyDown":
                    // チャンネルの削除
                    if (SelectedItem != null)
                    {
                        // The index is read before DeleteMyChannel replaces Items; clearing
                        // SelectedItem afterwards drops the reference to the removed row.
                        selectedIndex = Items.IndexOf(SelectedItem);
                        DeleteMyChannel(Items[selectedIndex].No);
                        SelectedItem = null;
                        return true;
                    }
                    break;
                default:
                    break;
            }
            return false;
        }
        #endregion

        #region...DisplayInfoクラス
        /// <summary>
        /// 表示情報格納クラス
        /// </summary>
        public class DisplayInfo : ViewModelBase
        {
            public event System.EventHandler SelectEvent;

            public DisplayInfo()
            {
                // CheckCommand raises SelectEvent with this row as sender; its canExecute delegate
                // returns true, so the command is never disabled.
                this.CheckCommand = new Command((vm) =>
                {
                    SelectEvent?.Invoke(this, System.EventArgs.Empty);
                },
                (vm) =>
                {
                    return true;
                });
            }

            public int No { get; set; }
            public string Name { get; set; }

            public ICommand CheckCommand { get; private set; }
            /// <summary>
            /// Rows start transparent until the SelectedItem setter assigns the highlight or
            /// default color.
            /// </summary>
            private Color _backgroundColor = Colors.Transparent;
            public Color BackgroundColor
            {
                get { return _backgroundColor; }
                set
                {
                    _backgroundColor = value;
                    OnPropertyChanged("BackgroundColor");
                }
            }
        }
        #endregion
    }
}
