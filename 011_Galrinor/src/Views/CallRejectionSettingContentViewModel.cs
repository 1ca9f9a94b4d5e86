/*
 * Backs a checklist popup of call kinds to reject: rows are built from the local call-rejection
 * talk-mode settings and pre-checked from the current reject list. A select-all flag and each
 * row's Selected flag keep each other in step through PropertyChanged handlers, which briefly
 * unsubscribe so that one change does not echo back. Once OkCancelDialogResource is set and
 * OkCancelDialog_InitialChange runs, the dialog's accept button shows the next text while any row
 * is checked and the release text otherwise. Key events move a highlighted row and toggle it, and
 * GetSelectResult flattens the checked rows into reject values.
 */
using Plugin.Galrinor.Models;
using Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Galrinor.Controls;
using Galrinor.Screens;
using Galrinor.Shared;
using Galrinor.Shared.Resx;

namespace Galrinor.Views;

public class CallRejectionSettingContentViewModel : ViewModelBase, IDisposable, IKeyEventHandler, IOkCancelDialogResource
{
    //* 全て選択のチェック状態
    private bool _allCheckSelected = false;

    //IOkCancelDialogResource
    public Dictionary<string, object> OkCancelDialogResource { get; set; }
    public void OkCancelDialog_InitialChange()
    {
        // The dictionary indexer throws if "btnAccept" is absent; a non-ButtonBase entry leaves
        // the field null, and later text updates are then skipped.
        _okCancelDialogBtnAccept = OkCancelDialogResource["btnAccept"] as ButtonBase;
        OkCancelDialogBtnAcceptTextChange();
    }
    /// <summary>
    /// リストで選択された行
    /// </summary>
    DisplayInfo _selectedItem = null;

    // リストの中身、中身が変わるかもしれないので（ popover_dialog_call_rejection_list_container　を意識せずに）ここで持つ。
    public List<DisplayInfo> _displayList = new();
    // OkCancelDialog上のボタン
    private ButtonBase _okCancelDialogBtnAccept = null;

    public CallRejectionSettingContentViewModel()
    {
        // Subscribed before the list is built, so select-all changes made later through MenuAction
        // or the check box reach every row.
        PropertyChanged += PropertyChangedAllCheckSelected;
        MakeDisplayList();
        Items = _displayList;
        OnPropertyChanged(nameof(Items));
        MenuCommand = new Command(MenuAction);
    }
    /// <summary>
    /// 全て選択のチェック状態
    /// </summary>
    public bool AllCheckSelected
    {
        get
        {
            return _allCheckSelected;
        }
        set
        {
            _allCheckSelected = value;
            OnPropertyChanged(nameof(AllCheckSelected));
        }
    }
    /// <summary>
    /// DisplayList内選択肢の選択状態が変わった
    /// </summary>
    private void PropertyChangedDisplayInfoSelected(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "Selected")
        {
            // Detaching here keeps the select-all setter from running
            // PropertyChangedAllCheckSelected, which would force every row to the new value; e.g.
            // unchecking one of three rows would otherwise uncheck all three.
            PropertyChanged -= PropertyChangedAllCheckSelected;
            // True only when no row is unchecked, so an empty list also yields true.
            AllCheckSelected = !_displayList.Any(a => a.Selected == false);
            PropertyChanged += PropertyChangedAllCheckSelected;
            OkCancelDialogBtnAcceptTextChange();
        }
    }
    /// <summary>
    /// 全て選択の状態が変わった
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void PropertyChangedAllCheckSelected(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(AllCheckSelected))
        {
            foreach (var d in _displayList)
            {
                // Each row is detached while it is set, so PropertyChangedDisplayInfoSelected does
                // not recompute select-all once per row.
                d.PropertyChanged -= PropertyChangedDisplayInfoSelected;
                d.Selected = AllCheckSelected;
                d.PropertyChanged += PropertyChangedDisplayInfoSelected;
            }
            OkCancelDialogBtnAcceptTextChange();
            // Clears the keyboard highlight after a bulk change.
            SelectedItem = null;
        }
    }
    /// <summary>
    /// OkCancelDialogのOkボタンのテキストを変更する
    /// いずれかが選択されている場合は「次へ」、すべての選択がoffの場合は「解除」
    /// </summary>
    private void OkCancelDialogBtnAcceptTextChange()
    {
        if (_okCancelDialogBtnAccept != null)
        {
            _okCancelDialogBtnAccept.Text = _displayList.Any(a => a.Selected) ? AppResources.CallRejectionSettingPage_Next : AppResources.CallRejectionSettingPage_Release;
        }
    }

    public ICommand MenuCommand { get; set; }

    #region private function
    /// <summary>
    /// リストの中身生成
    /// </summary>
    void MakeDisplayList()
    {
        _displayList = new List<DisplayInfo>();
        // The ! only silences the nullable warning; the null check below still guards, leaving an
        // empty list.
        CallRejectionTalkMode talkMode = Galrinor.Shared.Data.Local.Settings.CallRejection.TalkMode!;
        if (talkMode is null)
            return;

        List<RejectTsuuwaKbns> selectList = CallRejectionDisplayManager.RejectList;

        // Rows appear in a fixed order (operator, all, personal, group, around, channel), and the
        // operator row alone carries two values.
        if (talkMode.UseOperatorTalk)
            _displayList.Add(new DisplayInfo()
            {
                Name = AppResources.CallRejectionSettingPage_Haishashitsu,
                Values = new List<RejectTsuuwaKbns>()
                    {
                        RejectTsuuwaKbns.Radio,
                        RejectTsuuwaKbns.RadioOtherwave
                    }
            });

        if (talkMode.UseAllTalk)
            _displayList.Add(new DisplayInfo()
            {
                Name = AppResources.CallRejectionSettingPage_All,
                Values = new List<RejectTsuuwaKbns>() { RejectTsuuwaKbns.SendTo }
            });

        if (talkMode.UsePersonalTalk)
            _displayList.Add(new DisplayInfo()
            {
                Name = AppResources.CallRejectionSettingPage_Kobetsu,
                Values = new List<RejectTsuuwaKbns>() { RejectTsuuwaKbns.Kobetsu }
            });

        if (talkMode.UseGroupTalk)
            _displayList.Add(new DisplayInfo()
            {
                Name = AppResources.CallRejectionSettingPage_Eigyousho,
                Values = new List<RejectTsuuwaKbns>() { RejectTsuuwaKbns.Group }
            });

        if (talkMode.UseAroundTalk)
            _displayList.Add(new DisplayInfo()
            {
                Name = AppResources.CallRejectionSettingPage_Moyori,
                Values = new List<RejectTsuuwaKbns>() { RejectTsuuwaKbns.Around }
            });

        if (talkMode.UseChannelTalk)
            _displayList.Add(new DisplayInfo()
            {
                Name = AppResources.CallRejectionSettingPage_Channel,
                Values = new List<RejectTsuuwaKbns>() { RejectTsuuwaKbns.MChannel }
            });

        _displayList.ForEach(x =>
        {
            // Only the first value decides the initial check, so for the operator row Radio alone
            // counts; a null reject list leaves every row unchecked. The handler is attached after
            // this assignment so building the list fires nothing.
            x.Selected = selectList?.Contains(x.Values[0]) ?? false;
            x.PropertyChanged += PropertyChangedDisplayInfoSelected;
        });
    }

    public void Dispose()
    {
    }
    #endregion

    /// <summary>
    /// Concatenates the values of checked rows in list order; e.g. operator and group checked gives
    /// Radio, RadioOtherwave, Group, and nothing checked gives an empty list.
    /// </summary>
    internal List<RejectTsuuwaKbns> GetSelectResult()
    {
        List<RejectTsuuwaKbns> result = new List<RejectTsuuwaKbns>();
        foreach (DisplayInfo i in _displayList)
        {
            if (i.Selected)
            {
                result.AddRange(i.Values);
            }
        }
        return result;
    }

    #region プロパティ
    /// <summary>
    /// ポップアップ内に表示されるリスト項目
    /// </summary>
    public List<DisplayInfo> Items
    {
        get
        {
            return _displayList;
        }
        set
        {
            // Swaps only the reference; row handlers are attached in MakeDisplayList.
            _displayList = value;
            OnPropertyChanged("Items");
        }
    }

    /// <summary>
    /// リストで選択された行
    /// </summary>
    public DisplayInfo SelectedItem
    {
        get
        {
            return _selectedItem;
        }
        set
        {
            // Reassigning the same row does nothing; otherwise the new row takes the highlight
            // colour and the old one returns to the default background, both looked up in
            // application resources.
            if (_selectedItem != value)
            {
                if (value != null)
                {
                    value.BackgroundColor = (Color)Application.Current.Resources["SelectedColor_HeighLight"];
                }
                if (_selectedItem != null)
                {
                    _selectedItem.BackgroundColor = (Color)Application.Current.Resources["BackgroundColor_Default"];
                }
                _selectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
            }
        }
    }
    #endregion
    /// <summary>
    /// One popup row: a display name, the reject values it stands for, its check state, and the
    /// background used for the keyboard highlight.
    /// </summary>
    public class DisplayInfo : ViewModelBase
    {

        private bool _selected = false;
        public string Name { get; set; }
        public List<RejectTsuuwaKbns> Values { get; set; }
        public bool Selected
        {
            get
            {
                return _selected;
            }
            set
            {
                _selected = value;
                OnPropertyChanged(nameof(Selected));
            }
        }

        public Color BackgroundColor { get => _backgroundColor; set { _backgroundColor = value; OnPropertyChanged(nameof(BackgroundColor)); } }
        Color _backgroundColor = Colors.Transparent;
    }

    #region 共通の関数
    /// <summary>
    /// メニューの操作を処理する
    /// </summary>
    /// <param name="key"></param>
    public void MenuAction(object key)
    {
        switch (key.ToString())
        {
            // Key "1" flips select-all, which in turn sets every row through
            // PropertyChangedAllCheckSelected.
            case "1":
                AllCheckSelected = !AllCheckSelected;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// キーイベントを処理する
    /// </summary>
    /// <param name="keyEvent">発生したキーイベント</param>
    /// <returns>処理したか？</returns>
    public bool OnKeyEvent(string keyEvent)
    {
        var index = -1;

        switch (keyEvent)
        {
            // 「下」で次の行を選択する
            case "DownKeyDown":
                // With no highlight the index stays -1, so the first row is chosen; on the last
                // row (index 2 of 3, since 3 > 3 fails) nothing moves, yet the key still counts as
                // handled.
                if (SelectedItem != null)
                    index = Items.IndexOf(SelectedItem);
                if (Items.Count > (index + 1))
                    SelectedItem = Items[index + 1];
                return true;
            // 「上」で前の行を選択する（先頭では選択解除）
            case "UpKeyDown":
                if (SelectedItem != null)
                {
                    index = Items.IndexOf(SelectedItem);

                    // On the first row index - 1 is -1, so the highlight is cleared; with no
                    // highlight the key falls through and reports unhandled.
                    if (Items.Count > (index - 1) && (index - 1) >= 0)
                    {
                        SelectedItem = Items[index - 1];
                        return true;
                    }
                    else
                    {
                        SelectedItem = null;
                        return true;
                    }
                }
                break;
            // 選択確定
            case "CenterKeyDown":
                if (SelectedItem != null)
                {
                    // Toggling raises Selected, so PropertyChangedDisplayInfoSelected updates
                    // select-all and the accept button text.
                    SelectedItem.Selected = !SelectedItem.Selected;
                    return true;
                }
                break;
            default:
                break;
        }
        return false;
    }

    #endregion
}
