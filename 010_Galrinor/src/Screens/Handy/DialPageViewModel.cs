/*
 * Turns hardware key and numeric key events into actions on a DialViewModel, and passes on that
 * model's property changes for the view to bind to. The constructor builds the DialViewModel and
 * subscribes to its Error and PropertyChanged events and to its input model's PropertyChanged. Key
 * input has no effect unless IsActive is true. The _pageShowBlocking flag stops a second call from
 * starting until the completion callback given to CallAsync clears it. Dispose releases the
 * DialViewModel and sets the field to null.
 */
using Microsoft.Maui.Controls;
using Plugin.Galrinor;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Galrinor.Shared;
using Galrinor.Shared.ViewHelpers;
using Galrinor.Views.Handy;

namespace Galrinor.Screens.Handy;


public class DialPageViewModel : ViewModelBase, INumKeyEventHandler, IKeyEventHandler, IDisposable
{
    /// <summary>
    /// このページがアクティブになっているかどうかを返します。
    /// </summary>
    public bool IsActive { get; set; } = false;

    /// <summary>
    /// このページが Major コンテンツ (ダイアログ) を表示しているかどうかを返します。
    /// </summary>
    private bool _pageShowBlocking = false;

    private DialViewModel _dialViewModel;
    public DialViewModel DialViewModel
    {
        get => _dialViewModel;
        set
        {
            _dialViewModel = value;
            OnPropertyChanged(nameof(DialViewModel));
            OnPropertyChanged(nameof(NavigationBarTitle));
        }
    }

    public string NavigationBarTitle
    {
        get
        {
            // Returns an empty string while DialViewModel is null, for example after Dispose.
            return DialViewModel != null ? DialViewModel.DialInputViewModel.ModeName : string.Empty;
        }
    }

    public bool CanForce => DialViewModel.DialInputViewModel.CanForce();

    public string ForceCommandLabel => $" : {Galrinor.Shared.Resx.AppResources.Label_ForcedCall}";

    public ICommand ForceCommand { get; protected set; }

    public ICommand BackCommand { get; protected set; }

    public DialPageViewModel() : base()
    {
        // Passes a delegate rather than the value itself, so each call of it reads whatever
        // Global.UserAgent holds at that moment.
        _dialViewModel = new DialViewModel(() => Global.UserAgent);
        _dialViewModel.Error += OnDialViewModelError;
        _dialViewModel.Layout = ViewSettings.Layout;

        // NavigationBarTitle のため
        _dialViewModel.PropertyChanged += OnDialViewModelPropertyChanged;
        // Both sources share one handler, and only ModeName changes are passed on.
        _dialViewModel.DialInputViewModel.PropertyChanged += OnDialViewModelPropertyChanged;

        SetUpCommands();
    }

    private void OnDialViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // DialViewModel? の各プロパティ変更を直接使用せずに
        // ViewModel を介して代理通知を行う。
        if (e.PropertyName == nameof(DialViewModel.DialInputViewModel.ModeName))
        {
            // The sender is not checked, so a ModeName change from either subscribed object raises
            // all three dependent properties.
            OnPropertyChanged(nameof(NavigationBarTitle));
            OnPropertyChanged(nameof(ForceCommandLabel));
            OnPropertyChanged(nameof(CanForce));
        }
    }

    private void OnDialViewModelError(object sender, Plugin.Galrinor.ErrorEventArgs e)
    {
        // Errors from the dial model appear to the user only as a toast from the dependency
        // service.
        Microsoft.Maui.Controls.DependencyService.Get<IEntryAlertService>()
            .ShowToast(e.Message, false);
    }

    public void Dispose()
    {
        // The null check makes repeated Dispose calls have no further effect.
        if (_dialViewModel != null)
        {
            _dialViewModel.Dispose();
            _dialViewModel = null;
        }
    }

    /// <summary>
    /// 数字テンキーの入力処理
    /// </summary>
    public bool OnNumKeyEvent(NumKeyEventArgs e)
    {
        // The digit is forwarded as a string. The method returns false in every case, so a numeric
        // key is never reported as handled.
        if (IsActive)
        {
            DialViewModel.DialInputViewModel.PressNumKey(e.Num.ToString());
        }

        return false;
    }

    public bool OnKeyEvent(string keyEvent)
    {
        // An inactive page reports every key as unhandled.
        if (IsActive == false)
        {
            return false;
        }

        switch (keyEvent)
        {
            case "SharpKeyDown":
                DialViewModel.DialInputViewModel.PressNumKey("#");
                break;

            case "LeftKeyDown":  // 左矢印ボタン
                // Outside UID mode the left and right keys are consumed (true) with no effect. In
                // UID mode they set the group type and then fall through to return false.
                if (DialViewModel.DialInputViewModel.Mode != DialModes.UID)
                {
                    return true;
                }

                // ユーザー ID モードではグループ切替を行う
                // グループタイプ切替 (個人<=>グループ)
                if (DialViewModel.DialInputViewModel.GroupType != GroupTypes.Individual)
                {
                    DialViewModel.DialInputViewModel.GroupType = GroupTypes.Individual;
                }
                break;

            case "RightKeyDown":  // 右矢印ボタン
                if (DialViewModel.DialInputViewModel.Mode != DialModes.UID)
                {
                    return true;
                }

                // ユーザー ID モードではグループ切替を行う
                // グループタイプ切替 (個人<=>グループ)
                if (DialViewModel.DialInputViewModel.GroupType != GroupTypes.Group)
                {
                    DialViewModel.DialInputViewModel.GroupType = GroupTypes.Group;
                }
                break;

            case "DownKeyDown":  // 下矢印ボタン
                // The current PeerNo is passed so the model can move relative to the entry now
                // selected.
                DialViewModel.NextItemCommand.Execute(DialViewModel.DialInputViewModel.PeerNo);
                // ハンドルしたことにして返す。
                return true;

            case "UpKeyDown":  // 上矢印ボタン
                DialViewModel.PrevItemCommand.Execute(DialViewModel.DialInputViewModel.PeerNo);
                // ハンドルしたことにして返す。
                return true;

            case "CenterKeyDown":  // OKボタン
                // The OK key places a forced call ("F") with no confirmation. It returns true even
                // when no user agent exists and nothing happens.
                if (Global.UserAgent != null)
                {
                    // OKボタン: 実行確認なし、強制呼。
                    DialViewModel.CallCommand.Execute("F");
                }
                // ハンドルしたことにして返す。
                return true;

            case "MicPressed":
            case "CallKeyDown":
            case "MicPressHold":
                if (Global.UserAgent != null)
                {
                    // While a call is pending, a repeated call key breaks out and returns false
                    // instead of true.
                    if (_pageShowBlocking)
                    {
                        break;
                    }
                    _pageShowBlocking = true;

                    // The callback clears the blocking flag, and the false argument skips the
                    // confirmation step.
                    Task by = DialViewModel.CallAsync(
                        () =>
                        {
                            _pageShowBlocking = false;
                        },
                        false  // 発呼の実行確認なし
                    );
                }
                // ハンドルしたことにして返す。
                return true;

            case "Menu":
                // Menu opens the list only when it is hidden, and Back closes it only when it is
                // visible. In all other cases both return false so the caller can handle the key.
                if (DialViewModel.ListIsVisible == false)
                {
                    DialViewModel.SwitchListViewCommand.Execute(null);
                    return true;
                }
                break;

            case "Back":
                if (DialViewModel.ListIsVisible == true)
                {
                    DialViewModel.SwitchListViewCommand.Execute(null);
                    return true;
                }
                break;

        }

        return false;
    }

    private void SetUpCommands()
    {
        // The command parameter is ignored, and every execution issues a forced call.
        ForceCommand = new Command<string>(
            (key) => {
                DialViewModel.CallCommand.Execute("F");
            }
        );
        BackCommand = new Command<string>(
            (key) => {
                // Navigation runs through the dispatcher, and any exception from popping the modal
                // page is logged instead of being thrown.
                Application.Current.Dispatcher.Dispatch(async () => {
                    try
                    {
                        await Application.Current.MainPage.Navigation.SafePopModalAsync(false);
                    }
                    catch (Exception e)
                    {
                        Plugin.XamarinUtil.Logging.EventLogger.LogError(
                            "iMESH",
                            "DialPageViewModel.BackCommand SafePushModalAsync Failed.",
                            e,
                            false
                        );
                    }
                });
            }
        );
    }
}
