/*
 * Runs the main handset screen. It keeps an ordered set of content pages, one or two dial pages
 * for each call mode the admin settings enable (a normal page and, where forced calling applies, a
 * force page) plus an optional chat page, and tracks which page is current. Hardware key and
 * number-key events go to that page or to whichever popup is open: the main menu, the dual-SIM
 * menu, the contact list, the chat user list or the MLoca state list. The constructor wires the
 * message and setting subscriptions, builds the contents and menus, selects a default page and
 * starts a background loop that resets the screen after an idle period. Key handlers write
 * _lastOperationTime and the idle loop reads it. The _pageShowBlocking flag is shared by call
 * start, menu actions and page transitions so that only one of them runs at a time.
 */
using Newtonsoft.Json;
using Plugin.Chat;
using Plugin.Chat.Models;
using Channel = Plugin.Chat.Models.Channel;
using Plugin.MLoca;
using Plugin.Galrinor;
using Plugin.Galrinor.Audio;
using Plugin.Galrinor.Models;
using Plugin.XamarinUtil;
using Plugin.XamarinUtil.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Galrinor.Handy.Views.SharedParts;
using Galrinor.Screens;
using Galrinor.Screens.Handy;
using Galrinor.Shared;
using Galrinor.Shared.Devices;
using Galrinor.Shared.Messages;
using Galrinor.Shared.MultiProfileSim;
using Galrinor.Shared.Resx;
using Galrinor.Shared.Telephony;
using Galrinor.Shared.ViewHelpers;
using Microsoft.Maui.Controls;
using Galrinor.Shared.Data.Local;

namespace Galrinor.Handy.Views.v2
{
  /// <summary>
  /// Acts as the key handler for both hardware keys (OnKeyEvent) and number keys (OnNumKeyEvent).
  /// It is the single owner of the popup visibility flags, so any new popup must be added to
  /// IsPopupVisible and to ClosePopup to take part in key routing and idle reset.
  /// </summary>
  class MainViewModel : Galrinor.Views.MainViewModelBase, IKeyEventHandlerV2, INumKeyEventHandler
  {
    // メニューのキー値
    private const string _MenuCommandKeySetting = "Setting";

    // メニューのキー値
    private const string _MenuCommandKeyCallHistory = "CallHistory";

    // メニューのキー値
    private const string _MenuCommandKeyChatHistory = "ChatHistory";

    // メニューのキー値
    private const string _MenuCommandKeyChangeOldUi = "ChangeOldUi";

    // メニューのキー値
    private const string _MenuCommandKeyVox = "Vox";

    // メニューのキー値
    private const string _MenuCommandKeyMultiProfileSim = "MultiProfileSim";

    // メニューのキー値
    private const string _MenuCommandKeyDualSim = "DualSim";

    // メニューのキー値
    private const string _MenuCommandKeyUseContactList = "UseContactList";

    // メニューのキー値
    private const string _MenuCommandKeyBuiltinSpeakerEnabled = "BuiltinSpeakerEnabled";

    // メニューのキー値
    private const string _MenuCommandKeyBuiltinMicEnabled = "BuiltinMicEnabled";

    // メニューのキー値
    private const string _MenuCommandKeyUseLargeDisplay = "UseLargeDisplay";

    // メニューのキー値
    private const string _MenuCommandKeyUseVoiceAnnounce = "UseVoiceAnnounce";

    // メニューのキー値
    private const string _MenuCommandKeyGoogleAppEnabled = "GoogleAppEnabled";

    // 機能ボタンコマンド値
    private const string _FunctionButtonCommandKeyMLocaBizState = "mloca";

    // 機能ボタンコマンド値
    private const string _FunctionButtonCommandKeyChat = "chat";

    // 機能ボタンコマンド値
    private const string _FunctionButtonCommandKeyCallRejection = "reject";

    // キー入力が無い場合に初期設定に戻すまでの時間(秒)
    private const int _NoOperationThresholdSec = 15;

    // CurrentContentが発信画面の場合
    private const int _ContentTypeDial = 0;

    // CurrentContentがチャット画面の場合
    private const int _ContentTypeChat = 1;

    // 遷移が重複しないよう制御するフラグ
    private bool _pageShowBlocking = false;

    // 無操作監視タスク用CancellationToken
    private System.Threading.CancellationTokenSource _noOperationMonitorCts;

    // 最終キー操作時刻
    private DateTime _lastOperationTime = DateTime.Now;

    // 初期設定に戻した時刻
    private DateTime _lastSetDefaultTime = DateTime.Now;

    /// <summary>
    /// Set by ShowChatTalkPage while a chat room lookup is running and cleared in its finally
    /// block. A second call made during that time returns at once, so repeated presses open one
    /// page.
    /// </summary>
    private bool _isWaiting = false;

    /// <summary>
    /// Backing field of CurrentFunctionButtonCommandKey. Null means no function button is
    /// highlighted. The asterisk key steps it through MoveNextFunctionButtonCommand, the centre key
    /// runs it, and most other key events clear it.
    /// </summary>
    private string _currentFunctionButtonCommandKey;

    /// <summary>
    /// Backing field of CurrentContent. SetDefault sets it to null before it searches, and the
    /// value stays null when Contents is empty.
    /// </summary>
    private ContentModel _currentContent;

    /// <summary>
    /// Holds the chat content model that RefreshContents creates when Contents has no chat page.
    /// The field keeps the model even when it is not added to Contents, so the next rebuild can
    /// detach its handler and dispose it before it makes a new one.
    /// </summary>
    private MainViewChatContentModel _chatvm = null;

    // アナウンス再生
    private ISignalPlayer _player = null;

    /// <summary>
    /// Counts MicPressed and MicPressHold events in a row while a dial page is current. A hold
    /// event places a call only when this count is a multiple of 50. Any other key, any number key
    /// and an app resume reset the count to zero.
    /// </summary>
    private long _micPressingCount = 0;

    /// <summary>
    /// メニューが表示されているか
    /// </summary>
    public bool IsMenuVisible { get; private set; } = false;

    /// <summary>
    /// Each Is...Visible flag stands for one popup, and IsPopupVisible ORs them together. The
    /// setters are auto-properties, so the Show and Close methods raise the change notifications
    /// themselves, including the one for IsPopupVisible.
    /// </summary>
    public bool IsContactListVisible { get; private set; } = false;

    public bool IsMLocaBizStateListVisible { get; private set; } = false;

    public bool IsMLocaChatUserListVisible { get; private set; } = false;

    public bool IsDualSimMenuVisible { get; private set; } = false;

    /// <summary>
    /// The order of steps matters. The menu, list and MLoca models and the subscriptions are
    /// created first. Next, SetupCommands runs before anything assigns CurrentContent, because the
    /// CurrentContent setter casts ChatCommand. RefreshContents then fills Contents, and only after
    /// that can SetDefault pick a page.
    /// </summary>
    public MainViewModel() : base()
    {

      // The main menu raises Executed with the chosen item, and OnMenuSelected switches on that
      // item's key.
      MenuViewModel = new MainViewMenuModel();
      MenuViewModel.Executed += OnMenuSelected;

      // A second menu model serves as the dual-SIM list. RefreshMenus keys its items by
      // subscription index as a string, and OnDualSimMenuSelected parses that index back.
      DualSimMenuViewModel = new MainViewMenuModel();
      DualSimMenuViewModel.Executed += OnDualSimMenuSelected;

      // Passes a lambda so the contact list reads Global.UserAgent each time it needs it. A user
      // agent assigned after construction is then still seen.
      ContactListViewModel = new ContactListModel(() => Global.UserAgent);

      // Both driving-mode handlers do the same steps. They tell bindings to re-read
      // IsDrivingModeOn, reshow the default dial page when there is no user agent or the line is
      // idle, close every popup and reselect the default content.
      KeyLockUtility.GetKeyLock().DrivingModeOn += (sender, e) =>
      {
        OnPropertyChanged("IsDrivingModeOn");
        if (Global.UserAgent == null || Global.UserAgent.TalkStatus == GalrinorTalkStatus.Idle)
        {
          ScreenTranslation.ShowHandyDefaultDialPageV2(false);
        }
        ClosePopup();
        SetDefault();
      };
      // Repeats the DrivingModeOn steps, so the screen resets in the same way whichever way the
      // mode changes.
      KeyLockUtility.GetKeyLock().DrivingModeOff += (sender, e) =>
      {
        OnPropertyChanged("IsDrivingModeOn");
        if (Global.UserAgent == null || Global.UserAgent.TalkStatus == GalrinorTalkStatus.Idle)
        {
          ScreenTranslation.ShowHandyDefaultDialPageV2(false);
        }
        ClosePopup();
        SetDefault();
      };

      // State changes of the MLoca list reach the screen through
      // MLocaBizStateListViewModel_PropertyChanged. Errors become a toast, and the toast is
      // dispatched to the main thread.
      MLocaBizStateListViewModel = new MLocaBizStateModel();
      MLocaBizStateListViewModel.PropertyChanged += MLocaBizStateListViewModel_PropertyChanged;
      MLocaBizStateListViewModel.Error += (sender, e) =>
      {
        Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(()
          => DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.MLocaPage_StateUpdate_Error, false));
      };

      // These four notification icon models are created here and exposed for binding. The code in
      // this class does not change them after creation.
      UnreadMessageNotifyIconViewModel = new NotifyIconViewModel();
      MissedCallNotifyIconViewModel = new NotifyIconViewModel();
      EmergencyNotifyIconViewModel = new NotifyIconViewModel();
      KeyLockNotifyIconViewModel = new NotifyIconViewModel();

      // ライセンスの認証状態が変わったタイミングで反応するメソッドを登録
      MessagingCenter.Subscribe<MLocaLicenseChangedMessage>(this, "MLocaLicenseChanged", (message) =>
      {
        // A license change reloads the state list and then re-raises the properties that depend on
        // Settings.MlocaLicensed and on that list.
        MLocaBizStateListViewModel.RefreshCommand.Execute(null);
        OnPropertyChanged("MLocaLicensed");
        OnPropertyChanged("IsVisibleMLocaButton");
        OnPropertyChanged("IsMLocaBizStateAvailable");
      });

      // Subscribes to a second message name with the same payload type and the same reaction, so a
      // service start refreshes the state list just as a license change does.
      MessagingCenter.Subscribe<MLocaLicenseChangedMessage>(this, "MLocaServiceStarted", (message) =>
      {
        MLocaBizStateListViewModel.RefreshCommand.Execute(null);
        OnPropertyChanged("MLocaLicensed");
        OnPropertyChanged("IsVisibleMLocaButton");
        OnPropertyChanged("IsMLocaBizStateAvailable");
      });

      // Post-created and post-read events are hooked only when the chat plugin has a current
      // instance. Otherwise chat notifications are not handled here.
      if (CrossChat.Current != null)
      {
        Global.ChatPostCreated += OnChatPostCreated;
        Global.ChatPostRead += OnPostChatRead;
      }

      // チャットメッセージ受信通知
      MessagingCenter.Subscribe<ChatMessage>(this, "Chat", (o) =>
      {
        // チャンネル情報取得
        Team team = Global.ChatWorkspace.Team;
        // When the channel id is not found in the workspace team, nothing is shown. Otherwise the
        // chat room opens unless a call is in progress.
        Channel channel = team.GetChannel(o.ChannelId);

        // 画面に表示
        if (channel != null) ShowChatPageIfNotTalking(channel);
      });


      // Clears the hold counter on resume so that a press that began before suspension does not
      // carry its count over.
      MessagingCenter.Subscribe<App>(this, "OnResume", (o) =>
      {
        _micPressingCount = 0;
      });

      // When app settings change, the contents and menus are rebuilt through RefreshAdminSettings,
      // which does so only when ReturnOnTime is set because this call passes endTalk false. A
      // background update check is then started.
      AppSettingUtility.AppSettingUpdated += (s, ea) =>
      {
        RefreshAdminSettings();

        // This try only guards the start of the task. Errors inside the task are handled by the
        // retry loop.
        try
        {
          // バージョンチェック
          Task.Run(async () =>
          {
            // 10秒後にチェック
            await Task.Delay(10000);

            // Waits 10 seconds, then calls UpdateAppInfo, and on an exception waits 180 seconds
            // and tries again. The loop ends only when the call returns without throwing. Each
            // AppSettingUpdated event starts its own loop.
            while (true)
            {
              try
              {
                // Reached only when UpdateAppInfo did not throw. The break ends the retry loop.
                CrossGalrinor.Current.UpdateAppInfo();
                break;
              }
              catch { } // エラー時は再試行

              // 3分後に再試行
              await Task.Delay(180000);
            }
          });
        }
        catch { } // エラーは無視
      };

      // Must come before the first CurrentContent assignment, because the setter calls
      // ChangeCanExecute on ChatCommand.
      SetupCommands();
      // Builds the first set of pages from the admin settings, before any page can be selected.
      RefreshContents();
      // Builds the main and dual-SIM menus for the first time, so the first call takes the create
      // branch.
      RefreshMenus();
      // Picks the page that matches the user agent's default peer, or the first page when there is
      // none.
      SetDefault();

      // 無操作監視
      _noOperationMonitorCts = new System.Threading.CancellationTokenSource();
      // The token source is kept in a field so that the idle loop can be cancelled. A cancelled
      // token ends the loop at its next delay or check.
      StartMonitorNoOperation(_noOperationMonitorCts.Token);

      // バッテリー情報
      MessagingCenter.Subscribe<string>(this, "BatteryInfoUpdated", (message) =>
      {
        // The message carries no data. It only makes bindings re-read the setting-backed battery
        // properties.
        OnPropertyChanged("IsBatteryInfoVisible");
        OnPropertyChanged("BatteryInfo");
      });
    }

    /// <summary>
    ///  画面表示コンテンツ
    /// </summary>
    public ObservableCollection<ContentModel> Contents { get; private set; }

    /// <summary>
    /// 表示中コンテンツ
    /// </summary>
    public ContentModel CurrentContent
    {
      // Returns the stored page, or null while SetDefault is searching or when Contents is empty.
      get
      {
        return _currentContent;
      }
      private set
      {
        // Compares references. Assigning the page that is already current does nothing and raises
        // no notifications.
        if (_currentContent != value)
        {
          _currentContent = value;

          // Clears IsSelected on every other page and then sets it on the new one, so at most one
          // page is marked as selected.
          foreach (ContentModel model in Contents)
          {
            if (model != _currentContent)
            {
              model.IsSelected = false;
            }
          }

          if (_currentContent != null)
          {
            _currentContent.IsSelected = true;
          }

          // The title, font size and MLoca availability all depend on which page is current, so
          // they are raised together.
          OnPropertyChanged("CurrentContent");
          OnPropertyChanged("ContentTitle");
          OnPropertyChanged("ContentTitleFontSize");

          OnPropertyChanged("IsVisibleMLocaButton");
          OnPropertyChanged("IsMLocaBizStateAvailable");

          // A dial page raises its own view-model property. A chat page instead refreshes the chat
          // list, which CurrentChatContentViewModel finds by type in Contents.
          if (value is not null && value.ViewModel is MainViewDialContentModel)
          {
            OnPropertyChanged("CurrentDialContentViewModel");
          }
          else if (value is not null && value.ViewModel is MainViewChatContentModel)
          {
            CurrentChatContentViewModel.RefreshListItems();
          }

          OnPropertyChanged("SelectedContentTypeIndex");

          OnPropertyChanged("IsChatAvailable");

          ((Command)ChatCommand).ChangeCanExecute();
          // The chat button's visibility depends on the page type and the dial mode, both of which
          // may have changed.
          OnPropertyChanged("IsVisibleChatButton");

          // 発信先リストの情報も入力欄と同期する
          if (ContactListViewModel is not null && CurrentDialContentViewModel is not null)
          {
            // Keeps the contact list in step with the new dial page. Each of the mode, personal
            // type and group type that differs is copied, and the list is moved to the page's
            // PeerNo. For example, switching from an Individual page to a Group page sets Mode to
            // Group and calls Move(PeerNo, true).
            if (ContactListViewModel.Mode != CurrentDialContentViewModel.DialInputViewModel.Mode)
            {
              ContactListViewModel.Mode = CurrentDialContentViewModel.DialInputViewModel.Mode;
              ContactListViewModel.Move(CurrentDialContentViewModel.DialInputViewModel.PeerNo, true);
            }
            if (ContactListViewModel.PersonalType != CurrentDialContentViewModel.DialInputViewModel.PersonalType)
            {
              ContactListViewModel.PersonalType = CurrentDialContentViewModel.DialInputViewModel.PersonalType;
              ContactListViewModel.Move(CurrentDialContentViewModel.DialInputViewModel.PeerNo, true);
            }
            if (ContactListViewModel.GroupType != CurrentDialContentViewModel.DialInputViewModel.GroupType)
            {
              ContactListViewModel.GroupType = CurrentDialContentViewModel.DialInputViewModel.GroupType;
              ContactListViewModel.Move(CurrentDialContentViewModel.DialInputViewModel.PeerNo, true);
            }
          }
        }
      }
    }

    /// <summary>
    /// タイトル
    /// </summary>
    public string ContentTitle
    {
      // A dial page shows the mode name from its input model and the chat page shows a fixed
      // resource string. No page, or any other view model, gives an empty title.
      get
      {
        if (CurrentContent == null)
        {
          return string.Empty;
        }
        else if (CurrentContent.ViewModel is MainViewDialContentModel)
        {
          MainViewDialContentModel model = CurrentContent.ViewModel as MainViewDialContentModel;
          return model.DialInputViewModel.ModeName;
        }
        else if (CurrentContent.ViewModel is MainViewChatContentModel)
        {
          return AppResources.TopMenu_MLocaChat;
        }
        else
        {
          return string.Empty;
        }
      }
    }

    /// <summary>
    /// タイトルのフォントサイズ
    /// </summary>
    public double ContentTitleFontSize
    {
      get
      {
        // Returns 27 only when the chat page is current and the UI culture is ja-JP. Every other
        // case returns 32.
        if (SelectedContentTypeIndex == _ContentTypeChat)
        {
          if (AppResources.Culture.Name == "ja-JP")
          {
            return 27;
          }
        }
        return 32;
      }
    }

    /// <summary>
    /// Null when no page is current or the current page is the chat page. Callers check for null
    /// before using the dial input.
    /// </summary>
    public MainViewDialContentModel CurrentDialContentViewModel
    {
      get
      {
        if (CurrentContent != null)
        {
          return CurrentContent.ViewModel as MainViewDialContentModel;
        }
        else
        {
          return null;
        }
      }
    }

    /// <summary>
    /// Finds the chat page in Contents whether or not it is selected, so it can be non-null while a
    /// dial page is current. It returns null when RefreshContents left the chat page out.
    /// </summary>
    public MainViewChatContentModel CurrentChatContentViewModel
    {
      get
      {
        var model= Contents.FirstOrDefault(p => p.ViewModel is MainViewChatContentModel);
        return model?.ViewModel as MainViewChatContentModel;
      }
    }

    public MainViewMenuModel MenuViewModel { get; private set; }

    public ContactListModel ContactListViewModel { get; private set; }

    public MLocaBizStateModel MLocaBizStateListViewModel { get; private set; }

    public NotifyIconViewModel MissedCallNotifyIconViewModel { get; private set; }

    public NotifyIconViewModel UnreadMessageNotifyIconViewModel { get; private set; }

    public NotifyIconViewModel EmergencyNotifyIconViewModel { get; private set; }

    public NotifyIconViewModel KeyLockNotifyIconViewModel { get; private set; }

    public MainViewMenuModel DualSimMenuViewModel { get; private set; }

    /// <summary>
    /// 下部タブメニューの選択インデックスを取得する
    /// 0：発信
    /// 1：チャット
    /// </summary>
    public int SelectedContentTypeIndex
    {
      // Returns 0 when no page is current or the view model is of an unknown type, so those cases
      // are handled as the dial page.
      get
      {
        if (CurrentContent != null)
        {
          if (CurrentContent.ViewModel is MainViewDialContentModel)
          {
            return 0;
          }
          if (CurrentContent.ViewModel is MainViewChatContentModel)
          {
            return 1;
          }
        }
        return 0;
      }
    }

    /// <summary>
    /// 選択中の機能ボタンのコマンド値
    /// </summary>
    public string CurrentFunctionButtonCommandKey
    {
      get { return _currentFunctionButtonCommandKey; }
      set
      {
        // Raises the change only when the key really changes. Repeated clears to null therefore
        // notify once.
        if (_currentFunctionButtonCommandKey != value)
        {
          _currentFunctionButtonCommandKey = value;
          OnPropertyChanged("CurrentFunctionButtonCommandKey");
        }
      }
    }

    /// <summary>
    /// チャット画面に遷移
    /// </summary>
    public ICommand ChatCommand { get; private set; }

    /// <summary>
    /// 現場状態リスト画面に遷移
    /// </summary>
    public ICommand ShowMLocaBizStateListCommand { get; private set; }

    /// <summary>
    /// 着信拒否設定
    /// </summary>
    public ICommand ShowCallRejectionSettingCommand { get; private set; }

    /// <summary>
    /// ポップアップが表示されているか
    /// </summary>
    public bool IsPopupVisible
    {
      // True when any of the five popups is open. Key routing, the MLoca availability check and
      // left/right paging all depend on this value.
      get { return IsMenuVisible || IsContactListVisible || IsMLocaBizStateListVisible || IsMLocaChatUserListVisible || IsDualSimMenuVisible; }
    }

    /// <summary>
    /// 現場管理のライセンスが有効かどうか
    /// </summary>
    public bool MLocaLicensed
    {
      // Read from settings each time. The license messages re-raise it because the setting changes
      // outside this class.
      get
      {
        return Settings.MlocaLicensed;
      }
    }

    //ボタンが表示対象かどうか
    public bool IsVisibleMLocaButton
    {
      get
      {
        // The MLoca button needs a valid license and a state list with at least one item. A null
        // list or an empty list hides it.
        if (MLocaLicensed && MLocaBizStateListViewModel is not null && MLocaBizStateListViewModel.ListItems is not null && MLocaBizStateListViewModel.ListItems.Count > 0)
        {
          return true;
        }
        else
        {
          return false;
        }
      }
    }

    //着信拒否ボタンが表示対象かどうか
    public bool IsVisibleCallRejectionButton { get; set; }

    /// <summary>
    /// Shows the display name of the current state, or the "none" resource text when there is no
    /// list or no current state.
    /// </summary>
    public string MLocaBizStateName
    {
      get
      {
        if (MLocaBizStateListViewModel is not null)
        {
          if (MLocaBizStateListViewModel.CurrentStateItem is not null)
          {
            return MLocaBizStateListViewModel.CurrentStateItem.DisplayName;
          }
        }
        return AppResources.MLoca_BizState_None;
      }
    }

    //チャットボタンが表示対象かどうか
    public bool IsVisibleChatButton
    {
      // Always visible on the chat page. On a dial page it is visible only for Individual mode, or
      // for Group mode with the Group type; channel pages and the other modes hide it.
      get
      {
        if (SelectedContentTypeIndex == _ContentTypeChat)
        {
          return true;
        }
        else
        {
          if (CurrentDialContentViewModel is null) { return false; }
          var inputView = CurrentDialContentViewModel.DialInputViewModel;
          if (inputView.Mode == DialModes.Individual || (inputView.Mode == DialModes.Group && inputView.GroupType == GroupTypes.Group))
          {
            return true;
          }
          else
          {
            return false;
          }
        }
      }
    }

    /// <summary>
    /// Hidden when the name is empty or equals the "none" resource text, which is exactly the
    /// fallback MLocaBizStateName returns.
    /// </summary>
    public bool IsVisibleMLocaBizStateName
    {
      get
      {
        if (string.IsNullOrEmpty(MLocaBizStateName) || MLocaBizStateName == AppResources.MLoca_BizState_None)
        {
          return false;
        }
        else
        {
          return true;
        }
      }
    }

    /// <summary>
    /// 個別発信かグループ発信の場合にチャット画面に遷移可能かどうかを判定する
    /// </summary>
    public bool IsChatAvailable
    {
      // On the chat page this is true once chat startup has completed. On a dial page it also
      // needs an Individual page or a Group-type group page with a non-empty PeerNo, where that
      // PeerNo resolves to a user agent that has a chat account or to a group that contains this
      // device's own user.
      get
      {
        if (SelectedContentTypeIndex == _ContentTypeChat)
        {
          return Global.ChatStartupIsCompleted;
        }
        else
        {
          if (CurrentDialContentViewModel is null) { return false; }
          else if (!Global.ChatStartupIsCompleted) { return false; }
          var inputView = CurrentDialContentViewModel.DialInputViewModel;
          if (inputView.Mode == DialModes.Individual || (inputView.Mode == DialModes.Group && inputView.GroupType == GroupTypes.Group))
          {
            if (string.IsNullOrEmpty(inputView.PeerNo))
            {
              return false;
            }
            else
            {
              // 発信先がチャットのユーザー・グループと結びついていない場合は不可
              if (inputView.Mode == DialModes.Individual)
              {
                var useragent = GetCurrnetIndividualPeerAsUserAgent();
                if (useragent is null)
                {
                  return false;
                }
                // Builds the set of chat users mapped to user-agent ids. The peer must appear
                // among its keys, compared as the string form of the user agent's Id.
                var chatUsers = Galrinor.Shared.ViewHelpers.ContactListUtility.GetChatUsers(false, false);
                var chatUserKeys = ChatUtils.GetUserAgentIds(chatUsers);
                if (!chatUserKeys.Keys.Contains(useragent.Id.ToString()))
                {
                  return false;
                }
              }
              // Global.UserAgent is non-null in this branch, because GetCurrnetGroup returns null
              // when the user agent is missing.
              if (inputView.Mode == DialModes.Group)
              {
                var group = GetCurrnetGroup();
                if (group is null) { return false; }
                bool isCurrentUserInGroup = false;
                // Converts each member's Cd to UInt16 and compares it with MyCd. Convert.ToUInt16
                // throws for values outside the UInt16 range.
                foreach (var g in group.Members)
                {
                  var localcd = Convert.ToUInt16(g.Cd);
                  if (localcd == Global.UserAgent.MyCd)
                  {
                    isCurrentUserInGroup = true;
                    break;
                  }
                }
                if (!isCurrentUserInGroup)
                {
                  return false;
                }
              }
              return true;
            }
          }
          else
          {
            return false;
          }
        }
      }
    }

    /// <summary>
    /// 現場管理機能が使用可能か
    /// </summary>
    public bool IsMLocaBizStateAvailable
    {
      get
      {
        // False while any popup is open, before chat or MLoca startup completes, while the state
        // list is busy, or when its list is null. Function-button cycling and
        // ShowMLocaBizStateList both check this value.
        return !IsPopupVisible && MLocaLicensed && Global.MLocaStartupIsCompleted && !MLocaBizStateListViewModel.IsBusy && MLocaBizStateListViewModel.ListItems is not null;
      }
    }

    /// <summary>
    /// 開発者モード時はバッテリー情報を表示する
    /// </summary>
    public bool IsBatteryInfoVisible
    {
      get
      {
        // Both the battery-info setting and developer mode must be on.
        return Settings.BatteryInfoVisible && Settings.IsDeveloperMode;
      }
    }

    /// <summary>
    /// 最新の収集情報
    /// </summary>
    public string BatteryInfo
    {
      get
      {
        // Turns a JSON object of string pairs into lines of the form "key:value" followed by CRLF.
        // For example, {"a":"1","b":"2"} becomes "a:1\r\nb:2\r\n". Text that fails to parse
        // returns the conversion-error text, and an empty setting returns the no-info text.
        string displayText = Settings.LatestBatteryInfo;
        if (!string.IsNullOrEmpty(displayText))
        {

          try
          {
            System.Collections.Generic.Dictionary<string, string> data = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, string>>(Settings.LatestBatteryInfo);
            string str = string.Empty;
            foreach (string k in data.Keys)
            {
              str += string.Format(k + ":" + data[k] + "\r\n", System.Array.Empty<Object>());
            }
            return str;
          }
          catch
          {
            return "バッテリー情報変換エラー";
          }
        }
        return "バッテリー情報なし";
      }
    }

    /// <summary>
    /// Disposes every page. Each ContentModel casts its view model to IDisposable, and the
    /// collection itself is left in place.
    /// </summary>
    public void Dispose()
    {
      foreach (var content in Contents)
      {
        content.Dispose();
      }
    }

    /// <summary>
    /// 個別・一斉・グループ選択肢の初期表示選択肢を設定する
    /// </summary>
    public void SetDefault()
    {
      // Asks the user agent for its default peer under the current call setting. A missing user
      // agent or a failed call leaves this value null, and SetDefault then falls back to the first
      // page.
      Peer defaultPeer = null;
      if (Global.UserAgent != null)
      {
        try
        {
          defaultPeer = Global.UserAgent.GetDefaultPeer(Settings.GetCallSetting());
        }
        catch (Exception ex)
        {
          EventLogger.LogError("iMESH", "Global.UserAgent.GetDefaultPeerでエラーが発生しました。", ex);
        }
      }

      // Remembers the announce file of the page before the change. The announcement at the end
      // then plays only when the kind of page changes.
      var bk = GetAnnounceFileName(CurrentContent);

      // 初期選択
      CurrentContent = null;
      // With no default peer the loop is skipped and the fallback below picks the first page.
      if (defaultPeer is not null)
      {
        // Walks Contents in layout order and takes the first dial page whose mode matches the
        // default peer. A page's IsForce must equal force-for-that-mode AND
        // ForceDifferentDestinations AND the peer's IsCompulsion. For example, a peer of mode
        // TsuuwaModeKobebet with IsCompulsion true, while ForceCallIndividual and
        // ForceDifferentDestinations are both on, selects the force Individual page. With
        // IsCompulsion false it selects the normal one.
        foreach (ContentModel content in Contents)
        {
          MainViewDialContentModel viewModel = content.ViewModel as MainViewDialContentModel;
          if (viewModel is null) { continue; }
          if (viewModel.DialInputViewModel.Mode == DialModes.Individual
            && viewModel.DialInputViewModel.PersonalType == PersonalTypes.Individual
            && defaultPeer.Mode == TsuuwaModes.TsuuwaModeKobebet
            && viewModel.DialInputViewModel.IsForce == (Settings.AdminSettings.FunctionRestrictions.ForceCallIndividual && Settings.AdminSettings.FunctionRestrictions.ForceDifferentDestinations && defaultPeer.IsCompulsion))
          {
            // PeerNo is written after the page is selected, and RecalcPersonalType runs afterwards
            // so the input can re-derive its type from the new number.
            CurrentContent = content;
            viewModel.DialInputViewModel.PeerNo = defaultPeer.No;
            viewModel.DialInputViewModel.RecalcPersonalType();
            break;
          }
          else if (viewModel.DialInputViewModel.Mode == DialModes.Individual
            && viewModel.DialInputViewModel.PersonalType == PersonalTypes.Phone
            && defaultPeer.Mode == TsuuwaModes.TsuuwaModePstn)
          {
            CurrentContent = content;
            viewModel.DialInputViewModel.PeerNo = defaultPeer.No;
            viewModel.DialInputViewModel.RecalcPersonalType();
            break;
          }
          else if (viewModel.DialInputViewModel.Mode == DialModes.All
            && defaultPeer.Mode == TsuuwaModes.TsuuwaModeAll
            && defaultPeer.No == "0"
            && viewModel.DialInputViewModel.IsForce == (Settings.AdminSettings.FunctionRestrictions.ForceCallAll && Settings.AdminSettings.FunctionRestrictions.ForceDifferentDestinations && defaultPeer.IsCompulsion))
          {
            // All mode matches only a peer whose No is "0". The group and channel branches below
            // require a No other than "0", which keeps the two apart.
            CurrentContent = content;
            break;
          }
          else if (viewModel.DialInputViewModel.Mode == DialModes.Group
            && viewModel.DialInputViewModel.GroupType == GroupTypes.Group
            && (defaultPeer.Mode == TsuuwaModes.TsuuwaModeAll || defaultPeer.Mode == TsuuwaModes.TsuuwaModeChannel)
            && defaultPeer.No != "0"
            && viewModel.DialInputViewModel.IsForce == ((Settings.AdminSettings.FunctionRestrictions.ForceCallGroup || Settings.AdminSettings.FunctionRestrictions.ForceCallChannel) && Settings.AdminSettings.FunctionRestrictions.ForceDifferentDestinations && defaultPeer.IsCompulsion))
          {
            // Group pages accept both the All and Channel peer modes. A peer No of "-1" selects
            // the page but is not copied into the input.
            CurrentContent = content;
            if (defaultPeer.No != "-1")
            {
              viewModel.DialInputViewModel.PeerNo = defaultPeer.No;
            }
            break;
          }
          else if (viewModel.DialInputViewModel.Mode == DialModes.Group
            && viewModel.DialInputViewModel.GroupType == GroupTypes.Channel
            && defaultPeer.Mode == TsuuwaModes.TsuuwaModeTalkChannel
            && defaultPeer.No != "0"
            && viewModel.DialInputViewModel.IsForce == (Settings.AdminSettings.FunctionRestrictions.ForceCallChannel && Settings.AdminSettings.FunctionRestrictions.ForceDifferentDestinations && defaultPeer.IsCompulsion))
          {
            CurrentContent = content;
            viewModel.DialInputViewModel.PeerNo = defaultPeer.No;
            break;
          }
          else if (viewModel.DialInputViewModel.Mode == DialModes.Dispatcher
            && (defaultPeer.Mode == TsuuwaModes.TsuuwaModeOperator || defaultPeer.Mode == TsuuwaModes.TsuuwaModeOperatorAll)
            && viewModel.DialInputViewModel.IsForce == (Settings.AdminSettings.FunctionRestrictions.ForceCallDispatcher && Settings.AdminSettings.FunctionRestrictions.ForceDifferentDestinations && defaultPeer.IsCompulsion))
          {
            // The dispatcher page holds a label resource as its PeerNo rather than a number, and
            // OperatorAll chooses the all-dispatcher label.
            CurrentContent = content;
            if (defaultPeer.Mode == TsuuwaModes.TsuuwaModeOperatorAll)
            {
              viewModel.DialInputViewModel.PeerNo = AppResources.Label_TalkMode_OperatorAll;
            }
            else
            {
              viewModel.DialInputViewModel.PeerNo = AppResources.Label_TalkMode_Operator;
            }
            break;
          }
          else if (viewModel.DialInputViewModel.Mode == DialModes.Monitoring
            && defaultPeer.Mode == TsuuwaModes.TsuuwaModeRandomCalling)
          {
            // Monitoring has no force variant, so IsForce is not compared here.
            CurrentContent = content;
            viewModel.DialInputViewModel.PeerNo = defaultPeer.No;
            break;
          }
          else if (viewModel.DialInputViewModel.Mode == DialModes.Around
            && defaultPeer.Mode == TsuuwaModes.TsuuwaModeShuhenAll
            && viewModel.DialInputViewModel.IsForce == (Settings.AdminSettings.FunctionRestrictions.ForceCallAround && Settings.AdminSettings.FunctionRestrictions.ForceDifferentDestinations && defaultPeer.IsCompulsion))
          {
            // Around mode sets no PeerNo and only the page is selected.
            CurrentContent = content;
            break;
          }
        }
      }

      // デフォルトの発信先が見つからない場合は1つ目のコンテンツを選択
      if (CurrentContent is null)
      {
        // Returns null when Contents is empty, and CurrentContent then stays null.
        CurrentContent = Contents.FirstOrDefault();
      }

      // 機能ボタン選択は初期化
      CurrentFunctionButtonCommandKey = null;
      //現在表示されている画面が発信画面である場合には、発信先リストの位置を発信先に合わせる
      if (CurrentDialContentViewModel is not null && CurrentDialContentViewModel.DialInputViewModel is not null)
      {
        // Moves the contact list to the chosen PeerNo so that its highlight matches the input.
        ContactListViewModel.Move(CurrentDialContentViewModel.DialInputViewModel.PeerNo, true);
      }
      // Raised again because PeerNo was written after the setter had already run, and chat
      // availability and the title depend on it.
      OnPropertyChanged("IsChatAvailable");
      OnPropertyChanged("IsMLocaBizStateAvailable");
      OnPropertyChanged("ContentTitle");
      OnPropertyChanged("CurrentContent");

      // Announces only when the file name differs. For example, a change from "kobetsu.wav" to
      // "group.wav" plays an announcement, while a reset onto the same kind of page stays silent.
      if (bk != GetAnnounceFileName(CurrentContent)) VoiceAnnounce();
    }

    /// <summary>
    /// Rebuilds the pages, closes popups, reselects the default page and refreshes the menus, but
    /// only when endTalk or ReturnOnTime is true. The work always runs on the main thread: it runs
    /// directly when already there and is dispatched otherwise.
    /// </summary>
    public override void RefreshAdminSettings(bool endTalk = false, bool showWaitMessage = true)
    {
      EventLogger.LogTrace("iMESH", "MainViewModel.RefreshAdminSettings IsPopupVisible=" + IsPopupVisible.ToString() + " IsMainThread=" + Plugin.XamarinUtil.MainThread.IsMainThread.ToString());

      if (Plugin.XamarinUtil.MainThread.IsMainThread)
      {
        if (endTalk || Settings.ReturnOnTime)
        {
          RefreshContents();
          ClosePopup();
          SetDefault();

          // サブメニューを更新する
          RefreshSubMenu();

          // Raised last because RefreshContents replaces the Contents collection with a new
          // instance that bindings must pick up.
          OnPropertyChanged("Contents");
        }
      }
      else
      {
        Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(() =>
        {
          if (endTalk || Settings.ReturnOnTime)
          {
            RefreshContents();
            ClosePopup();
            SetDefault();

            // サブメニューを更新する
            RefreshSubMenu();

            OnPropertyChanged("Contents");
          }
        });
      }
    }

    /// <summary>
    /// Returns true when the event was handled here. Every key updates the idle timestamp read by
    /// the idle loop.
    /// </summary>
    public bool OnKeyEvent(KeyEvent keyEvent)
    {
      EventLogger.LogTrace("iMESH", "MainViewModel.OnKeyEvent KeyCode=" + keyEvent.KeyCode);

      // 最終キー操作時刻
      _lastOperationTime = DateTime.Now;

      // The asterisk and centre keys keep the highlighted function button, since they cycle it and
      // run it. Any other key clears the highlight.
      if (keyEvent.KeyCode != "AstKeyDown"
        && keyEvent.KeyCode != "AstKeyUp"
        && keyEvent.KeyCode != "CenterKeyDown"
        && keyEvent.KeyCode != "CenterKeyUp"
        )
      {
        CurrentFunctionButtonCommandKey = null;
      }

      bool result = false;
      switch (keyEvent.KeyCode)
      {
        case "LeftKeyDown":
          // Left and right page through Contents with wrap-around, but not while a popup is open
          // or while the key is held.
          if (!IsPopupVisible && !keyEvent.Hold)
          {
            SwitchContent(-1);
            result = true;
          }
          break;
        case "RightKeyDown":
          if (!IsPopupVisible && !keyEvent.Hold)
          {
            SwitchContent(1);
            result = true;
          }
          break;
        // After release, chat availability is re-evaluated, because the matching key-down may have
        // changed PeerNo without refreshing it.
        case "UpKeyUp":
          OnPropertyChanged("IsChatAvailable");
          ((Command)ChatCommand).ChangeCanExecute();
          result = true;
          break;
        case "UpKeyDown":
          // When no popup is open, the contact-list setting is on and driving mode is off, Up
          // opens a list: the chat user list on the chat page, the contact list elsewhere.
          // Otherwise Up moves within whichever popup is open.
          if (!IsPopupVisible && Settings.UseContactList && !IsDrivingModeOn) //運転規制ON時はドロップダウンが表示されないようにしている
          {
            if (SelectedContentTypeIndex == _ContentTypeChat)
            {
              ShowChatUserListIfMatchedCondition(keyEvent.KeyCode);
            }
            else
            {
              //発信リスト表示
              ShowContactListIfMatchedCondition(keyEvent.KeyCode);
            }
          }
          else if (IsMenuVisible)
          {
            MenuViewModel.MovePrev();
          }
          else if (IsDualSimMenuVisible)
          {
            DualSimMenuViewModel.MovePrev();
          }
          else if (IsContactListVisible)
          {
            // アイテムリストに対する上キーの割り当て
            if (this.ContactListViewModel.SelectedListItem.Item is Plugin.Galrinor.Models.UserAgent)
            {
              // MovePrev takes the key of the current item: a user agent's or group's Cd as a
              // string, otherwise the item's display name.
              ContactListViewModel.MovePrev(((Plugin.Galrinor.Models.UserAgent)this.ContactListViewModel.SelectedListItem.Item).Cd.ToString());
            }
            else if (this.ContactListViewModel.SelectedListItem.Item is Plugin.Galrinor.Models.Group)
            {
              ContactListViewModel.MovePrev(((Plugin.Galrinor.Models.Group)this.ContactListViewModel.SelectedListItem.Item).Cd.ToString());
            }
            else
            {
              ContactListViewModel.MovePrev(this.ContactListViewModel.SelectedListItem.DisplayName);
            }
          }
          else if (IsMLocaChatUserListVisible)
          {
            CurrentChatContentViewModel.PersonalListModel.MovePrev();
          }
          else if (IsMLocaBizStateListVisible)
          {
            MLocaBizStateListViewModel.MovePrev();
          }
          else
          {
            // Reached with no popup open when the contact-list setting is off or driving mode is
            // on. Up then steps the chat user list or the dial peer in place, without opening a
            // list.
            if (SelectedContentTypeIndex == _ContentTypeChat)
            {
              // チャットコンタクトリストスクロール
              CurrentChatContentViewModel.PersonalListModel.MovePrev();
              // チャットユーザーを更新する
              SetChatUserNameFromChatPersonalListItem();
            }
            else if (ContactListViewModel is not null)
            {
              //発信設定情報の移動
              ContactListViewModel.MovePrev(CurrentDialContentViewModel.DialInputViewModel.PeerNo);
              //発信設定情報の更新
              SetDialNumberFromContactListItem(false);
            }
          }
          // Up is consumed in every branch, even when nothing moved.
          result = true;
          break;
        case "DownKeyUp":
          OnPropertyChanged("IsChatAvailable");
          ((Command)ChatCommand).ChangeCanExecute();
          result = true;
          break;
        // Mirrors UpKeyDown with MoveNext, including the branch that opens a list and the in-place
        // stepping when no popup is open.
        case "DownKeyDown":
          if (!IsPopupVisible && Settings.UseContactList && !IsDrivingModeOn)//運転規制ON時はドロップダウンが表示されないようにしている
          {
            if (SelectedContentTypeIndex == _ContentTypeChat)
            {
              ShowChatUserListIfMatchedCondition(keyEvent.KeyCode);
            }
            else
            {
              //発信リスト表示
              ShowContactListIfMatchedCondition(keyEvent.KeyCode);
            }
          }
          else if (IsMenuVisible)
          {
            MenuViewModel.MoveNext();
          }
          else if (IsDualSimMenuVisible)
          {
            DualSimMenuViewModel.MoveNext();
          }
          else if (IsContactListVisible)
          {
            // アイテムリストに対する下キーの割り当て
            if (this.ContactListViewModel.SelectedListItem.Item is Plugin.Galrinor.Models.UserAgent)
            {
              // Uses the same item-key rule as the Up case: a Cd string for user agents and
              // groups, the display name otherwise.
              ContactListViewModel.MoveNext(((Plugin.Galrinor.Models.UserAgent)this.ContactListViewModel.SelectedListItem.Item).Cd.ToString());
            }
            else if (this.ContactListViewModel.SelectedListItem.Item is Plugin.Galrinor.Models.Group)
            {
              ContactListViewModel.MoveNext(((Plugin.Galrinor.Models.Group)this.ContactListViewModel.SelectedListItem.Item).Cd.ToString());
            }
            else
            {
              ContactListViewModel.MoveNext(this.ContactListViewModel.SelectedListItem.DisplayName);
            }

          }
          else if (IsMLocaChatUserListVisible)
          {
            CurrentChatContentViewModel.PersonalListModel.MoveNext();
          }
          else if (IsMLocaBizStateListVisible)
          {
            MLocaBizStateListViewModel.MoveNext();
          }
          else
          {
            if (SelectedContentTypeIndex == _ContentTypeChat)
            {
              // チャットコンタクトリストスクロール
              CurrentChatContentViewModel.PersonalListModel.MoveNext();
              // チャットユーザーを更新する
              SetChatUserNameFromChatPersonalListItem();
            }
            else if (ContactListViewModel is not null)
            {
              //発信設定情報の移動
              ContactListViewModel.MoveNext(CurrentDialContentViewModel.DialInputViewModel.PeerNo);
              //発信設定情報の更新
              SetDialNumberFromContactListItem(false);
            }
          }
          // Down is consumed in every branch, even when nothing moved.
          result = true;
          break;
        // The centre key confirms the open popup, then runs the highlighted function button, and
        // otherwise places a call or opens chat for the current page.
        case "CenterKeyDown":
          if (IsMenuVisible)
          {
            // Runs the highlighted menu item through ExecuteCommand, which raises Executed and so
            // reaches OnMenuSelected.
            if (MenuViewModel.SelectedListItem != null)
            {
              MenuViewModel.ExecuteCommand.Execute(MenuViewModel.SelectedListItem.Key);
            }
          }
          else if (IsDualSimMenuVisible)
          {
            if (DualSimMenuViewModel.SelectedListItem != null)
            {
              DualSimMenuViewModel.ExecuteCommand.Execute(DualSimMenuViewModel.SelectedListItem.Key);
            }
          }
          else if (IsMLocaBizStateListVisible)
          {
            MLocaBizStateModel.ListItem item = MLocaBizStateListViewModel.SelectedListItem;
            // The item is read before the worker task starts, so a selection change while the
            // upload runs does not affect it. The upload runs only when UploadCommand.CanExecute
            // allows that value.
            Task.Run(async () =>
            {
              if (item != null)
              {
                if (MLocaBizStateListViewModel.UploadCommand.CanExecute(item.Value))
                {
                  await MLocaBizStateListViewModel.UploadButtonStateAsync(item.Value);
                }
              }
            });
          }
          else
          {
            if (IsContactListVisible)
            {
              // The contact list handles the key itself. Only a return of "CenterKeyDown" means a
              // confirmed choice; the key is consumed either way.
              string result_text = ContactListViewModel.HandleKeyEvent(keyEvent.KeyCode);
              if (result_text == "CenterKeyDown")
              {
                //発信設定情報の更新
                SetDialNumberFromContactListItem();
                //発信先リストを閉じる
                ClosePopup();
              }
              result = true;
              break;
            }
            else if (IsMLocaChatUserListVisible)
            {
              // A confirmed chat user is stored and the list closed, and handling then falls
              // through to the function-button and page logic below. On the chat page the same
              // press then opens the chat room.
              string result_text = CurrentChatContentViewModel.PersonalListModel.HandleKeyEvent(keyEvent.KeyCode);
              if (result_text == "CenterKeyDown")
              {
                // ユーザー（表示、値）を更新する
                SetChatUserNameFromChatPersonalListItem();
                // ユーザーリストを閉じる
                ClosePopup();
              }
              else
              {
                result = true;
                break;
              }
            }
            // A highlighted function button takes priority over calling. The key is cleared after
            // it runs.
            if (CurrentFunctionButtonCommandKey != null)
            {
              switch (CurrentFunctionButtonCommandKey)
              {
                case _FunctionButtonCommandKeyChat:
                  ShowChatTalkPage(true);
                  break;
                case _FunctionButtonCommandKeyMLocaBizState:
                  ShowMLocaBizStateList();
                  break;
                case _FunctionButtonCommandKeyCallRejection:
                  ShowCallRejectionSetting();
                  break;
              }

              CurrentFunctionButtonCommandKey = null;
            }
            else if (SelectedContentTypeIndex == _ContentTypeDial)
            {
                // With press-to-talk set to long press, the centre key does not call.
                if (Settings.LongPressToTalk)
                  break;
                // 宛先番号の入力状態に即して発信する
                if (CurrentDialContentViewModel is not null && Global.UserAgent is not null)
                {
                  // _pageShowBlocking stops a second call while one is starting. The callback
                  // passed to CallAsync clears it.
                  if (_pageShowBlocking) { break; }

                  _pageShowBlocking = true;

                  // 強制発信
                  bool isForce = CurrentDialContentViewModel.DialInputViewModel.CanForce();
                  // Starts from CanForce. When ForceDifferentDestinations is on, a non-force page
                  // turns forcing off. When it is off, the CanForce result is used as is.
                  if (Settings.AdminSettings.FunctionRestrictions.ForceDifferentDestinations)
                  {
                    if (!CurrentDialContentViewModel.DialInputViewModel.IsForce)
                      isForce = false;
                  }

                  // The call task is not awaited, so the key handler returns at once.
                  var talkingTask = CurrentDialContentViewModel.DialInputViewModel.CallAsync(() =>
                  {
                    // 発信後に解除
                    _pageShowBlocking = false;
                  }, isForce, true);
                }
            }
            else if (SelectedContentTypeIndex == _ContentTypeChat)
            {
                // On the chat page the centre key opens the chat room for the selected user.
                ShowChatTalkPage(true);
              break;
            }
          }
          result = true;
          break;
        // All three keys share one handler and are told apart by KeyCode where the behaviour
        // differs.
        case "MicPressed":
        case "CallKeyDown":
        case "MicPressHold":
                // 発信先リスト表示中は発信先を確定してリストを閉じる
                if (IsContactListVisible)
                {
                    // 発信先番号を設定し発信先リストを閉じる
                    SetDialNumberFromContactListItem();
                    // Confirms the highlighted contact as the peer and closes the list. Handling
                    // continues to the call step below, so the same press also calls that peer.
                    ClosePopup();
                }
                else
                {
                    // 現場状態リスト表示中はリストを閉じる
                    if (keyEvent.KeyCode != "CallKeyDown" && IsMLocaBizStateListVisible)
                    {
                        // MicPressed and MicPressHold close an open MLoca state list without
                        // calling; CallKeyDown does not take this path. ReturnOnTime also resets
                        // to the default page.
                        ClosePopup();
                        if (Settings.ReturnOnTime)
                        {
                            SetDefault();
                        }
                        result = true;
                        break;
                    }
                    // 不在着信がある場合は履歴画面を表示
                    if (keyEvent.KeyCode == "MicPressed" && Settings.NotificationMissedCallBackEnable && !IsDrivingModeOn)
                    {
                        // A single MicPressed while missed calls exist opens the history page
                        // instead of calling, unless missed-call callback is disabled or driving
                        // mode is on.
                        var missedCallTalkLogs = Global.UserAgent.GetMissedCallTalkLog();
                        if (missedCallTalkLogs is not null && missedCallTalkLogs.Count > 0)
                        {
                            ScreenTranslation.ShowModalPageAsync(() =>
                            {
                                _pageShowBlocking = false;
                                CloseMenu();
                            }, () => new HistoryPage(), isShowDrivingModeOnMessage: true);
                            break;
                        }
                    }
                }
                // Calls only when no popup is open at this point, which includes the case where
                // the contact list was just closed above.
                if (!IsPopupVisible)
                {
                    // With long press to talk, CallKeyDown does not call. The mic events still
                    // can.
                    if (keyEvent.KeyCode == "CallKeyDown" && Settings.LongPressToTalk)
                        break;
                    // 発信する
                    if (CurrentDialContentViewModel is not null && Global.UserAgent is not null)
                    {
                        // CanCall decides first, then hold events are throttled by
                        // _micPressingCount.
                        bool canCall = CurrentDialContentViewModel.DialInputViewModel.CanCall();
                        // For a hold, only counts 0, 50, 100 and so on may call. With long press
                        // to talk, the first repeat (RepeatCount 1) may also call. For example,
                        // MicPressed at count 0 calls and the count becomes 1; holds at counts 1
                        // to 49 are blocked, and the hold at count 50 may call again.
                        if (keyEvent.KeyCode == "MicPressHold")
                        {
                            // 長押し中は50回に1回だけ発信する
                            if (_micPressingCount % 50 != 0 && !(Settings.LongPressToTalk && keyEvent.RepeatCount == 1))
                                canCall = false;
                        }
                        if (canCall)
                        {
                            // Also blocks while an earlier call is still starting, so throttled
                            // hold events cannot stack up calls.
                            if (_pageShowBlocking) { break; }

                            _pageShowBlocking = true;

                            // 強制発信
                            var isForce = false;
                            // This path forces only when ForceDifferentDestinations is on and the
                            // page is a force page that CanForce allows. When the setting is off,
                            // it never forces, unlike the centre-key path.
                            if (Settings.AdminSettings.FunctionRestrictions.ForceDifferentDestinations)
                            {
                                if (CurrentDialContentViewModel.DialInputViewModel.IsForce && CurrentDialContentViewModel.DialInputViewModel.CanForce())
                                    isForce = true;
                            }
                            var talkingTask = CurrentDialContentViewModel.DialInputViewModel.CallAsync(() =>
                            {
                                // 発信後に解除
                                _pageShowBlocking = false;
                            }, isForce, true);
                        }
                        // Counts every mic or call event handled here, whether or not a call was
                        // placed.
                        _micPressingCount++;
                    }
                }
                result = true;
        break;
        // Announces the key and then appends "#" to the dial input when no popup is open. In an
        // open list the list handles the key, and the event counts as handled only when the list
        // returns an empty string.
        case "SharpKeyDown":
                // 押下キーを音声アナウンスする
                VoiceAnnounceKey(keyEvent.KeyCode);
                if (!IsPopupVisible)
                {
                    if (CurrentDialContentViewModel is not null)
                    {
                        CurrentDialContentViewModel.DialInputViewModel.PressNumKey("#");
                        result = true;
                    }
                }
                else if (IsContactListVisible)
                {
                    string result_text = ContactListViewModel.HandleKeyEvent(keyEvent.KeyCode);
                    if (result_text == string.Empty)
                    {
                        result = true;
                    }
                }
                else if (IsMLocaChatUserListVisible)
                {
                    string result_text = CurrentChatContentViewModel.PersonalListModel.HandleKeyEvent(keyEvent.KeyCode);
                    if (result_text == string.Empty)
                    {
                        result = true;
                    }
                }
                break;
            // With a popup open, Back closes the contact list or chat user list only when that
            // list returns "Back". Other popups close at once.
            case "Back":
                if (IsPopupVisible)
                {
                    if (IsContactListVisible)
                    {
                        string result_text = ContactListViewModel.HandleKeyEvent(keyEvent.KeyCode);
                        if (result_text == "Back")
                        {
                            //発信先リストを閉じる
                            ClosePopup();
                        }
                    }
                    else if (IsMLocaChatUserListVisible)
                    {
                        string result_text = CurrentChatContentViewModel.PersonalListModel.HandleKeyEvent(keyEvent.KeyCode);
                        if (result_text == "Back")
                        {
                            //チャットユーザーリストを閉じる
                            ClosePopup();
                        }
                    }
                    else
                    {
                        ClosePopup();
                    }
                }
                else if (CurrentDialContentViewModel is not null)
                {
                    // With no popup open, Back clears the dial input and moves the contact list to
                    // the cleared PeerNo.
                    CurrentDialContentViewModel.DialInputViewModel.Clear();
                    ContactListViewModel.Move(CurrentDialContentViewModel.DialInputViewModel.PeerNo, true);
                    OnPropertyChanged("ContentTitle");
                }
                result = true;
                break;
            // The Menu key closes an open popup using the same rules as Back. Otherwise it opens
            // the main menu, unless driving mode is on.
            case "Menu":
                if (IsPopupVisible)
                {
                    if (IsContactListVisible)
                    {
                        string result_text = ContactListViewModel.HandleKeyEvent(keyEvent.KeyCode);
                        if (result_text == "Back")
                        {
                            //発信先リストを閉じる
                            ClosePopup();
                        }
                    }
                    else if (IsMLocaChatUserListVisible)
                    {
                        string result_text = CurrentChatContentViewModel.PersonalListModel.HandleKeyEvent(keyEvent.KeyCode);
                        if (result_text == "Back")
                        {
                            //チャットユーザーリストを閉じる
                            ClosePopup();
                        }
                    }
                    else
                    {
                        ClosePopup();
                    }
                }
                else
                {
                    if (!IsPopupVisible && !IsDrivingModeOn)
                    {
                        ShowMenu();
                    }
                }
                result = true;
                break;
            // With no popup open and driving mode off, the asterisk key steps the function-button
            // highlight. In an open list the list handles it, and the event counts as handled when
            // the list returns an empty string.
            case "AstKeyDown":
                if (!IsPopupVisible && !IsDrivingModeOn)
                {
                    MoveNextFunctionButtonCommand();
                    result = true;
                }
                else if (IsContactListVisible)
                {
                    string result_text = ContactListViewModel.HandleKeyEvent(keyEvent.KeyCode);
                    if (result_text == string.Empty)
                    {
                        result = true;
                    }
                }
                else if (IsMLocaChatUserListVisible)
                {
                    string result_text = CurrentChatContentViewModel.PersonalListModel.HandleKeyEvent(keyEvent.KeyCode);
                    if (result_text == string.Empty)
                    {
                        result = true;
                    }
                }
                break;
            case "AstKeyUp":
                // Key-up events are forwarded to the open list so it can pair them with the
                // earlier key-down. They are always reported as handled.
                if (IsContactListVisible)
                {
                    ContactListViewModel.HandleKeyEvent(keyEvent.KeyCode);
                }
                else if (IsMLocaChatUserListVisible)
                {
                    CurrentChatContentViewModel.PersonalListModel.HandleKeyEvent(keyEvent.KeyCode);
                }
                result = true;
                break;
            case "CenterKeyUp":
                if (IsContactListVisible)
                {
                    ContactListViewModel.HandleKeyEvent(keyEvent.KeyCode);
                }
                else if (IsMLocaChatUserListVisible)
                {
                    CurrentChatContentViewModel.PersonalListModel.HandleKeyEvent(keyEvent.KeyCode);
                }
                result = true;
                break;
        }

        // 通話ボタンの長押しカウントリセット
        if (keyEvent.KeyCode != "MicPressed" && keyEvent.KeyCode != "MicPressHold")
        {
            // Any key code other than MicPressed and MicPressHold resets the hold counter, so the
            // next press starts again at a count of 0.
            _micPressingCount = 0;
        }

        return result;
    }

    /// <summary>
    /// Handles a number key: it resets the hold counter and the function-button highlight,
    /// refreshes the idle timestamp, then sends the digit to an open list or to the dial input.
    /// </summary>
    public bool OnNumKeyEvent(NumKeyEventArgs e)
    {
      // 通話ボタンの長押しカウントリセット
      _micPressingCount = 0;

      // 最終キー操作時刻
      _lastOperationTime = DateTime.Now;

      CurrentFunctionButtonCommandKey = null;

      // The contact list and chat user list take the digit for their own search. Any other open
      // popup is closed and the digit is consumed.
      if (IsPopupVisible)
      {
        if (IsContactListVisible)
        {
          // 発信先リストに数字キーを渡す
          ContactListViewModel.HandleNumKeyEvent(e);
        }
        else if (IsMLocaChatUserListVisible)
        {
          // チャットユーザーリストに数字キーを渡す
          CurrentChatContentViewModel.PersonalListModel.HandleNumKeyEvent(e);
        }
        else
        {
          ClosePopup();
        }
        return true;
      }

      {
        // Only values 0 to 9 can switch the page and play an announcement. Other values skip this
        // block but still reach PressNumKey below.
        if (e.Num >= 0 && e.Num <= 9)
        {
          // A digit typed on the chat page, or on an All, Dispatcher or Around page, moves to the
          // first Individual page in layout order, which may be a phone or force page. When no
          // Individual page exists the current page stays.
          if (SelectedContentTypeIndex == _ContentTypeChat || (SelectedContentTypeIndex == _ContentTypeDial &&
            (CurrentDialContentViewModel.DialInputViewModel.Mode == DialModes.All
            || CurrentDialContentViewModel.DialInputViewModel.Mode == DialModes.Dispatcher
            || CurrentDialContentViewModel.DialInputViewModel.Mode == DialModes.Around)))
          {
            // 個別発信画面に切り替える
            ContentModel model = Contents.FirstOrDefault(p => p.ViewModel is MainViewDialContentModel && ((MainViewDialContentModel) p.ViewModel).DialInputViewModel.Mode == DialModes.Individual);
            if (model is not null)
            {
              CurrentContent = model;
              OnPropertyChanged("ContentTitle");
              OnPropertyChanged("CurrentContent");
            }
          }

          // Plays the spoken digit, subject to the same idle and setting checks as page
          // announcements.
          VoiceAnnounceKey(e.Num.ToString());
        }

        if (CurrentDialContentViewModel is not null)
        {
          // Appends the digit, keeps the contact list highlight on the new PeerNo and refreshes
          // the title. Returns false when no dial page is current.
          CurrentDialContentViewModel.DialInputViewModel.PressNumKey(e.Num.ToString());

          ContactListViewModel.Move(CurrentDialContentViewModel.DialInputViewModel.PeerNo, true);

          OnPropertyChanged("ContentTitle");

          return true;
        }
        else
        {
          return false;
        }
      }
    }

    //ポップアップを閉じる
    internal void ClosePopup()
    {
      // Each close method does nothing when its popup is already closed, so this is a blanket
      // reset.
      CloseMenu();
      CloseContactList();
      CloseMLocaBizStateList();
      CloseChatUserList();
    }

    /// <summary>
    /// 発信先リストの選択項目を発信先に設定する
    /// </summary>
    /// <param name="chatAvailableRefresh"></param>
    internal void SetDialNumberFromContactListItem(bool chatAvailableRefresh = true)
    {
      // Copies the highlighted item into PeerNo: a user agent's or group's Cd as a string,
      // otherwise its display name. Nothing changes when no item is highlighted or no dial page is
      // current.
      ContactListModel.ListItem current = ContactListViewModel.SelectedListItem;
      if (current == null)
      {
        return;
      }
      if (CurrentDialContentViewModel is not null)
      {
        if (current.Item is UserAgent)
        {
          CurrentDialContentViewModel.DialInputViewModel.PeerNo = ((UserAgent)current.Item).Cd.ToString();
        }
        else if (current.Item is Group)
        {
          CurrentDialContentViewModel.DialInputViewModel.PeerNo = ((Group)current.Item).Cd.ToString();
        }
        else
        {
          CurrentDialContentViewModel.DialInputViewModel.PeerNo = current.DisplayName;
        }

        // The Up and Down handlers pass false and leave the refresh to the matching key-up event.
        if (chatAvailableRefresh)
        {
          OnPropertyChanged("IsChatAvailable");
          ((Command)ChatCommand).ChangeCanExecute();
        }
      }
    }

    /// <summary>
    /// Makes the focused chat list entry the selected chat user. Nothing changes when there is no
    /// chat page or no focused entry.
    /// </summary>
    internal void SetChatUserNameFromChatPersonalListItem()
    {

      ChatPersonalListModel.ListItem current = CurrentChatContentViewModel?.PersonalListModel?.FocusedListItem;
      if (current == null) { return; }
      CurrentChatContentViewModel.PersonalListModel.SelectedListItem = current;
    }

    /// <summary>
    /// Reconciles Contents with the admin settings. A snapshot of the current pages is taken; each
    /// enabled mode removes its matching page from the snapshot, or creates a page and adds it to
    /// Contents when none matches. Pages left in the snapshot are then removed and disposed. For
    /// example, turning Group off leaves the group page in the snapshot, so it is dropped.
    /// </summary>
    private void RefreshContents()
    {
      if (Contents == null)
      {
        Contents = new ObservableCollection<ContentModel>();
      }

      var currentItems = Contents.ToList();

      // The dispatcher page is enabled by either dispatcher flag, and its PeerNo is set to the
      // matching label rather than a number.
      if (Settings.AdminSettings.FunctionRestrictions.TalkModeDispatcher || Settings.AdminSettings.FunctionRestrictions.TalkModeDispatcherAll)
      {
        var exists = currentItems.FirstOrDefault(p => IsDialModeEquals(p, DialModes.Dispatcher, null, null, false));
        if (exists is not null)
        {
          currentItems.Remove(exists);
        }
        else
        {
          exists = CreateContentModel(DialModes.Dispatcher, AppSettingUtility.GetMenuContentIndex(MenuContents.Dispatcher));
          var model = exists.ViewModel as MainViewDialContentModel;
          if (Settings.AdminSettings.FunctionRestrictions.TalkModeDispatcher)
          {
            model.DialInputViewModel.PeerNo = AppResources.Label_TalkMode_Operator;
          }
          else if (Settings.AdminSettings.FunctionRestrictions.TalkModeDispatcherAll)
          {
            model.DialInputViewModel.PeerNo = AppResources.Label_TalkMode_OperatorAll;
          }
          Contents.Add(exists);
        }
      }
      // Every force variant needs its mode enabled, the matching force flag and
      // ForceDifferentDestinations all at once.
      if ((Settings.AdminSettings.FunctionRestrictions.TalkModeDispatcher || Settings.AdminSettings.FunctionRestrictions.TalkModeDispatcherAll) && Settings.AdminSettings.FunctionRestrictions.ForceCallDispatcher && Settings.AdminSettings.FunctionRestrictions.ForceDifferentDestinations)
      {
        var exists = currentItems.FirstOrDefault(p => IsDialModeEquals(p, DialModes.Dispatcher, null, null, true));
        if (exists is not null)
        {
          currentItems.Remove(exists);
        }
        else
        {
          exists = CreateContentModel(DialModes.Dispatcher, AppSettingUtility.GetMenuContentIndex(MenuContents.Dispatcher), null, null, true);
          var model = exists.ViewModel as MainViewDialContentModel;
          if (Settings.AdminSettings.FunctionRestrictions.TalkModeDispatcher)
          {
            model.DialInputViewModel.PeerNo = AppResources.Label_TalkMode_Operator;
          }
          else if (Settings.AdminSettings.FunctionRestrictions.TalkModeDispatcherAll)
          {
            model.DialInputViewModel.PeerNo = AppResources.Label_TalkMode_OperatorAll;
          }
          Contents.Add(exists);
        }
      }

      if (Settings.AdminSettings.FunctionRestrictions.TalkModeAll)
      {
        var exists = currentItems.FirstOrDefault(p => IsDialModeEquals(p, DialModes.All, null, null, false));
        if (exists is not null)
        {
          currentItems.Remove(exists);
        }
        else
        {
          Contents.Add(CreateContentModel(DialModes.All, AppSettingUtility.GetMenuContentIndex(MenuContents.All)));
        }
      }

      if (Settings.AdminSettings.FunctionRestrictions.TalkModeAll && Settings.AdminSettings.FunctionRestrictions.ForceCallAll && Settings.AdminSettings.FunctionRestrictions.ForceDifferentDestinations)
      {
        var exists = currentItems.FirstOrDefault(p => IsDialModeEquals(p, DialModes.All, null, null, true));
        if (exists is not null)
        {
          currentItems.Remove(exists);
        }
        else
        {
          Contents.Add(CreateContentModel(DialModes.All, AppSettingUtility.GetMenuContentIndex(MenuContents.All), null, null, true));
        }
      }

      if (Settings.AdminSettings.FunctionRestrictions.TalkModeIndividual)
      {
        // The snapshot lookup includes the personal type, so the Individual page and the phone
        // page, which share Individual mode, are matched separately.
        var exists = currentItems.FirstOrDefault(p => IsDialModeEquals(p, DialModes.Individual, null, PersonalTypes.Individual, false));
        if (exists is not null)
        {
          currentItems.Remove(exists);
        }
        else
        {
          var newItem = CreateContentModel(DialModes.Individual, AppSettingUtility.GetMenuContentIndex(MenuContents.Individual), null, PersonalTypes.Individual);
          Contents.Add(newItem);
          // Only Individual and Group-type pages subscribe to PeerNo changes, because those are
          // the modes that IsChatAvailable can accept.
          if (newItem.ViewModel is MainViewDialContentModel)
          {
            (newItem.ViewModel as MainViewDialContentModel).DialInputViewModel.PropertyChanged += DialInputViewModel_PropertyChanged;
          }
        }
      }

      if (Settings.AdminSettings.FunctionRestrictions.TalkModeIndividual && Settings.AdminSettings.FunctionRestrictions.ForceCallIndividual && Settings.AdminSettings.FunctionRestrictions.ForceDifferentDestinations)
      {
        var exists = currentItems.FirstOrDefault(p => IsDialModeEquals(p, DialModes.Individual, null, PersonalTypes.Individual, true));
        if (exists is not null)
        {
          currentItems.Remove(exists);
        }
        else
        {
          var newItem = CreateContentModel(DialModes.Individual, AppSettingUtility.GetMenuContentIndex(MenuContents.Individual), null, PersonalTypes.Individual, true);
          Contents.Add(newItem);
          if (newItem.ViewModel is MainViewDialContentModel)
          {
            (newItem.ViewModel as MainViewDialContentModel).DialInputViewModel.PropertyChanged += DialInputViewModel_PropertyChanged;
          }
        }
      }

      if (Settings.AdminSettings.FunctionRestrictions.TalkModeIpTalk)
      {
        // The phone page needs both the IP talk flag and PstnOn being true in the user-agent info.
        // A null info leaves the page out.
        if (Global.UserAgentInfo?.PstnOn == true)
        {
          var exists = currentItems.FirstOrDefault(p => IsDialModeEquals(p, DialModes.Individual, null, PersonalTypes.Phone, false));
          if (exists is not null)
          {
            currentItems.Remove(exists);
          }
          else
          {
            Contents.Add(CreateContentModel(DialModes.Individual, AppSettingUtility.GetMenuContentIndex(MenuContents.Phone), null, PersonalTypes.Phone));
          }
        }
      }

      if (Settings.AdminSettings.FunctionRestrictions.TalkModeGroup)
      {
        var exists = currentItems.FirstOrDefault(p => IsDialModeEquals(p, DialModes.Group, GroupTypes.Group, null, false));
        if (exists is not null)
        {
          currentItems.Remove(exists);
        }
        else
        {
          var newItem = CreateContentModel(DialModes.Group, AppSettingUtility.GetMenuContentIndex(MenuContents.Group), GroupTypes.Group);
          Contents.Add(newItem);
          if (newItem.ViewModel is MainViewDialContentModel)
          {
            (newItem.ViewModel as MainViewDialContentModel).DialInputViewModel.PropertyChanged += DialInputViewModel_PropertyChanged;
          }
        }
      }

      // The group force page appears when either ForceCallGroup or ForceCallChannel is on, which
      // matches the same OR used for group pages in SetDefault.
      if (Settings.AdminSettings.FunctionRestrictions.TalkModeGroup && (Settings.AdminSettings.FunctionRestrictions.ForceCallGroup || Settings.AdminSettings.FunctionRestrictions.ForceCallChannel) && Settings.AdminSettings.FunctionRestrictions.ForceDifferentDestinations)
      {
        var exists = currentItems.FirstOrDefault(p => IsDialModeEquals(p, DialModes.Group, GroupTypes.Group, null, true));
        if (exists is not null)
        {
          currentItems.Remove(exists);
        }
        else
        {
          var newItem = CreateContentModel(DialModes.Group, AppSettingUtility.GetMenuContentIndex(MenuContents.Group), GroupTypes.Group, null, true);
          Contents.Add(newItem);
          if (newItem.ViewModel is MainViewDialContentModel)
          {
            (newItem.ViewModel as MainViewDialContentModel).DialInputViewModel.PropertyChanged += DialInputViewModel_PropertyChanged;
          }
        }
      }

      if (Settings.AdminSettings.FunctionRestrictions.TalkModeChannel)
      {
        // The group-type lookup keeps the group page and the channel page apart, although both
        // have Group mode.
        var exists = currentItems.FirstOrDefault(p => IsDialModeEquals(p, DialModes.Group, GroupTypes.Channel, null, false));
        if (exists is not null)
        {
          currentItems.Remove(exists);
        }
        else
        {
          Contents.Add(CreateContentModel(DialModes.Group, AppSettingUtility.GetMenuContentIndex(MenuContents.Channel), GroupTypes.Channel));
        }
      }

      if (Settings.AdminSettings.FunctionRestrictions.TalkModeChannel && Settings.AdminSettings.FunctionRestrictions.ForceCallChannel && Settings.AdminSettings.FunctionRestrictions.ForceDifferentDestinations)
      {
        var exists = currentItems.FirstOrDefault(p => IsDialModeEquals(p, DialModes.Group, GroupTypes.Channel, null, true));
        if (exists is not null)
        {
          currentItems.Remove(exists);
        }
        else
        {
          Contents.Add(CreateContentModel(DialModes.Group, AppSettingUtility.GetMenuContentIndex(MenuContents.Channel), GroupTypes.Channel, null, true));
        }
      }

      if (Settings.AdminSettings.FunctionRestrictions.TalkModeAround)
      {
        var exists = currentItems.FirstOrDefault(p => IsDialModeEquals(p, DialModes.Around, null, null, false));
        if (exists is not null)
        {
          currentItems.Remove(exists);
        }
        else
        {
          Contents.Add(CreateContentModel(DialModes.Around, AppSettingUtility.GetMenuContentIndex(MenuContents.Around)));
        }
      }

      if (Settings.AdminSettings.FunctionRestrictions.TalkModeAround && Settings.AdminSettings.FunctionRestrictions.ForceCallAround && Settings.AdminSettings.FunctionRestrictions.ForceDifferentDestinations)
      {
        var exists = currentItems.FirstOrDefault(p => IsDialModeEquals(p, DialModes.Around, null, null, true));
        if (exists is not null)
        {
          currentItems.Remove(exists);
        }
        else
        {
          Contents.Add(CreateContentModel(DialModes.Around, AppSettingUtility.GetMenuContentIndex(MenuContents.Around), null, null, true));
        }
      }

      if (Settings.AdminSettings.FunctionRestrictions.Monitoring)
      {
        var exists = currentItems.FirstOrDefault(p => IsDialModeEquals(p, DialModes.Monitoring, null, null, false));
        if (exists is not null)
        {
          currentItems.Remove(exists);
        }
        else
        {
          Contents.Add(CreateContentModel(DialModes.Monitoring, AppSettingUtility.GetMenuContentIndex(MenuContents.Monitoring)));
        }
      }

      // An existing chat page is kept while chat startup is unfinished, or while its filtered user
      // list is null or non-empty. An empty list after startup leaves it in the snapshot, so it is
      // removed below.
      var chatViewModel = currentItems.FirstOrDefault(p => p.ViewModel is MainViewChatContentModel);
      if (chatViewModel is not null)
      {
        var viewModel = chatViewModel.ViewModel as MainViewChatContentModel;
        viewModel.RefreshListItems();
        // チャット起動前、または表示可能なチャットユーザーがいる場合は残す
        if (!Global.ChatStartupIsCompleted || viewModel.PersonalListModel.FilteredListItems is null || viewModel.PersonalListModel.FilteredListItems.Count != 0)
        {
          viewModel.PersonalListModel.PropertyChanged -= PersonalListModel_PropertyChanged;
          currentItems.Remove(chatViewModel);
        }
      }
      else
      {
        // When Contents has no chat page, any earlier chat model held in _chatvm is detached and
        // disposed, and a new one is made.
        if (_chatvm is not null)
        {
          _chatvm.PersonalListModel.PropertyChanged -= PersonalListModel_PropertyChanged;
          _chatvm.Dispose();
          _chatvm = null;
        }
        _chatvm = new MainViewChatContentModel();

        // The new chat page is added only before chat startup completes or when it has users. Its
        // list-change handler is attached only in that case, so later user-list changes rebuild
        // the pages.
        if (!Global.ChatStartupIsCompleted || (_chatvm.PersonalListModel.FilteredListItems is not null && _chatvm.PersonalListModel.FilteredListItems.Count > 0))
        {
          Contents.Add(new ContentModel(_chatvm, AppSettingUtility.GetMenuContentIndex(MenuContents.Chat)));
          OnPropertyChanged("MainViewChatContentModel");
          _chatvm.PersonalListModel.PropertyChanged += PersonalListModel_PropertyChanged;
        }
      }

      // Every page still in the snapshot is no longer enabled; it is removed from Contents and
      // disposed.
      foreach (ContentModel t in currentItems)
      {
        Contents.Remove(t);
        t.Dispose();
      }

      // Replaces the collection with a copy sorted by LayoutIndex. Bindings see the new instance
      // only after a "Contents" change notification, which RefreshAdminSettings and
      // PersonalListModel_PropertyChanged raise.
      Contents = new ObservableCollection<ContentModel>(Contents.OrderBy(p => p.LayoutIndex));
    }

    private void PersonalListModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // A change in the filtered chat users can add or remove the chat page, so the pages are
      // rebuilt on the main thread.
      if (e.PropertyName == "FilteredListItems")
      {
        Application.Current.Dispatcher.Dispatch(() =>
        {
          RefreshContents();
          OnPropertyChanged("Contents");
        });
      }
    }

    private void DialInputViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // The event can come from a worker thread, so the IsChatAvailable refresh is dispatched to
      // the main thread.
      if (e.PropertyName == "PeerNo")
      {
        Application.Current.Dispatcher.Dispatch(() =>
        {
          OnPropertyChanged("IsChatAvailable");
        });
      }
    }

    // メニューを再構築する
    private void RefreshMenus()
    {
      // The first call, when ListItems is null, builds the whole menu. Later calls update check
      // marks and titles and add or remove the multi-profile and dual-SIM items. The dual-SIM
      // submenu is rebuilt each time.
      var device = DependencyService.Get<Galrinor.Shared.Devices.IDeviceInfo>();
      var simManager = DependencyService.Get<ISimManager>();
      var subscriptions = DependencyService.Get<IApplicationService>().GetAllActiveSubscriptionInfoList();


      if (MenuViewModel.ListItems == null)
      {
        MenuViewModel.ListItems = new ObservableCollection<MainViewMenuModel.ListItem>();

        // メニューを作成
        MenuViewModel.ListItems.Add(new MainViewMenuModel.ListItem(_MenuCommandKeySetting, AppResources.SettingPage_Title));
        MenuViewModel.ListItems.Add(new MainViewMenuModel.ListItem(_MenuCommandKeyCallHistory, AppResources.TopMenu_History));
        MenuViewModel.ListItems.Add(new MainViewMenuModel.ListItem(_MenuCommandKeyChatHistory, AppResources.TopMenu_ChatHistory));

        // 連絡先使用
        var _useContactListMenu = new MainViewMenuModel.ListItem(_MenuCommandKeyUseContactList, AppResources.TopMenu_UseContactList, true);
        MenuViewModel.ListItems.Add(_useContactListMenu);
        // Check marks come from settings each time the item is created.
        _useContactListMenu.IsChecked = Settings.UseContactList;

        // 音声アナウンス
        var _useVoiceAnnounceMenu = new MainViewMenuModel.ListItem(_MenuCommandKeyUseVoiceAnnounce, AppResources.TopMenu_UseVoiceAnnounce, true);
        MenuViewModel.ListItems.Add(_useVoiceAnnounceMenu);
        _useVoiceAnnounceMenu.IsChecked = Settings.UseVoiceAnnounce;

        // 内蔵スピーカー・マイク設定
        if (Global.UserAgentInfo is not null && Global.UserAgentInfo.BuiltinAudioMode is not null)
        {
          // When the user-agent info carries a built-in audio value, that value decides. Otherwise
          // the mode is turned on when either always-built-in setting is on, and it is not turned
          // off here.
          Settings.BuiltinAudioModeEnabled = (bool)Global.UserAgentInfo.BuiltinAudioMode;
        }
        else
        {
          if (Settings.AlwaysBuiltinSpeaker || Settings.AlwaysBuiltinMic)
          {
            Settings.BuiltinAudioModeEnabled = true;
          }
        }

        if (Settings.BuiltinAudioModeEnabled)
        {
          var BuiltinSpeakerEnabledMenu = new MainViewMenuModel.ListItem(_MenuCommandKeyBuiltinSpeakerEnabled, AppResources.AudioSetting_BuiltinSpeakerEnable, true);
          MenuViewModel.ListItems.Add(BuiltinSpeakerEnabledMenu);
          BuiltinSpeakerEnabledMenu.IsChecked = Settings.AlwaysBuiltinSpeaker;

          var BuiltinMicEnabledMenu = new MainViewMenuModel.ListItem(_MenuCommandKeyBuiltinMicEnabled, AppResources.AudioSetting_BuiltinMicEnable, true);
          MenuViewModel.ListItems.Add(BuiltinMicEnabledMenu);
          BuiltinMicEnabledMenu.IsChecked = Settings.AlwaysBuiltinMic;
        }
        else
        {
          // With built-in audio off, both always-built-in settings are cleared, so no menu item or
          // stored value keeps them on.
          Settings.AlwaysBuiltinSpeaker = false;
          Settings.AlwaysBuiltinMic = false;
        }

        if (device.Model == Models.One)
        {

          // 大きい表示
          var _useLargeDisplay = new MainViewMenuModel.ListItem(_MenuCommandKeyUseLargeDisplay, AppResources.TopMenu_UseLargeDisplay, true);
          MenuViewModel.ListItems.Add(_useLargeDisplay);
          // The large-display item is shown only on model One and is checked when DisplaySize is
          // 240. The menu toggle writes 240 or 200.
          _useLargeDisplay.IsChecked = (device.DisplaySize == 240) ? true : false;

          // デバイスオーナーかつ設定が許可されている場合のみ
          if (Settings.DeviceOwner && Settings.AdminSettings.FunctionRestrictions.GoogleAppSetting)
          {
            var _googleAppEnabled = new MainViewMenuModel.ListItem(_MenuCommandKeyGoogleAppEnabled, AppResources.TopMenu_GoogleAppEnabled, true);
            MenuViewModel.ListItems.Add(_googleAppEnabled);
            _googleAppEnabled.IsChecked = Settings.GoogleAppEnabled;
          }
        }

        try
        {
          if (simManager.IsMultiProfileSim)
          {
            string title3 = AppResources.MultiProfile_Menu_To_Main;
            // The title names the profile to switch to, so the main profile shows the
            // switch-to-sub text.
            if (simManager.IsMainProfile)
            {
              title3 = AppResources.MultiProfile_Menu_To_Sub;
            }
            var item = new MainViewMenuModel.ListItem(_MenuCommandKeyMultiProfileSim, title3);
            MenuViewModel.ListItems.Add(item);
          }
        }
        catch (Exception)
        {
          // プロファイル切替を行えないデバイスの可能性があるので無視する
        }

        try
        {
          // The dual-SIM item appears only with more than one active subscription.
          if (subscriptions is not null && subscriptions.Count > 1)
          {
            var item = new MainViewMenuModel.ListItem(_MenuCommandKeyDualSim, AppResources.TopMenu_DualSimSwitchMenu);
            MenuViewModel.ListItems.Add(item);
          }
        }
        catch (Exception)
        {
          // デュアルSIM切替をサポートしない端末は無視する
        }


      }
      else
      {
        // 2回目以降はチェック状態と表示内容を更新する

        // 連絡先使用
        var _useContactListMenu = MenuViewModel.ListItems.Where(p => p.Title == AppResources.TopMenu_UseContactList).FirstOrDefault();
        // Later updates find items by their title resource text. The multi-profile item is found
        // by key instead, because its title changes with the active profile.
        if (_useContactListMenu is not null)
        {
          _useContactListMenu.IsChecked = Settings.UseContactList;
        }

        var _googleAppEnabled = MenuViewModel.ListItems.Where(p => p.Title == AppResources.TopMenu_GoogleAppEnabled).FirstOrDefault();
        if (_googleAppEnabled is not null)
        {
          _googleAppEnabled.IsChecked = Settings.GoogleAppEnabled;
        }

        var multiProfileSimManageMenu = MenuViewModel.ListItems.Where(p => p.Key == _MenuCommandKeyMultiProfileSim).FirstOrDefault();
        if (multiProfileSimManageMenu is not null)
        {
          // Keeps the multi-profile title in step with the active profile, and removes the item
          // when the device no longer reports a multi-profile SIM.
          if (simManager.IsMultiProfileSim)
          {
            if (simManager.IsMainProfile)
            {
              multiProfileSimManageMenu.Title = AppResources.MultiProfile_Menu_To_Sub;
            }
            else
            {
              multiProfileSimManageMenu.Title = AppResources.MultiProfile_Menu_To_Main;
            }
          }
          else
          {
            // 端末がマルチプロファイル対象外になった場合は消す
            MenuViewModel.ListItems.Remove(multiProfileSimManageMenu);
          }
        }
        else
        {
          // 端末がマルチプロファイル対象になった場合は追加する
          if (simManager.IsMultiProfileSim)
          {
            string title3 = AppResources.MultiProfile_Menu_To_Main;
            if (simManager.IsMainProfile)
            {
              title3 = AppResources.MultiProfile_Menu_To_Sub;
            }
            multiProfileSimManageMenu = new MainViewMenuModel.ListItem(_MenuCommandKeyMultiProfileSim, title3);
            MenuViewModel.ListItems.Add(multiProfileSimManageMenu);
          }
        }

        var _dualSimMenu = MenuViewModel.ListItems.Where(p => p.Title == AppResources.TopMenu_DualSimSwitchMenu).FirstOrDefault();
        if (_dualSimMenu is not null)
        {
          // Removes the dual-SIM item when there are one or no subscriptions, and adds it when a
          // second one appears.
          if (subscriptions is null || !(subscriptions.Count > 1))
          {
            MenuViewModel.ListItems.Remove(_dualSimMenu);
          }
        }
        else
        {
          if (subscriptions is not null && subscriptions.Count > 1)
          {
            _dualSimMenu = new MainViewMenuModel.ListItem(_MenuCommandKeyDualSim, AppResources.TopMenu_DualSimSwitchMenu);
            MenuViewModel.ListItems.Add(_dualSimMenu);
          }
        }
      }

      // デュアルSIM選択メニューを作り直す
      if (DualSimMenuViewModel.ListItems is not null)
      {
        // The dual-SIM list is always rebuilt. Each item's key is the subscription's index as a
        // string, and the default-data one gets a check-mark prefix. For example, with two
        // subscriptions where the second is default, the keys are "0" and "1" and only the second
        // title has the mark.
        if (DualSimMenuViewModel.ListItems.Count > 0)
        {
          DualSimMenuViewModel.ListItems.Clear();
        }
        DualSimMenuViewModel.ListItems = null;
      }
      if (subscriptions is not null && subscriptions.Count > 1)
      {
        DualSimMenuViewModel.ListItems = new ObservableCollection<MainViewMenuModel.ListItem>();
        for (var i = 0; i < subscriptions.Count; i++)
        {
          if (subscriptions[i].IsDefaultData)
          {
            DualSimMenuViewModel.ListItems.Add(new MainViewMenuModel.ListItem(i.ToString(), string.Format("  ✓ {0}", subscriptions[i].DisplayName)));
          }
          else
          {
            DualSimMenuViewModel.ListItems.Add(new MainViewMenuModel.ListItem(i.ToString(), string.Format("  {0}", subscriptions[i].DisplayName)));
          }
        }
      }

      // Selection returns to the first item, so a menu opened through ShowMenu starts at the top.
      MenuViewModel.MoveFirst();
    }

    /// <summary>
    /// サブメニューを更新する
    /// </summary>
    private void RefreshSubMenu()
    {
      // Does nothing on iPhone. Otherwise it resets both menu lists, rebuilds them and reapplies
      // the app-hidden setting.
      var device = DependencyService.Get<Galrinor.Shared.Devices.IDeviceInfo>();

      if (device.Model == Models.iPhone) return;

      // 表示を一度クリアして作り直す
      MenuViewModel.ResetListItem();

      DualSimMenuViewModel.ResetListItem();

      RefreshMenus();

      SetGoogleAppHidden();
    }

    // コンテンツ生成用メソッド
    private ContentModel CreateContentModel(DialModes mode, int index, GroupTypes? groupType = null, PersonalTypes? personalType = null, bool? isForce = false)
    {
      // Each dial page gets its own input model that reads Global.UserAgent through a lambda. The
      // index becomes the page's LayoutIndex, the key RefreshContents sorts by, and a force page
      // shares its index with the normal page of the same mode.
      MainViewDialContentModel model = new MainViewDialContentModel(() => Global.UserAgent);
      model.DialInputViewModel.Mode = mode;
      if (groupType.HasValue)
      {
        model.DialInputViewModel.GroupType = groupType.Value;
      }
      if (personalType.HasValue)
      {
        model.DialInputViewModel.PersonalType = personalType.Value;
      }
      model.DialInputViewModel.IsForce = isForce.Value;
      return new ContentModel(model, index);
    }

    // RefreshContentsで用いる判定用メソッド
    private bool IsDialModeEquals(ContentModel c, DialModes mode, GroupTypes? groupType = null, PersonalTypes? personalType = null, bool? isForce = false)
    {
      // With no group or personal type given, only mode and IsForce are compared. A group type,
      // when given, is checked instead of the personal type. The chat page never matches.
      if (c.ViewModel is MainViewDialContentModel)
      {
        if (groupType == null && personalType == null)
        {
          return (((MainViewDialContentModel)c.ViewModel).DialInputViewModel.Mode == mode && ((MainViewDialContentModel)c.ViewModel).DialInputViewModel.IsForce == isForce);
        }
        else if (groupType != null)
        {
          return (((MainViewDialContentModel)c.ViewModel).DialInputViewModel.Mode == mode && ((MainViewDialContentModel)c.ViewModel).DialInputViewModel.GroupType == groupType.Value && ((MainViewDialContentModel)c.ViewModel).DialInputViewModel.IsForce == isForce);
        }
        else if (personalType != null)
        {
          return (((MainViewDialContentModel)c.ViewModel).DialInputViewModel.Mode == mode && ((MainViewDialContentModel)c.ViewModel).DialInputViewModel.PersonalType == personalType.Value && ((MainViewDialContentModel)c.ViewModel).DialInputViewModel.IsForce == isForce);
        }
      }
      return false;
    }

    /// <summary>
    /// Moves by inc with wrap-around. For example, with four pages, index 3 plus 1 gives 4 % 4 = 0,
    /// and index 0 minus 1 gives -1, which becomes the last index 3. A current page not found in
    /// Contents gives -1, so +1 lands on 0.
    /// </summary>
    private void SwitchContent(int inc, int? curIdx = null)
    {
      if (curIdx is null)
      {
        curIdx = Contents.IndexOf(CurrentContent);
      }

      int nextIdx = curIdx.Value + inc;
      if (nextIdx >= 0)
      {
        nextIdx = nextIdx % Contents.Count;
      }
      else
      {
        nextIdx = Contents.Count - 1;
      }

      // 運転規制中はチャットに遷移しない
      if (this.IsDrivingModeOn)
      {
        // In driving mode the chat page is skipped by recursing from its index in the same
        // direction.
        if (GetAnnounceFileName(Contents[nextIdx]) == "chat.wav")
        {
          // 次の要素へ
          SwitchContent(inc, nextIdx);
          return;
        }
      }

      // Assigns the page and raises the title, then announces the new page.
      CurrentContent = Contents[nextIdx];
      OnPropertyChanged("ContentTitle");
      OnPropertyChanged("CurrentContent");

      VoiceAnnounce();
    }

    /// <summary>
    /// Rebuilds the menu on every open, so the check marks reflect current settings. It also hides
    /// the dual-SIM menu, since only one menu shows at a time.
    /// </summary>
    private void ShowMenu()
    {
      if (IsMenuVisible == false)
      {

        RefreshMenus();

        IsMenuVisible = true;
        IsDualSimMenuVisible = false;
        OnPropertyChanged("IsMenuVisible");
        OnPropertyChanged("IsPopupVisible");
        OnPropertyChanged("IsMLocaBizStateAvailable");
        OnPropertyChanged("IsDualSimMenuVisible");
      }
    }

    /// <summary>
    /// Swaps the main menu for the dual-SIM menu after rebuilding the subscription list.
    /// </summary>
    private void ShowDualSimMenu()
    {
      if (IsDualSimMenuVisible == false)
      {
        RefreshMenus();

        IsMenuVisible = false;
        IsDualSimMenuVisible = true;
        OnPropertyChanged("IsMenuVisible");
        OnPropertyChanged("IsPopupVisible");
        OnPropertyChanged("IsMLocaBizStateAvailable");
        OnPropertyChanged("IsDualSimMenuVisible");
      }
    }

    private void CloseMenu()
    {
      // Closes both menus together, which is why the dual-SIM flag is raised here too.
      if (IsMenuVisible || IsDualSimMenuVisible)
      {
        IsMenuVisible = false;
        IsDualSimMenuVisible = false;
        OnPropertyChanged("IsMenuVisible");
        OnPropertyChanged("IsPopupVisible");
        OnPropertyChanged("IsMLocaBizStateAvailable");
        OnPropertyChanged("IsDualSimMenuVisible");
      }
    }

    /// <summary>
    /// Opens only for Individual, Monitoring, Group and Dispatcher pages, and only when the list
    /// has items. It first moves the highlight to the current PeerNo, with the Up key passing true
    /// to Move.
    /// </summary>
    private void ShowContactListIfMatchedCondition(string keyEvent)
    {
      if (IsContactListVisible == false)
      {
        // 発信リスト作成可能
        if (CurrentDialContentViewModel is not null)
        {
          // 発信リストがサポートしない発信モードの場合はスキップ
          if (CurrentDialContentViewModel.DialInputViewModel.Mode != DialModes.Individual &&
            CurrentDialContentViewModel.DialInputViewModel.Mode != DialModes.Monitoring &&
            CurrentDialContentViewModel.DialInputViewModel.Mode != DialModes.Group &&
            CurrentDialContentViewModel.DialInputViewModel.Mode != DialModes.Dispatcher
            )
          {
            return;
          }
          // リストが空の場合はポップアップ表示させない
          if (ContactListViewModel.AllListItems is null || ContactListViewModel.AllListItems.Count == 0)
          {
            return;
          }

          string turget = CurrentDialContentViewModel.DialInputViewModel.PeerNo;
          ContactListViewModel.Move(turget, (keyEvent == "UpKeyDown"));
          // Search is on for Individual, Monitoring and group-type Group pages. The idle loop does
          // not reset while a searchable list is open.
          ContactListViewModel.IsSearchValid = (CurrentDialContentViewModel.DialInputViewModel.Mode == DialModes.Individual || CurrentDialContentViewModel.DialInputViewModel.Mode == DialModes.Monitoring || (CurrentDialContentViewModel.DialInputViewModel.Mode == DialModes.Group && CurrentDialContentViewModel.DialInputViewModel.GroupType == GroupTypes.Group));
          IsContactListVisible = true;
          OnPropertyChanged("IsContactListVisible");
          OnPropertyChanged("IsPopupVisible");
          OnPropertyChanged("IsDualSimMenuVisible");
        }
      }
    }

    /// <summary>
    /// Opens only when the chat page exists and has filtered users. Focus is first set to the
    /// selected user so the list opens on it.
    /// </summary>
    private void ShowChatUserListIfMatchedCondition(string keyEvent)
    {
      if (IsMLocaChatUserListVisible == false)
      {
        // 発信リスト作成可能
        if (CurrentChatContentViewModel is not null && CurrentChatContentViewModel.PersonalListModel is not null)
        {
          // ユーザーがいない
          if (CurrentChatContentViewModel.PersonalListModel.FilteredListItems is null || CurrentChatContentViewModel.PersonalListModel.FilteredListItems.Count == 0)
          {
            return;
          }

          // リストのインデックスを同期する
          if (CurrentChatContentViewModel.PersonalListModel.SelectedListItem is not null)
          {
            CurrentChatContentViewModel.PersonalListModel.FocusedListItem = CurrentChatContentViewModel.PersonalListModel.SelectedListItem;
          }

          IsMLocaChatUserListVisible = true;
          OnPropertyChanged("IsMLocaChatUserListVisible");
          OnPropertyChanged("IsPopupVisible");
          OnPropertyChanged("IsDualSimMenuVisible");
        }
      }
    }

    private void CloseContactList()
    {
      // Clears the search key so the next open starts without a filter.
      if (IsContactListVisible == true)
      {
        ContactListViewModel.ResetSearchKey();
        IsContactListVisible = false;
        OnPropertyChanged("IsContactListVisible");
        OnPropertyChanged("IsPopupVisible");
        OnPropertyChanged("IsDualSimMenuVisible");
      }
    }

    private void CloseChatUserList()
    {
      if (IsMLocaChatUserListVisible == true)
      {
        // Clears the chat list search key so the next open starts without a filter.
        CurrentChatContentViewModel.PersonalListModel.ResetSearchKey();
        IsMLocaChatUserListVisible = false;
        OnPropertyChanged("IsMLocaChatUserListVisible");
        OnPropertyChanged("IsPopupVisible");
        OnPropertyChanged("IsDualSimMenuVisible");
      }
    }

    private void ShowMLocaBizStateList()
    {

      // Blocked in driving mode, and whenever IsMLocaBizStateAvailable is false, which includes
      // any open popup.
      if (IsDrivingModeOn) { return; }

      if (!IsMLocaBizStateAvailable){ return; }

      if (!IsMLocaBizStateListVisible && MLocaLicensed)
      {

        IsMLocaBizStateListVisible = true;
        OnPropertyChanged("IsMLocaBizStateListVisible");
        OnPropertyChanged("IsPopupVisible");
        OnPropertyChanged("IsDualSimMenuVisible");
      }
    }

    private void CloseMLocaBizStateList()
    {
      if (IsMLocaBizStateListVisible == true)
      {
        // Only clears the flag; the state list model keeps its selection.
        IsMLocaBizStateListVisible = false;
        OnPropertyChanged("IsMLocaBizStateListVisible");
        OnPropertyChanged("IsPopupVisible");
        OnPropertyChanged("IsDualSimMenuVisible");
      }
    }

    private void ShowCallRejectionSetting()
    {

      // Runs the call rejection screen only outside driving mode and only when its button is
      // shown.
      if (IsDrivingModeOn) { return; }

      if (!IsVisibleCallRejectionButton) { return; }

      CallRejectionDisplayManager.ShowCallRejectionSetting();
    }

    private void SetupCommands()
    {
      // All three commands report that they can always execute. The chat and MLoca commands
      // refresh the idle timestamp and go through the guarded show methods.
      ChatCommand = new Command<string>(
        execute: (string key) =>
        {
          _lastOperationTime = DateTime.Now;
          ShowChatTalkPage(true);
        },
        canExecute: (string key) => true);

      ShowMLocaBizStateListCommand = new Command<string>(
        execute: (string key) =>
        {
          _lastOperationTime = DateTime.Now;
          ShowMLocaBizStateList();
        },
        canExecute: (string key) => true);

      ShowCallRejectionSettingCommand = new Command<string>(
        execute: (string key) =>
        {
          // Calls the display manager directly, without the driving-mode and button-visibility
          // checks that ShowCallRejectionSetting applies.
          CallRejectionDisplayManager.ShowCallRejectionSetting();
        },
        canExecute: (string key) => true);
    }

    private void MLocaBizStateListViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Every listed change re-raises the name, its visibility and availability on the main
      // thread. A change of the current state also closes popups, so the state list shuts after a
      // pick.
      if (e.PropertyName == "CurrentStateItem")
      {
        Application.Current.Dispatcher.Dispatch(() =>
        {
          OnPropertyChanged("MLocaBizStateName");
          OnPropertyChanged("IsVisibleMLocaBizStateName");
          OnPropertyChanged("IsMLocaBizStateAvailable");
          ClosePopup();
        });
      }
      else if (e.PropertyName == "IsBusy")
      {
        Application.Current.Dispatcher.Dispatch(() =>
        {
          OnPropertyChanged("MLocaBizStateName");
          OnPropertyChanged("IsVisibleMLocaBizStateName");
          OnPropertyChanged("IsMLocaBizStateAvailable");
        });
      }
      else if (e.PropertyName == "ListItems")
      {
        Application.Current.Dispatcher.Dispatch(() =>
        {
          OnPropertyChanged("MLocaBizStateName");
          OnPropertyChanged("IsVisibleMLocaBizStateName");
          OnPropertyChanged("IsMLocaBizStateAvailable");
        });
      }
    }

    /// <summary>
    /// Menu actions share _pageShowBlocking with calling. Modal pages clear it in their close
    /// callback, while toggles clear it right away.
    /// </summary>
    private void OnMenuSelected(object sender, MainViewMenuModel.ExecuteEventArgs e)
    {
      // 最終キー操作時刻
      _lastOperationTime = DateTime.Now;

      if (_pageShowBlocking) { return; } // ページ遷移中は処理しない
      _pageShowBlocking = true;

      switch (e.Item.Key)
      {
        case _MenuCommandKeySetting:
          ScreenTranslation.ShowModalPageAsync(() =>
          {
            _pageShowBlocking = false;
            CloseMenu();
          }, () => new SettingsPage(), isShowDrivingModeOnMessage: true);
          break;
        case _MenuCommandKeyCallHistory:
          ScreenTranslation.ShowModalPageAsync(() =>
          {
            _pageShowBlocking = false;
            CloseMenu();
          }, () => new HistoryPage(), isShowDrivingModeOnMessage: true);
          break;
        case _MenuCommandKeyChatHistory:
          ScreenTranslation.ShowChatHistoryPage(() =>
          {
            _pageShowBlocking = false;
            CloseMenu();
          });
          break;
        case _MenuCommandKeyChangeOldUi:
          ShowChangeOldUiDialog();
          _pageShowBlocking = false;
          break;
        case _MenuCommandKeyVox:
          // Each toggle flips the item's check mark and writes the new value through. This one
          // writes it to the user agent's VAD flag and closes the menu.
          e.Item.IsChecked = !e.Item.IsChecked;
          Global.UserAgent.VadOn = e.Item.IsChecked;

          CloseMenu();
          _pageShowBlocking = false;
          break;
#pragma warning disable CS0618 // 型またはメンバーが旧型式です
        case _MenuCommandKeyUseContactList:
          // The contact-list and voice-announce toggles leave the menu open, so several can be
          // changed in a row.
          e.Item.IsChecked = !e.Item.IsChecked;
          Settings.UseContactList = e.Item.IsChecked;
          _pageShowBlocking = false;
          break;

        case _MenuCommandKeyUseVoiceAnnounce:
          e.Item.IsChecked = !e.Item.IsChecked;
          Settings.UseVoiceAnnounce = e.Item.IsChecked;

          _pageShowBlocking = false;
          break;
        case _MenuCommandKeyBuiltinSpeakerEnabled:
          // Changes the live playback setting on the user agent's audio effect and also persists
          // it in settings.
          PlaySetting P_setting = Global.UserAgent.AudioEffect.Play;

          e.Item.IsChecked = !e.Item.IsChecked;
          P_setting.AlwaysBuiltinSpeakerEnabled = e.Item.IsChecked;
          Settings.AlwaysBuiltinSpeaker = e.Item.IsChecked;

          _pageShowBlocking = false;
          break;
        case _MenuCommandKeyBuiltinMicEnabled:
          // Changes the live recording setting on the user agent's audio effect and also persists
          // it in settings.
          RecordSetting R_setting = Global.UserAgent.AudioEffect.Record;

          e.Item.IsChecked = !e.Item.IsChecked;
          R_setting.AlwaysBuiltinMicEnabled = e.Item.IsChecked;
          Settings.AlwaysBuiltinMic = e.Item.IsChecked;

          _pageShowBlocking = false;
          break;
        case _MenuCommandKeyUseLargeDisplay:
          e.Item.IsChecked = !e.Item.IsChecked;
          try
          {
            Galrinor.Shared.Devices.IDeviceInfo device = DependencyService.Get<Galrinor.Shared.Devices.IDeviceInfo>();
            // A checked box stores 240 and an unchecked one stores 200, the same value
            // RefreshMenus compares against. Errors from the device service are ignored, and the
            // toast shows either way.
            device.DisplaySize = (e.Item.IsChecked == true) ? 240 : 200;
          }
          catch { } // エラーは無視

          _pageShowBlocking = false;
          DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.TopMenu_UseLargeDisplayChange, ViewSettings.Layout == GalrinorViewLayouts.Portrait);
          break;
        case _MenuCommandKeyGoogleAppEnabled:
          e.Item.IsChecked = !e.Item.IsChecked;
          // Stores the setting and applies it at once through SetGoogleAppHidden.
          Settings.GoogleAppEnabled = e.Item.IsChecked;

          SetGoogleAppHidden();// 設定に合わせて表示/非表示を切り替える

          _pageShowBlocking = false;
          break;
        case _MenuCommandKeyMultiProfileSim:
          // Asks for confirmation, switches the SIM profile, flushes the log, and on a return
          // value of 0 shows a toast and reboots after 3 seconds. Any other value, or an
          // exception, which leaves ret at -1, shows the failure toast.
          Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(async () =>
             {
               try
               {

                 EntryAlertOKCancelResult result = await DependencyService.Get<IEntryAlertService>().ShowOKCancelDialog2(AppResources.MultiProfile_Msg_Switch, AppResources.Btn_Yes, AppResources.Btn_No);
                 if (result.PressedButtonType == PressedButton.OK)
                 {
                   DependencyService.Get<Galrinor.Shared.ViewHelpers.IHUDProvider>().ShowProgress();

                   // プロファイル切替
                   int ret = -1;
                   try
                   {
                     var simManager = DependencyService.Get<ISimManager>();
                     if (simManager.IsMainProfile)
                     {
                       ret = simManager.SwitchToSubProfile();
                       // A successful switch to the sub profile records the time, and a switch
                       // back to the main profile clears it.
                       if (ret == 0)
                       {
                         simManager.SetLastSwitchTime(DateTime.Now);
                       }
                     }
                     else
                     {
                       ret = simManager.SwitchToMainProfile();
                       if (ret == 0)
                       {
                         simManager.SetLastSwitchTime(null);
                       }
                     }
                   }
                   catch
                   {
                   }

                   // ログファイルの書き込みが完了してから再起動する
                   await Task.Run(() =>
                   {
                     try
                     {
                       // Flushing runs on a worker thread and is awaited before the reboot
                       // decision, so the log is written before a restart.
                       EventLogger.Flush();
                     }
                     catch { }
                   });

                   Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(async () =>
                   {
                     if (ret == 0)
                     {
                       DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.MultiProfile_Msg_Complete, ViewSettings.Layout == GalrinorViewLayouts.Portrait);
                       await Task.Delay(3000);
                       DependencyService.Get<IApplicationService>().Reboot();
                     }
                     else
                     {
                       DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.MultiProfile_Msg_Faild, ViewSettings.Layout == GalrinorViewLayouts.Portrait);
                     }
                   });
                 }
               }
               catch (Exception ex)
               {
                 EventLogger.LogError("iMESH", "プロファイルの手動切替処理で予期しないエラーが発生しました。", ex);
               }
               finally
               {
                 // The progress overlay is dismissed in every outcome, including a cancelled
                 // dialog that never showed it.
                 DependencyService.Get<Galrinor.Shared.ViewHelpers.IHUDProvider>().Dismiss();
               }
             });

          // The blocking flag is cleared at once, while the dispatched dialog may still be
          // pending.
          _pageShowBlocking = false;
          break;
        case _MenuCommandKeyDualSim:
          // Clears the dual-SIM selection and replaces the main menu with the dual-SIM menu.
          DualSimMenuViewModel.SelectedListItem = null;
          ShowDualSimMenu();
          _pageShowBlocking = false;
          break;
#pragma warning restore CS0618 // 型またはメンバーが旧型式です
      }
    }

    /// <summary>
    /// 選択したSIMをデータ通信に使用する
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnDualSimMenuSelected(object sender, MainViewMenuModel.ExecuteEventArgs e)
    {
      // 最終キー操作時刻
      _lastOperationTime = DateTime.Now;

      // Shares the page-blocking flag with the main menu. The finally block always closes the
      // menus and clears the flag, even on the early return.
      if (_pageShowBlocking) { return; } // ページ遷移中は処理しない
      _pageShowBlocking = true;

      try
      {
        try
        {
          List<SubscriptionInfo> subscriptions = DependencyService.Get<IApplicationService>().GetAllActiveSubscriptionInfoList();
          // The subscription list is fetched again and the item key is parsed back to an index.
          // Parse or index errors are swallowed by the inner catch.
          SubscriptionInfo selectedItem = subscriptions[int.Parse(e.Item.Key)];
          if (selectedItem.IsDefaultData)
          {
            // An already-default SIM only gets a toast. Otherwise the chosen one becomes the
            // default data SIM and a toast confirms it.
            DependencyService.Get<IEntryAlertService>().ShowToast($"{selectedItem.DisplayName}は既に有効です。", false);
            return;
          }
          else
          {
            selectedItem.SetDefaultData();
            DependencyService.Get<IEntryAlertService>().ShowToast($"{selectedItem.DisplayName}を有効にしました。", false);
          }
        }
        catch
        {
        }
      }
      finally
      {
        CloseMenu();
        _pageShowBlocking = false;
      }
    }

    /// <summary>
    /// Googleアプリの表示/非表示を設定に合わせる
    /// </summary>
    private void SetGoogleAppHidden()
    {
      var device = DependencyService.Get<Galrinor.Shared.Devices.IDeviceInfo>();

      // Does nothing on iPhone. Otherwise it hides the fixed package when the setting is off and
      // shows it when the setting is on.
      if (device.Model == Models.iPhone) return;

      DependencyService.Get<IApplicationService>().SetApplicationHidden("com.google.android.googlequicksearchbox", !Settings.GoogleAppEnabled);
    }

    // 旧UIに戻す
    private async void ShowChangeOldUiDialog()
    {
      // Flushes the log on a worker thread before the dialog, so a reboot that follows does not
      // lose entries.
      await Task.Run(() =>
      {
        try
        {
          EventLogger.Flush();
        }
        catch { }
      });

      Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(async () =>
      {
        try
        {
          EntryAlertOKCancelResult result = await DependencyService.Get<IEntryAlertService>().ShowOKCancelDialog2(AppResources.Message_RevertToOldUI, AppResources.Btn_Yes, AppResources.Btn_Cancel);
          if (result.PressedButtonType == PressedButton.OK)
          {
            // Confirming clears the stored UI version and reboots, and the cleared value is read
            // at the next start.
            Galrinor.Shared.Data.Local.Settings.UiVersion = string.Empty;
            DependencyService.Get<IApplicationService>().Reboot();
          }
        }
        catch (Exception ex)
        {
          EventLogger.LogError("iMESH", "MainViewModel.ShowChangeOldUiDialog() Failed.", ex);
        }
      }
      );
    }

    void OnChatPostCreated(object sender, PostCreatedEventArgs e)
    {
      // Ignores the user's own posts, and posts whose Props contain the "Speech#" marker.
      if (e.Post.User.Id == Global.ChatWorkspace.Me.Id) // 自分の送信したメッセージ
      {
        return;
      }

      if (e.Post.Props != null && e.Post.Props.Contains("Speech#")) // 通知しないメッセージ
      {
        return;
      }

      Application.Current.Dispatcher.Dispatch(async () =>
      {
        try
        {
          // Emergency handling can consume the post, and then no chat notification is raised.
          if (EmergencyUtility.GetEmergency().SwitchByMessage(e.Post.Props))
          {
            return;
          }

          var chatTalkPage = ScreenTranslation.GetCurrentChatTalkPage();
          // A post for a channel other than the open chat page notifies with true, under the
          // shared media semaphore so it does not overlap other media use. A post for the open
          // channel notifies with false and without the semaphore.
          if (chatTalkPage == null || chatTalkPage.GetChannelId() != e.Post.ChannelId)
          {
            // 表示中のチャット画面以外のメッセージ

            await Global.MediaSemaphoreSlim.WaitAsync();
            try
            {
              DependencyService.Get<IChatNotificationService>().On(e.Post.User.DisplayName, e.Post.Content.Message, e.Post.ChannelId, true);
            }
            finally
            {
              Global.MediaSemaphoreSlim.Release();
            }
          }
          else
          {
            DependencyService.Get<IChatNotificationService>().On(e.Post.User.DisplayName, e.Post.Content.Message, e.Post.ChannelId, false);
          }
        }
        catch (Exception ex)
        {
          EventLogger.LogError("iMESH", "MainViewModel.OnChatPostCreated Failed.", ex);
        }
      });

      Team team = Global.ChatWorkspace.Team;
      Channel channel = team.GetChannel(e.Post.ChannelId);
    }

    void OnPostChatRead(object sender, PostReadEventArgs e)
    {
      // Passes each read post to ChatUtils, which reports it for MLoca.
      ChatUtils.PostMLocaMessageRead(e.Post);
    }

    // 通話中でなければチャット画面を表示する
    private void ShowChatPageIfNotTalking(Plugin.Chat.Models.Channel channel)
    {
      // Only the Talking status blocks the page, so other statuses still open the chat room.
      if (Global.UserAgent.TalkStatus == GalrinorTalkStatus.Talking) { return; }

      ScreenTranslation.ShowChatRoom(channel, false);
    }

    /// <summary>
    /// Builds the visible buttons in a fixed order (rejection, chat, MLoca) and moves the highlight
    /// one step. It clears after the last button. For example, with [reject, chat] the highlight
    /// goes null, reject, chat, null. A current key that is no longer listed gives IndexOf -1, so
    /// the next step lands on the first button.
    /// </summary>
    private void MoveNextFunctionButtonCommand()
    {
      var commands = new List<string>();
      if (IsVisibleCallRejectionButton)
      {
        commands.Add(_FunctionButtonCommandKeyCallRejection);
      }
      if (IsChatAvailable && IsVisibleChatButton)
      {
        commands.Add(_FunctionButtonCommandKeyChat);
      }
      if (IsMLocaBizStateAvailable && IsVisibleMLocaButton)
      {
        commands.Add(_FunctionButtonCommandKeyMLocaBizState);
      }

      if (commands.Count == 0)
      {
        return;
      }

      int idx = -1;
      if (CurrentFunctionButtonCommandKey is not null)
      {
        idx = commands.IndexOf(CurrentFunctionButtonCommandKey);
      }
      idx++;

      if (idx >= commands.Count)
      {
        CurrentFunctionButtonCommandKey = null;
      }
      else
      {
        CurrentFunctionButtonCommandKey = commands[idx];
      }
    }

    // 無操作が続いた場合は画面表示を初期値状態に遷移させる
    private void StartMonitorNoOperation(System.Threading.CancellationToken cancellationToken)
    {
      Task.Run(async () =>
      {
        while (true)
        {
          try
          {
            // Checks every 5 seconds. Cancelling the token ends the wait with
            // OperationCanceledException, which ends the loop.
            await Task.Delay(TimeSpan.FromSeconds(5), cancellationToken);

            // During a call, an open searchable contact list or an open chat user list, the
            // timestamp is pushed forward, so the idle period restarts when these end.
            if (Global.UserAgent != null && Global.UserAgent.TalkStatus == GalrinorTalkStatus.Talking)
            {
              // 通話中は初期状態に戻さない
              _lastOperationTime = DateTime.Now;
            }
            else if (IsContactListVisible && ContactListViewModel.IsSearchValid)
            {
              // 検索可能な発信先リスト表示中は初期状態へ戻さない
              _lastOperationTime = DateTime.Now;
            }
            else if (IsMLocaChatUserListVisible)
            {
              _lastOperationTime = DateTime.Now;
            }
            else
            {
              // 前回初期化後に操作がない場合は再設定しない
              if (_lastSetDefaultTime != _lastOperationTime && (DateTime.Now - _lastOperationTime).TotalSeconds > _NoOperationThresholdSec)
              {
                Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(() =>
                {
                  // Popups always close on reset, and the default page is reselected only when
                  // ReturnOnTime is set.
                  _lastSetDefaultTime = _lastOperationTime;
                  if (Settings.ReturnOnTime)
                  {
                    SetDefault();
                  }
                  ClosePopup();
                });

                EventLogger.LogDebug("iMESH", "一定時間無操作だったため、発信設定に基づいたモードに移行");
              }
            }
          }
          catch (OperationCanceledException)
          {
            break;
          }
          catch (Exception ex)
          {
            EventLogger.LogError("iMESH", "無操作監視タスクでエラーが発生しました。", ex);
            // After an error the loop waits 15 seconds before the next check.
            await Task.Delay(TimeSpan.FromSeconds(15), cancellationToken);
          }

          if (cancellationToken.IsCancellationRequested)
          {
            break;
          }
        }
      });
    }

    /// <summary>
    /// Opens the chat room for the current page, guarded against driving mode, chat being
    /// unavailable and repeated presses. The 10-second token only stops the delegate from starting;
    /// the lookup itself does not observe it.
    /// </summary>
    internal async void ShowChatTalkPage(bool showProgress)
    {
      if (IsDrivingModeOn) { return; }

      if (!IsChatAvailable)
      {
        return;
      }

      // 表示までタイムラグがあるので連打対策
      if (_isWaiting)
      {
        return;
      }
      _isWaiting = true;

      Channel channel = null;

      var cts = new System.Threading.CancellationTokenSource();
      cts.CancelAfter(TimeSpan.FromSeconds(10));

      try
      {
        if (showProgress)
        {
          DependencyService.Get<IHUDProvider>().ShowProgress();
        }

        // The lookup runs on a worker thread. The chat page delegates to its own view model, while
        // dial pages resolve a personal or group channel from PeerNo.
        await Task.Run(() =>
        {
          // チャット画面の場合は直接選択中のチャットルームに移行
          if (SelectedContentTypeIndex == _ContentTypeChat)
          {
            CurrentChatContentViewModel.ShowChatTalkPage(false);
            return;
          }

          if (CurrentDialContentViewModel is null) { return; }
          var inputView = CurrentDialContentViewModel.DialInputViewModel;
          if (inputView.Mode == DialModes.Individual)
          {
            UserAgent useragent = GetCurrnetIndividualPeerAsUserAgent();
            if (useragent is not null)
            {
              // An individual peer maps to its personal channel by the user agent's Id as a
              // string, and a group maps by its Cd.
              channel = ChatUtils.GetPersonalChatChannel(useragent.Id.ToString());
            }
          }
          else if (inputView.Mode == DialModes.Group)
          {
            var group = GetCurrnetGroup();
            if (group is not null)
            {
              channel = ChatUtils.GetGroupChatChannel(group.Cd);
            }
          }

          if (channel is not null)
          {
            ScreenTranslation.ShowChatRoom(channel, false);
          }
          else
          {
            // No matching channel shows a not-supported toast instead of opening a page.
            DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Msg_ChatNotSupportError, false);
          }

        }, cts.Token);
      }
      catch (OperationCanceledException)
      {
        // Reached when the token was cancelled before the lookup started, and shows the same error
        // toast as other failures.
        DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Show_ChatPage_Error, false);
      }
      catch (Exception ex)
      {
        EventLogger.LogError("iMESH", "ShowChatTalkPageでエラーが発生しました。", ex);
        DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Show_ChatPage_Error, false);
      }
      finally
      {
        // The finally block clears the repeat guard and closes the progress overlay in every
        // outcome.
        _isWaiting = false;
        if (showProgress)
        {
          DependencyService.Get<IHUDProvider>().Dismiss();
        }
      }
    }

    private UserAgent GetCurrnetIndividualPeerAsUserAgent()
    {
      if (CurrentDialContentViewModel is null) { return null; }
      // Matches PeerNo against each other agent's Cd as a string. Label text, such as the
      // dispatcher PeerNo, matches nothing and gives null.
      return Global.UserAgent?.OtherAgents(false)?.FirstOrDefault(p => p.Cd.ToString() == CurrentDialContentViewModel?.DialInputViewModel.PeerNo);
    }

    private Group GetCurrnetGroup()
    {
      if (CurrentDialContentViewModel is null) { return null; }
      // Matches PeerNo against each group's Cd as a string, and returns null when there is no user
      // agent or no match.
      return Global.UserAgent?.GetAllGroups(false)?.FirstOrDefault(p => p.Cd.ToString() == CurrentDialContentViewModel?.DialInputViewModel.PeerNo);
    }

    // コンテンツに対応するアナウンス音声のファイル名を取得する
    private string GetAnnounceFileName(ContentModel model)
    {
      // Maps a page to its announcement file, where force pages use the "k_" variant of the file
      // name. A null page or an unmatched mode gives an empty string, which VoiceAnnounce skips.
      if (model == null) return string.Empty;
      if (model is not null && model.ViewModel is MainViewChatContentModel) return "chat.wav";
      if (model is not null && model.ViewModel is MainViewDialContentModel)
      {
        if (((MainViewDialContentModel)model.ViewModel).DialInputViewModel.Mode == DialModes.Dispatcher)
        {
          if (((MainViewDialContentModel)model.ViewModel).DialInputViewModel.IsForce)
            return "k_shirei.wav";

          return "shirei.wav";
        }
        if (((MainViewDialContentModel)model.ViewModel).DialInputViewModel.Mode == DialModes.All)
        {
          if (((MainViewDialContentModel)model.ViewModel).DialInputViewModel.IsForce)
            return "k_issei.wav";

          return "issei.wav";
        }
        if (((MainViewDialContentModel)model.ViewModel).DialInputViewModel.Mode == DialModes.Individual)
        {
          if (((MainViewDialContentModel)model.ViewModel).DialInputViewModel.PersonalType == PersonalTypes.Individual)
          {
            if (((MainViewDialContentModel)model.ViewModel).DialInputViewModel.IsForce)
              return "k_kobetsu.wav";

            return "kobetsu.wav";
          }
          if (((MainViewDialContentModel)model.ViewModel).DialInputViewModel.PersonalType == PersonalTypes.Phone)
          {
            return "phone.wav";
          }
        }
        else if (((MainViewDialContentModel)model.ViewModel).DialInputViewModel.Mode == DialModes.Group)
        {
          if (((MainViewDialContentModel)model.ViewModel).DialInputViewModel.GroupType == GroupTypes.Group)
          {
            if (((MainViewDialContentModel)model.ViewModel).DialInputViewModel.IsForce)
              return "k_group.wav";

            return "group.wav";
          }
          if (((MainViewDialContentModel)model.ViewModel).DialInputViewModel.GroupType == GroupTypes.Channel)
          {
            if (((MainViewDialContentModel)model.ViewModel).DialInputViewModel.IsForce)
              return "k_channel.wav";

            return "channel.wav";
          }
        }
        else
        {
          if (((MainViewDialContentModel)model.ViewModel).DialInputViewModel.Mode == DialModes.Around)
          {
            if (((MainViewDialContentModel)model.ViewModel).DialInputViewModel.IsForce)
              return "k_shuhen.wav";

            return "shuhen.wav";
          }
          if (((MainViewDialContentModel)model.ViewModel).DialInputViewModel.Mode == DialModes.Monitoring)
          {
            return "monitoring.wav";
          }
        }
      }
      return String.Empty;
    }

    private void VoiceAnnounce()
    {
      // Plays when either driving mode or the voice-announce setting is on, and only while the
      // line is idle. Other audio is never cut off; the file plays only over nothing or over
      // another announcement.
      if (!IsDrivingModeOn && !Settings.UseVoiceAnnounce)
        return;

      if (_player is null)
      {
        _player = DependencyService.Get<ISignalPlayer>();
      }

      try
      {
        string file = GetAnnounceFileName(CurrentContent);
        if (!string.IsNullOrEmpty(file))
        {
          if (Global.UserAgent is not null && Global.UserAgent.TalkStatus == GalrinorTalkStatus.Idle) // 待受中のみ再生
          {
            if (_player.CurrentPlaying == PlayMode.None || _player.CurrentPlaying == PlayMode.Announce)
            {
              // Errors while loading or playing are ignored, so a missing file does not stop
              // paging.
              _player.Load(SignalType.Error, file);
              _player.Play();
            }
          }
        }
      }
      catch { } // アナウンスのエラーは無視する
    }
    private void VoiceAnnounceKey(string key)
    {
      // Uses the same gating as VoiceAnnounce. The argument is a digit string from OnNumKeyEvent
      // or a key code from OnKeyEvent.
      if (!IsDrivingModeOn && !Settings.UseVoiceAnnounce)
        return;

      if (_player is null)
      {
        _player = DependencyService.Get<ISignalPlayer>();
      }

      try
      {
        // Digits 0 to 9 map to two-digit file names, for example "7" maps to "_07.wav". The sharp
        // and asterisk key codes map to their own files, and any other key plays nothing.
        string file = "";
        switch (key)
        {
          case "0":
            file = "_00.wav";
            break;
          case "1":
            file = "_01.wav";
            break;
          case "2":
            file = "_02.wav";
            break;
          case "3":
            file = "_03.wav";
            break;
          case "4":
            file = "_04.wav";
            break;
          case "5":
            file = "_05.wav";
            break;
          case "6":
            file = "_06.wav";
            break;
          case "7":
            file = "_07.wav";
            break;
          case "8":
            file = "_08.wav";
            break;
          case "9":
            file = "_09.wav";
            break;
          case "SharpKeyDown":
            file = "sharp.wav";
            break;
          case "AstKeyDown":
            file = "kome.wav";
            break;
          default:
            file = "";
            break;
        }

        if (file != "")
        {
          if (Global.UserAgent is not null && Global.UserAgent.TalkStatus == GalrinorTalkStatus.Idle) // 待受中のみ再生
          {
            if (_player.CurrentPlaying == PlayMode.None || _player.CurrentPlaying == PlayMode.Announce)
            {
              _player.Load(SignalType.Error, file);
              _player.Play();
            }
          }
        }
      }
      catch { } // アナウンスのエラーは無視する
    }


    /// <summary>
    /// Wraps one page view model with a selection flag and a layout index. Contents holds these
    /// objects, and the main view model keeps IsSelected in step with CurrentContent.
    /// </summary>
    public class ContentModel : ViewModelBase, IDisposable
    {
      private bool _isSelected;

      private int _layoutIndex;

      /// <summary>
      /// The index comes from AppSettingUtility and is the sort key RefreshContents orders pages
      /// by.
      /// </summary>
      public ContentModel(ViewModelBase vm, int index)
      {
        ViewModel = vm;
        LayoutIndex = index;
      }

      public ViewModelBase ViewModel { get; private set; }

      public bool IsSelected
      {
        get { return _isSelected; }
        set
        {
          // Raises the change only when the value actually changes, as the CurrentContent setter
          // sets it on every page.
          if (_isSelected != value)
          {
            _isSelected = value;
            OnPropertyChanged("IsSelected");
          }
        }
      }

      /// <summary>
      /// RefreshContents sorts Contents by this value when it rebuilds the collection.
      /// </summary>
      public int LayoutIndex
      {
        get { return _layoutIndex; }
        set
        {
          if (_layoutIndex != value)
          {
            _layoutIndex = value;
            OnPropertyChanged("LayoutIndex");
          }
        }
      }

      public void Dispose()
      {
        // Casts the view model to IDisposable, disposes it and clears the reference. A second call
        // does nothing because ViewModel is then null.
        if (ViewModel is not null && ViewModel is not null)
        {
          ((IDisposable)ViewModel).Dispose();
          ViewModel = null;
        }
      }
    }

  }
}
