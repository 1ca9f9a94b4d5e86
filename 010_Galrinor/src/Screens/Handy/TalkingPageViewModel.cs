/*
 * Routes handset key events on the call screen either to the commands of a wrapped
 * TalkingViewModel or to a small popup menu whose items depend on admin function restrictions. One
 * lazily created instance is shared. Its constructor builds the menu model, the back command and
 * the call view model, and it subscribes to driving-mode changes. OnKeyEvent decides for each key
 * whether the open menu or the call handles it, and returns true when the key was consumed. Menu
 * choices come back through OnMenuSelected, which runs the exit or end-call command and closes the
 * popup.
 */
using Microsoft.Maui.Controls;
using Plugin.XamarinUtil.Logging;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Galrinor.Handy.Views.v2;
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;
using Galrinor.Shared.Resx;
using Galrinor.Shared.ViewHelpers;
using Galrinor.Views.Handy;

namespace Galrinor.Screens.Handy;

/// <summary>
/// 通話画面のViewModel
/// </summary>
public class TalkingPageViewModel : ViewModelBase, IKeyEventHandler
{
    /// <summary>
    /// Holds the instance created by GetInstance; the constructor is private, so callers must go
    /// through GetInstance.
    /// </summary>
    private static TalkingPageViewModel _instance;
    /// <summary>
    /// RefreshMenus uses these keys to build menu items and OnMenuSelected uses them to match the
    /// chosen item, so both places must see the same strings.
    /// </summary>
    private const string _MenuCommandKeyTalkDisconnect = "TalkDisconnect";
    private const string _MenuCommandKeyTalkExit = "TalkExit";
    /// <summary>
    /// Set while OnMenuSelected runs a command, so any further selection that arrives meanwhile is
    /// ignored; the finally block clears it.
    /// </summary>
    private bool _pageShowBlocking = false;
    /// <summary>
    /// Plain auto-property with no notification; ShowMenu and CloseMenu raise PropertyChanged
    /// themselves, so setting it anywhere else will not refresh bindings.
    /// </summary>
    public bool IsMenuVisible { get; set; } = false;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    private TalkingPageViewModel()
    {
        // メニューの定義
        MenuViewModel = new MainViewMenuModel();
        MenuViewModel.Executed += OnMenuSelected;

        SetupCommands();

        // 走行モード関連
        KeyLockUtility.GetKeyLock().DrivingModeOn += (_, _) =>
        {
            // Only signals a change; IsDrivingModeOn recomputes its value from settings on every
            // read.
            OnPropertyChanged(nameof(IsDrivingModeOn));
        };
        KeyLockUtility.GetKeyLock().DrivingModeOff += (_, _) =>
        {
            OnPropertyChanged(nameof(IsDrivingModeOn));
        };

        // プラグイン用の画面
        TalkingViewModel = new TalkingViewModel(() => Global.UserAgent);
        TalkingViewModel.Layout = ViewSettings.Layout;
    }

    /// <summary>
    /// 通話プラグイン用の画面モデル
    /// </summary>
    public TalkingViewModel TalkingViewModel
    {
        get; set;
    }

    // ----- 走行モード考慮 -----

    /// <summary>
    /// 全体で走行モードが設定された場合にTrue
    /// </summary>
    public override bool IsDrivingModeOn
    {
        get
        {
            // All three flags must be true; for example, with driving mode allowed and switched on
            // but DrivingModeEnableInTalking false, this screen reports false.
            return Shared.Data.Local.Settings.AdminSettings.FunctionRestrictions.DrivingMode &&
                    Shared.Data.Local.Settings.DrivingModeEnableInTalking &&
                    Shared.Data.Local.Settings.DrivingModeOn;
        }
    }

    // ----- interface IKeyEventHandler -----

    /// <summary>
    /// インスタンスを取得する
    /// </summary>
    public static TalkingPageViewModel GetInstance()
    {
        // Only the first call constructs the instance, so the constructor's event subscriptions
        // are made once.
        if (_instance == null)
        {
            _instance = new TalkingPageViewModel();
        }
        return _instance;
    }

    /// <summary>
    /// マイクの離上通知（ポップアップ表示でもCommandを実行する必要があるため、事前にチェックしない）
    /// </summary>
    public void ReleaseMic()
    {
        try
        {
            // Goes through the same switch as hardware keys, and MicReleased has no menu check, so
            // the release command runs even while the popup is open; errors are logged as warnings
            // and swallowed.
            this.OnKeyEvent("MicReleased");
        }
        catch (Exception ex)
        {
            EventLogger.LogWarn("GalrinorXamarinSDK", "OnKeyEvent(KeyEvents.MicReleased)でエラーが発生。" + ex.Message);
        }
    }

    // ----- キーイベント -----

    /// <summary>
    /// ハンディのキーイベントを処理する
    /// </summary>
    public bool OnKeyEvent(string keyEvent)
    {
        var viewModel = this.TalkingViewModel;
        // Returning false tells the caller the key was not handled.
        if (viewModel == null)
        {
            // 通話画面ではない
            return false;
        }

        switch (keyEvent)
        {
            // Returns true even when the end-call command cannot execute, so this key is always
            // consumed.
            case "EndcallKeyDown":
                // 通話終了ボタン（またはCtrl3ボタン）
                if (viewModel.EndCallCommand.CanExecute(null))
                {
                    viewModel.EndCallCommand.Execute(null);
                }
                return true;
            // The mic cases break and end with false, so the caller sees the key as unhandled even
            // after a command runs.
            case "MicPressed":
                // マイクを押す
                if (viewModel.PressCommand.CanExecute(null))
                {
                    viewModel.PressCommand.Execute(null);
                }
                break;
            case "MicReleased":
                // マイクを離す
                if (viewModel.ReleaseCommand.CanExecute(null))
                {
                    viewModel.ReleaseCommand.Execute(null);
                }
                break;
            case "MicPressHold":
                // マイクをホールドする
                if (Global.UserAgent != null && !Global.UserAgent.MicrophoneOn)
                {
                    if (viewModel.PressCommand.CanExecute(null))
                    {
                        viewModel.PressCommand.Execute(null);
                    }
                }
                break;
            // Closing an open menu takes priority over leaving the screen or ending the call.
            case "Back":
                // メニュー表示中は閉じる
                if (IsMenuVisible)
                {
                    this.ClosePopup();
                    return true;
                }
                // 戻る（通話中はUAに切断通知）
                if (this.BackCommand.CanExecute(null))
                {
                    this.BackCommand.Execute(null);
                    return true;
                }
                break;
            // The arrow and centre keys act only while the menu is visible; otherwise they fall
            // through and return false.
            case "UpKeyDown":        // 上キーを押した
                if (IsMenuVisible)
                {
                    MenuViewModel.MovePrev();
                    return true;
                }
                break;

            case "DownKeyDown":      // 下キーを押した
                if (IsMenuVisible)
                {
                    MenuViewModel.MoveNext();
                    return true;
                }
                break;

            case "CenterKeyDown":    // 中心キーを押した
                if (IsMenuVisible)
                {
                    if (MenuViewModel.SelectedListItem != null)
                    {
                        // Passes the selected item's key to the menu model's command; with the
                        // menu open but nothing selected, the key is reported as unhandled.
                        MenuViewModel.ExecuteCommand.Execute(MenuViewModel.SelectedListItem.Key);
                        return true;
                    }
                }
                break;

            case "Menu":
                // メニュー表示中は閉じる
                if (IsMenuVisible)
                {
                    this.ClosePopup();
                    return true;
                }
                // 走行モード中はメニューが操作できないので何もしない
                if (Shared.Data.Local.Settings.AdminSettings.FunctionRestrictions.DrivingMode &&
                    Shared.Data.Local.Settings.DrivingModeOn)
                {

                }
                else
                {
                    // Unlike IsDrivingModeOn, the guard above ignores DrivingModeEnableInTalking,
                    // so the menu is blocked whenever admin driving mode is allowed and switched
                    // on.
                    switch (viewModel.TalkState)
                    {
                        case TalkStatus.TalkStateNone:
                            // 通話していない間は、メニューは出さない
                            break;
                        default:
                            // それ以外はメニュー表示
                            if (!this.IsPopupVisible)
                            {
                                // Returns true even if ShowMenu ends up showing nothing because no
                                // items are permitted.
                                this.ShowMenu();
                                return true;
                            }
                            break;
                    }
                }
                break;
        }
        return false;
    }

    // ----- ViewModelとしてのプロパティ類 -----

    /// <summary>
    /// ヘッダ表示でモード名と合わせる（通常）
    /// </summary>
    public string ModeName
    {
        get
        {
            return AppResources.TalkingPage_Title;
        }
    }

    /// <summary>
    /// ナビゲーションバーのタイトル
    /// </summary>
    public string NavigationBarTitle
    {
        get
        {
            return AppResources.TalkingPage_Title;
        }
    }

    // ----- Command -----

    /// <summary>
    /// 戻る
    /// </summary>
    public ICommand BackCommand
    {
        get; protected set;
    }

    // ----- 内部処理 -----

    private void SetupCommands()
    {
        //コマンドの作成
        this.BackCommand = new Command<string>((string key) =>
        {
            // The string parameter is ignored. During a call, Back ends the call only when the
            // admin setting TalkDisconnect allows it; otherwise it does nothing.
            if (Global.UserAgent.TalkStatus != Plugin.Galrinor.GalrinorTalkStatus.None)
            {
                EventLogger.LogDebug("iMESH",$"通話切断 TalkingPageViewModel.BackCommand TalkDisconnect={Shared.Data.Local.Settings.AdminSettings.FunctionRestrictions.TalkDisconnect}");
                // TalkViewModel.UserAgentStateChanged発火前に、先行修正。
                if (Shared.Data.Local.Settings.AdminSettings.FunctionRestrictions.TalkDisconnect)
                {
                    Global.UserAgent.EndTalk(false);
                }
            }
            // 通話していない場合は、画面を閉じて戻る。
            else
            {
                // The pop is dispatched and awaited on the UI dispatcher; a failure is logged and
                // not rethrown.
                Application.Current.Dispatcher.Dispatch(async () =>
                {
                    try
                    {
                        var nav = Application.Current.MainPage!.Navigation;
                        await nav.SafePopModalAsync(false);
                    }
                    catch (Exception ex)
                    {
                        EventLogger.LogError("iMESH", "TalkingPageViewModel.BackCommand SafePopModalAsync Failed.", ex, false);
                    }
                });
            }
        });
    }

    public bool IsPopupVisible
    {
        get
        {
            // Only the menu counts as a popup.
            return IsMenuVisible;
        }
    }

    public MainViewMenuModel MenuViewModel
    {
        get; private set;
    }

    /// <summary>
    /// ポップアップメニューで、選択状態の変更時
    /// </summary>
    private void OnMenuSelected(object sender, MainViewMenuModel.ExecuteEventArgs e)
    {
        if (_pageShowBlocking) { return; }
        var viewModel = this.TalkingViewModel;
        if (viewModel == null)
        {
            return;
        }
        _pageShowBlocking = true;

        try
        {
            switch (e.Item.Key)
            {
                case _MenuCommandKeyTalkExit:
                    // Returning here leaves the popup open; the finally block still clears the
                    // guard.
                    if (!viewModel.ExitCallCommand.CanExecute(null))
                    {
                        return;
                    }
                    viewModel.ExitCallCommand.Execute(null);
                    break;
                    
                case _MenuCommandKeyTalkDisconnect:
                    if (!viewModel.EndCallCommand.CanExecute(null))
                    {
                        return;
                    }
                    viewModel.EndCallCommand.Execute(null);
                    break;
            }

            // Also reached for an unmatched key, because the switch has no default, so any other
            // item just closes the popup.
            this.ClosePopup();
        }
        catch(Exception ex)
        {
            EventLogger.LogError("iMESH", "TalkingPageViewModel.OnMenuSelected Failed.",ex, false);
        }
        finally
        {
            _pageShowBlocking = false;
        }
    }

    private void RefreshMenus()
    {

        // A fresh collection is built each time, ordered exit first and then disconnect; if both
        // restrictions are off, it stays empty.
        MenuViewModel.ListItems = new ObservableCollection<MainViewMenuModel.ListItem>();
        if (Shared.Data.Local.Settings.AdminSettings.FunctionRestrictions.TalkExit)
        {
            var item1 = new MainViewMenuModel.ListItem(_MenuCommandKeyTalkExit, AppResources.Label_Talk_Exit, false);
            // The unboxing cast requires the FontSize_L resource to hold a double, otherwise it
            // throws.
            item1.TitleFontSize = (double)Application.Current.Resources["FontSize_L"];
            item1.TitleHorizontalOptions = LayoutOptions.Center;
            MenuViewModel.ListItems.Add(item1);
        }
        if (Shared.Data.Local.Settings.AdminSettings.FunctionRestrictions.TalkDisconnect)
        {
            var item2 = new MainViewMenuModel.ListItem(_MenuCommandKeyTalkDisconnect, AppResources.Label_Talk_Disconnect, false);
            item2.TitleFontSize = (double)Application.Current.Resources["FontSize_L"];
            item2.TitleHorizontalOptions = LayoutOptions.Center;
            MenuViewModel.ListItems.Add(item2);
        }
    }

    private void ShowMenu()
    {
        if (!this.IsMenuVisible)
        {
            // The list is reset and rebuilt, and MoveFirst then selects the first item so the
            // centre key has a selection to execute.
            MenuViewModel.ResetListItem();
            RefreshMenus();

            // 表示するメニューが一つもない場合は表示しない
            if (MenuViewModel.ListItems.Count == 0) return;
            
            MenuViewModel.MoveFirst();
            this.IsMenuVisible = true;
            // Both notifications are raised because IsPopupVisible is derived from IsMenuVisible.
            this.OnPropertyChanged(nameof(IsMenuVisible));
            this.OnPropertyChanged(nameof(IsPopupVisible));
        }
    }

    private void CloseMenu()
    {
        if (this.IsMenuVisible)
        {
            this.IsMenuVisible = false;
            this.OnPropertyChanged(nameof(IsMenuVisible));
            this.OnPropertyChanged(nameof(IsPopupVisible));
        }
    }

    // Back<-Menuタップから遷移
    public void ClosePopup()
    {
        // Shared entry point for the Back and Menu keys and for the end of a menu selection.
        this.CloseMenu();
    }
}
