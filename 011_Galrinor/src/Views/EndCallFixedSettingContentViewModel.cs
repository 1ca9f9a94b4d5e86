/*
 * Builds a selectable list of the end-call types that EndCallUtility reports as enabled, and
 * writes the user's choice into Settings. Each row is a DisplayInfo whose CheckCommand raises
 * SelectEvent, handled by Item_SelectEvent. The center key in OnKeyEvent takes the same path.
 * Types that need no number are stored at once through the SelectedItem setter. CHNO opens a text
 * dialog, and other numbered types open a modal number page whose callback re-reads Settings.
 * RefreshItem then shows the number after the row name and selects that row. A separate focused
 * row carries the highlight, and the arrow keys move it through Items.
 */
using System;
using System.Collections.Generic;
using Plugin.Galrinor;
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System.Threading.Tasks;
using Plugin.XamarinUtil.Logging;
using Galrinor.Shared.ViewHelpers;
using Galrinor.Screens;
using Galrinor.Shared.Resx;

namespace Galrinor.Views
{
  public class EndCallFixedSettingContentViewModel : ViewModelBase, IDisposable, IKeyEventHandler
  {
    #region [MemberField]
    /// <summary>
    /// リスト
    /// </summary>
    public List<DisplayInfo> _displayList = null;

    private DisplayInfo _selectedItem = null;
    private DisplayInfo _focusedItem = null;
    
    /// <summary>
    /// Constructor copies of the stored end-call state; they decide which row starts selected and
    /// which number is shown or prefilled.
    /// </summary>
    private CallSettingMode _callMode = CallSettingMode.CALLALL;
    public CallFixedSettingType _fixedType = CallFixedSettingType.SENDRECVCALL;
    public string _fixedNum = "0";

    #endregion

    /// <summary>
    /// The fields must be assigned before MakeDisplayList, because makeDisplayInfo reads them to
    /// mark the current row.
    /// </summary>
    public EndCallFixedSettingContentViewModel(CallSettingMode callMode, CallFixedSettingType fixedType, string fixedNum) 
    {
      _callMode = callMode;
      _fixedType = fixedType;
      _fixedNum = fixedNum;

      MakeDisplayList();

      // The Items setter already raises "Items", so the following line raises it a second time.
      Items = _displayList;
      OnPropertyChanged("Items");
    }

    public DisplayInfo SelectedItem
    {
      get
      {
        return _selectedItem;
      }
      // Selecting a type that needs no number saves it to Settings immediately with fixed number
      // "0". Numbered types are not saved here; OnAddChannel or the number page stores them first,
      // and RefreshItem then selects the row.
      set
      {
        // Assigning the row that is already selected does nothing, so Settings is not rewritten.
        if(_selectedItem != value)
        {
          if(value != null)
          {
            value.Selected = true;

            if(EndCallUtility.GetRequiredFixedNum(value.Type) == false)
            {
              Settings.EndCallMode = (int)CallSettingMode.ENABLE_FIXEDMODE;
              Settings.EndCallFixedType = (int)value.Type;
              Settings.EndCallFixedNum = "0";
            }
          }

          if(_selectedItem != null)
          {
            _selectedItem.Selected = false;

            // Only rows without a number have their label reset here; labels of numbered rows are
            // reset by RefreshItem.
            if(EndCallUtility.GetRequiredFixedNum(_selectedItem.Type) == false)
            {
              _selectedItem.DisplayName = _selectedItem.Name;  // [プル][設定][通話終話][終話選択]指定番号解除時のリスト表示修正
            }
          }
          _selectedItem = value;
          OnPropertyChanged("SelectedItem");
        }
      }
    }

    public DisplayInfo FocusedItem
    {
      get
      {
        return _focusedItem;
      }
      // Moves the highlight by giving the new row the highlight color and the old row the default
      // color from the application resources.
      set
      {
        if(_focusedItem != value)
        {
          if(value != null)
            value.BackgroundColor = (Color)App.Current.Resources["BackgroundColor_HeighLight"];
          if(_focusedItem != null)
            _focusedItem.BackgroundColor = (Color)App.Current.Resources["BackgroundColor_Default"];
          _focusedItem = value;
          OnPropertyChanged("FocusedItem");
        }
      }
    }

    /// <summary>
    /// The order of these checks fixes the row order, which is also the order the arrow keys step
    /// through.
    /// </summary>
    private void MakeDisplayList()
    {
      _displayList = new List<DisplayInfo>();

      if(EndCallUtility.IsEnableCallType(CallFixedSettingType.SENDRECVCALL))
      {
        _displayList.Add(makeDisplayInfo(CallFixedSettingType.SENDRECVCALL));
      }
      if (EndCallUtility.IsEnableCallType(CallFixedSettingType.RELAYCALL)) 
      {
        _displayList.Add(makeDisplayInfo(CallFixedSettingType.RELAYCALL));
      }
      if(EndCallUtility.IsEnableCallType(CallFixedSettingType.ABCSKL_A))
      {
        _displayList.Add(makeDisplayInfo(CallFixedSettingType.ABCSKL_A));
      }
      if(EndCallUtility.IsEnableCallType(CallFixedSettingType.ABCSKL_B))
      {
        _displayList.Add(makeDisplayInfo(CallFixedSettingType.ABCSKL_B));
      }
      if(EndCallUtility.IsEnableCallType(CallFixedSettingType.TELEVISIONCALL))
      {
        _displayList.Add(makeDisplayInfo(CallFixedSettingType.TELEVISIONCALL));
      }
      if(EndCallUtility.IsEnableCallType(CallFixedSettingType.RADIOCALL_STEREO))
      {
        _displayList.Add(makeDisplayInfo(CallFixedSettingType.RADIOCALL_STEREO));
      }
      if(EndCallUtility.IsEnableCallType(CallFixedSettingType.RADIOCALL_SP))
      {
        _displayList.Add(makeDisplayInfo(CallFixedSettingType.RADIOCALL_SP));
      }
      if(EndCallUtility.IsEnableCallType(CallFixedSettingType.CHNO))
      {
        _displayList.Add(makeDisplayInfo(CallFixedSettingType.CHNO));
      }

      // Each type is added at most once, and only the row matching _fixedType in fixed mode is
      // Selected, so at most one row is chosen here. If that type needs no number, the
      // SelectedItem setter also writes it back to Settings during construction.
      foreach(var v in _displayList)
      {
        if(v.Selected == true)
        {
          SelectedItem = v;
          FocusedItem = v;
        }
      }
    }

    /// <summary>
    /// For example, in fixed mode with _fixedType equal to a type that needs a number and _fixedNum
    /// "12", the row is marked selected and its label becomes "&lt;name&gt; : 12".
    /// </summary>
    private DisplayInfo makeDisplayInfo(CallFixedSettingType Value)
    {
      string name = EndCallUtility.GetCallTypeName(Value);
      DisplayInfo info = new DisplayInfo
      {
        Name = name,
        Type = Value,
        Selected = false,
        DisplayName = name,
      };

      if(_callMode == CallSettingMode.ENABLE_FIXEDMODE)
      {
        if(_fixedType == info.Type)
        {
          info.Selected = true;
          if(EndCallUtility.GetRequiredFixedNum(info.Type))
          {
            info.DisplayName = info.Name + " : " + this._fixedNum;
          }
        }
      }

      info.SelectEvent += Item_SelectEvent;

      return info;
    }

    /// <summary>
    /// Touches only rows whose type needs a number. The matching row gets "name : fixedNum" and
    /// becomes SelectedItem, and any other numbered row whose label still carries a number is reset
    /// to its plain name.
    /// </summary>
    private void RefreshItem(CallFixedSettingType type, string fixedNum)
    {
      foreach(var v in Items)
      {
        if(EndCallUtility.GetRequiredFixedNum(v.Type))
        {
          if(v.Type == type)
          {
            v.DisplayName = v.Name + " : " + fixedNum;
            SelectedItem = v;
          }
          else
          {
            if(v.Name != v.DisplayName)
            {
              v.DisplayName = v.Name;
            }
          }
        }
      }
    }

    /// <summary>
    /// A tap first moves focus to the tapped row, so the highlight follows the touch as well as the
    /// keys.
    /// </summary>
    private void Item_SelectEvent(object sender, EventArgs e)
    {
      FocusedItem = (DisplayInfo)sender;

      if(EndCallUtility.GetRequiredFixedNum(FocusedItem.Type))
      {
        SelectFixedNum(FocusedItem.Type);
      }
      else
      {
        SelectedItem = FocusedItem;
      }
    }

    // iMESH設定対応
    private void SelectFixedNum(CallFixedSettingType selectType)
    {
      // The channel type takes free text from a dialog instead of the number page; the result is
      // stored only when the Save button was pressed.
      if(selectType == CallFixedSettingType.CHNO) // [プル][設定][通話終話][終話選択][選ばれた局番号]電話番号入力
      {
        // Dispatch queues the work on the UI thread, so this method returns before the dialog is
        // shown or answered.
        Application.Current.Dispatcher.Dispatch(async () =>
        {
          try
          {
            var result = await DependencyService.Get<IEntryAlertService>().ShowTextDialog2(AppResources.Popup_Msg_Request_ChannelNo, AppResources.Btn_OK, 3);
            if (result.PressedButtonType == PressedButton.Save) // [プル][設定][通話終話][終話選択][局名入力]OKボタン押下
            {
              OnAddChannel(result.Text);
            }
          }
          catch(Exception err)
          {
            // Dialog failures are only logged, and the selection stays unchanged.
            EventLogger.LogError("cyveVik", "EndCallFixedSettingContentViewModel.Item_SelectEvent ShowTextDialog2 Failed.", err);
          }
        });
      }
      // [プル][設定][通話終話][終話選択]番号指定ありの項目を選択
      else if(EndCallUtility.GetRequiredFixedNum(selectType)) 
      {
        Application.Current.Dispatcher.Dispatch(async () =>
        {
          // Prefills the page with the stored number only when that same type is the current fixed
          // type; otherwise the page starts at "0".
          string Num = "0";
          if(_callMode == CallSettingMode.ENABLE_FIXEDMODE && _fixedType == selectType)
          {
            Num = this._fixedNum;
          }
          var view = new EndCallFixedNumSettingContentView(selectType, Num);
          // OnNumSettingPageResult is passed as the page callback, which brings the list up to
          // date after the page has written Settings.
          var page = new EndCallModeSettingPage(EndCallUtility.GetFixedNumSubTitle(selectType), view, OnNumSettingPageResult);
          try
          {
            await App.Current.MainPage.Navigation.SafePushModalAsync(page, true);
          }
          catch(Exception err)
          {
            EventLogger.LogError("cyveVik", "EndCallFixedSettingContentViewModel.Item_SelectEvent SafePushModalAsync Failed.", err);
          }
        });
      }
    }

    #region [Method]

    /// <summary>
    /// 解放
    /// </summary>
    public void Dispose() { }

    #endregion

    /// <summary>
    /// Row model bound by the list. CheckCommand can always execute and only raises SelectEvent, so
    /// the view model decides what a tap means.
    /// </summary>
    public class DisplayInfo : ViewModelBase
    {

      private string _displayName;
      private bool _selected;

      public DisplayInfo() 
      {
        CheckCommand = new Command(vm =>
        {
          SelectEvent?.Invoke(this, EventArgs.Empty);
        }, vm => true);
      }

      public ICommand CheckCommand { get; private set; }
      public event EventHandler SelectEvent;
      private Color _backgroundColor = Colors.Transparent;

      public CallFixedSettingType Type
      {
        get; set;
      }

      public string Name
      {
        get; set;
      }

      public string DisplayName
      {
        get
        {
          return _displayName;
        }
        // These setters raise change notification even when the value is unchanged.
        set
        {
          _displayName = value;
          OnPropertyChanged("DisplayName");
        }
      }

      public bool Selected
      {
        get
        {
          return _selected;
        }
        set
        {
          _selected = value;
          OnPropertyChanged("Selected");
        }
      }

      public Color BackgroundColor
      {
        get
        {
          return _backgroundColor; 
        }
        set
        {
          _backgroundColor = value;
          OnPropertyChanged("BackgroundColor");
        }
      }
    }

    #region [Member]

    #region [Property(interface INotifyPropertyChanged 通知に反応する)]

    public List<DisplayInfo> Items
    {
      get
      {
        return _displayList;
      }
      set
      {
        _displayList = value;
        OnPropertyChanged("Items");
      }
    }

    #endregion

    #endregion

    /// <summary>
    /// Returns true without saving anything, because choices are already written to Settings when
    /// they are made.
    /// </summary>
    public async Task<bool> Regist()
    {
      return true;
    }
    private void OnAddChannel(string channel)
    {
      // Empty or null input is ignored, leaving Settings and the list unchanged.
      if (string.IsNullOrEmpty(channel) == false) // [プル][設定][通話終話][終話選択][局名入力]入力あり
      {
        Settings.EndCallMode = (int)CallSettingMode.ENABLE_FIXEDMODE;
        Settings.EndCallFixedType = (int)CallFixedSettingType.CHNO;
        Settings.EndCallFixedNum = channel;

        RefreshItem(CallFixedSettingType.CHNO, channel);
      }
    }

    /// <summary>
    /// If the page did not leave Settings in fixed mode, nothing changes. Otherwise the stored type
    /// and number replace the fields, so a later SelectFixedNum prefills the new number.
    /// </summary>
    private async Task OnNumSettingPageResult()
    {
      var callMode = (CallSettingMode)Settings.EndCallMode;
      if(callMode == CallSettingMode.ENABLE_FIXEDMODE)
      {
        _fixedType = (CallFixedSettingType)Settings.EndCallFixedType;
        _fixedNum = Settings.EndCallFixedNum;
        RefreshItem(_fixedType, _fixedNum);
      }
    }

    /// <summary>
    /// Returns true when a navigation key is handled. With no focus, Down gives index -1 and
    /// focuses Items[0]. On the last row focus stays put, but true is still returned.
    /// </summary>
    public bool OnKeyEvent(string keyEvent)
    {
      int focusedIndex = -1;
      switch(keyEvent)
      {
        case "DownKeyDown":
        case "RightKeyDown":
          if(FocusedItem != null)
          {
            focusedIndex = Items.IndexOf(FocusedItem);
          }
          if(Items.Count > (focusedIndex + 1))
          {
            FocusedItem = Items[focusedIndex + 1];
          }
          return true;
        case "UpKeyDown":
        case "LeftKeyDown":
          // Up or Left with no focused row falls through to false. On the first row, focusedIndex
          // - 1 is -1, so focus stays and true is returned.
          if(FocusedItem != null)
          {
            focusedIndex = Items.IndexOf(FocusedItem);
            var focusedMatched = Items.Count > (focusedIndex - 1) && (focusedIndex - 1) >= 0;
            if(focusedMatched)
            {
              FocusedItem = Items[focusedIndex - 1];
            }
            return true;
          }
          break;
        // Acts like a tap on the focused row, but always returns false.
        case "CenterKeyDown":
          if(FocusedItem != null)
          {
            if(EndCallUtility.GetRequiredFixedNum(FocusedItem.Type))
            {
              SelectFixedNum(FocusedItem.Type);
            }
            else
            {
              SelectedItem = FocusedItem;
            }
          }
          break;
      }
      return false;
    }
  }
}
