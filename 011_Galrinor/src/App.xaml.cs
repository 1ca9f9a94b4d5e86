/*
 * Sets up the application object: it picks the theme, culture and first page, and hands startup
 * and lifecycle events to the platform-specific IApp that the constructor receives. Several calls
 * go through the static _app, which OnStart fills from the lazy argument, so those calls depend on
 * OnStart having run first. License events from Global end in a toast, a log flush and, two
 * seconds later, a reboot or exit. OnStart also configures crash reporting: the user id is built
 * from the stored settings, and each crash report gets a device summary attached.
 */
using System;

using System.Threading.Tasks;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

using Galrinor.Screens;
using Galrinor.Shared;
using Galrinor.Shared.Resx;
using Galrinor.Shared.Initializing;
using Galrinor.Themes;
using Galrinor.Shared.ViewHelpers;
using System.Threading;

using Galrinor.Shared.Data.Local;
using Galrinor.Shared.Data.WebServices;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Plugin.XamarinUtil.Logging;
using Galrinor.Shared.Devices;


namespace Galrinor;

public partial class App : Application
{
    /// <summary>
    /// Shared by every App instance and assigned only once, in OnStart, so later instances keep the
    /// first instance's value.
    /// </summary>
    private static IApp _app = null;
    /// <summary>
    /// Evaluated on the first OnStart that finds _app still null.
    /// </summary>
    private Lazy<IApp> _starupApp = null;
    /// <summary>
    /// Passed to IStartup.Start, and its ChannelId is cleared on every sleep.
    /// </summary>
    private StartupArgument _starupArgs = null;

    public static event EventHandler<EventArgs> Resumed;
    public static event EventHandler<EventArgs> Paused;


    /// <summary>
    /// The theme is applied before the first page is created, so the page can resolve the theme
    /// resources when it is built.
    /// </summary>
    public App(StartupArgument args, Lazy<IApp> app)
    {
        InitializeComponent();

        EventLogger.LogStartMedhot(nameof(App) + "()");
        SetTheme();
        _starupArgs = args;
        _starupApp = app;

        SetupCulture();

        Application.Current.MainPage = new Galrinor.CustomNavigationPage(new Galrinor.Screens.StartupPage());

        // Every popped modal has its view model disposed and unbound, except pages marked
        // ISingletonPage, which keep their binding context for reuse.
        Application.Current.ModalPopped += (sender, e) =>
        {
            if (e.Modal is ISingletonPage)
                return;

            if (e.Modal.BindingContext is IDisposable disposable)
            {
                disposable.Dispose();
            }
            e.Modal.BindingContext = null;
        };

        // Removing the handler before adding it keeps this instance subscribed at most once to
        // each Global event.
        Global.Logout -= Global_Logout;
        Global.Logout += Global_Logout;

        Global.LicenseDeactivated -= Global_LicenseDeactivated;
        Global.LicenseDeactivated += Global_LicenseDeactivated;

        Global.LicenseActivated -= Global_LicenseActivated;
        Global.LicenseActivated += Global_LicenseActivated;

        Global.LicenseReactivated -= Global_LicenseReactivated;
        Global.LicenseReactivated += Global_LicenseReactivated;

        EventLogger.LogEndMedhot(nameof(App) + "()");
    }

    public static void Exit()
    {
        _app.Exit();
    }

    #region App静的メソッド
    public static IMcAccount CurrentMcAccount()
    {
        return Global.McAccount;
    }

    public static void ShowLicensePage()
    {
        _app.ShowLicensePage();
    }
    #endregion

    protected override void OnStart()
    {
        EventLogger.LogStartMedhot(nameof(App) + "." + nameof(App.OnStart));

        // Handle when your app starts
        AppCenter.Start("android=<android-app-secret>;ios=<ios-app-secret>",
                      typeof(Analytics),
                      typeof(Crashes));
        // The id joins the three settings with a pipe, so customer "C1", agent 5 and device "d9"
        // give "C1|5|d9".
        AppCenter.SetUserId($"{Settings.CustomerCd}|{Settings.UserAgentCd}|{Settings.DeviceId}");
        // エラー添付ファイル(最大2MBytes)にデバイス情報を書き込む
        Crashes.GetErrorAttachments = (ErrorReport report) =>
        {
            // Crashes calls this while it builds a report; GetDeviceInfo never throws, so the
            // attachment is always produced.
            return new[] { ErrorAttachmentLog.AttachmentWithText(GetDeviceInfo(), "DeviceInfo.txt") };
        };

        // GALRINOR Noの変更をハンドル
        MessagingCenter.Subscribe<String>(this, "GalrinorNoChanged", sender =>
        {
            // Each of these three handlers rebuilds the same user id, and any failure to read the
            // settings is ignored.
            try
            {
                AppCenter.SetUserId($"{Settings.CustomerCd}|{Settings.UserAgentCd}|{Settings.DeviceId}");
            }
            catch
            {
            }
        });

        // ハードウェアIDの変更をハンドル
        MessagingCenter.Subscribe<String>(this, "DeviceIdChanged", sender =>
        {
            try
            {
                AppCenter.SetUserId($"{Settings.CustomerCd}|{Settings.UserAgentCd}|{Settings.DeviceId}");
            }
            catch
            {
            }
        });

        // ライセンス方式設定の変更をハンドル
        MessagingCenter.Subscribe<String>(this, "LicenseActivated", sender =>
        {
            try
            {
                AppCenter.SetUserId($"{Settings.CustomerCd}|{Settings.UserAgentCd}|{Settings.DeviceId}");
            }
            catch
            {
            }
        });

        if (_app == null)
        {
            // This runs before the background startup task, which needs _app to be set.
            _app = this._starupApp.Value;
        }

        Task.Run(() =>
        {
            // Startup runs on the thread pool, so OnStart returns before it finishes and the
            // initialisation check below runs alongside it.
            var startup =
                DependencyService.Get<IStartup>();
            startup.Start(_app, _starupArgs);

            #region 起動イベント生成
            // Logged inside the task, so it marks when startup has finished and not when OnStart
            // returned.
            EventLogger.LogEndMedhot(nameof(App) + "." + nameof(App.OnStart));

            #endregion
        });

        // 端末が初期化されているかチェック
        bool isInit = Galrinor.Shared.Data.Local.Settings.UserAgentCd > 0
            && !string.IsNullOrEmpty(Galrinor.Shared.Data.Local.Settings.CustomerCd);
        
        // A device counts as initialised only when UserAgentCd is positive and CustomerCd is
        // non-empty; an uninitialised device skips the storage check.
        if (isInit)
        {
            // 存在チェック
            string refreshToken = null;
            try
            {
                // The token is read only to test that storage can be accessed, and the value
                // itself is discarded.
                refreshToken = Galrinor.Shared.Data.Local.Settings.McAccountRefreshToken;
            }
            catch (Exception ex)
            {
                Plugin.XamarinUtil.Logging.EventLogger.LogError(
                    "iMESH", $"設定情報にアクセスできませんでした。セキュアストレージへアクセスできなくなっている可能性があります。"
                    + $"初期化のため、ライセンス認証画面を開きます。", ex, false);
                _app.ShowLicensePage();
            }
        }
    }

    private void Global_Logout(object sender, EventArgs e)
    {
        // Relies on _app having been set by OnStart.
        _app.ShowLoginPage();
    }

    private void Global_LicenseDeactivated(object sender, LicenseDeactivatedEventArgs e)
    {
        // The handler returns at once; the toast, log flush and shutdown all happen on background
        // threads.
        Task.Run(() =>
        {
            // In exclusive mode the device turns that mode off and reboots; otherwise the app only
            // closes.
            if (e.IsExclusiveMode)
            {
                Application.Current.Dispatcher.Dispatch(() =>
                {
                    // The second ShowToast argument is true only for the Phone layout.
                    DependencyService
                        .Get<IEntryAlertService>()
                        .ShowToast(AppResources.Msg_Reboot, Galrinor.Shared.ViewSettings.Layout == GalrinorViewLayouts.Phone);
                });
                try
                {
                    DependencyService.Get<IApplicationService>()
                        .SetExclusiveMode(false);
                }
                catch
                {
                }
            }
            else
            {
                DependencyService
                    .Get<IEntryAlertService>()
                    .ShowToast(AppResources.Msg_App_Closing, Galrinor.Shared.ViewSettings.Layout == GalrinorViewLayouts.Phone);
             }

            try
            {
                // Pending log entries are written out before the process ends, and a failure here
                // does not stop the shutdown.
                EventLogger.Flush();
            }
            catch
            {
            }

            // トーストが表示し終わるまで待つ
            Task.Run(async () =>
            {
                // The wait runs on its own task, so the outer task ends without waiting for the
                // reboot or exit.
                await Task.Delay(2000);
                if (e.IsExclusiveMode)
                {
                    DependencyService.Get<IApplicationService>()
                        .Reboot();
                }
                else
                {
                    Exit();
                }
            });
        });
    }
    /// <summary>
    /// Nothing happens unless Settings.DeviceOwner is true; in that case the device turns on
    /// exclusive mode and reboots.
    /// </summary>
    private void Global_LicenseActivated(object sender, LicenseActivatedEventArgs e)
    {
        Task.Run(() =>
        {
            // ライセンス認証後に占有モードをONにする(自端末でライセンス認証したら自端末で有効に)
            if (Settings.DeviceOwner)
            {
                Application.Current.Dispatcher.Dispatch(() =>
                {
                    DependencyService
                        .Get<IEntryAlertService>()
                        .ShowToast(AppResources.Msg_Reboot2, Galrinor.Shared.ViewSettings.Layout == GalrinorViewLayouts.Phone);
                });
                try
                {
                    // A failure to turn on exclusive mode is ignored, and the reboot still
                    // follows.
                    DependencyService.Get<IApplicationService>()
                        .SetExclusiveMode(true);
                }
                catch
                {
                }

                try
                {
                    EventLogger.Flush();
                }
                catch
                {
                }

                // トーストが表示し終わるまで待つ
                Task.Run(async () =>
                {
                    await Task.Delay(2000);
                    DependencyService.Get<IApplicationService>()
                        .Reboot();
                });
            }
        });
    }
    private void Global_LicenseReactivated(object sender, LicenseReactivatedEventArgs e)
    {
        // The new license values are stored synchronously, before any background work starts, so
        // they are saved before the reboot scheduled below.
        Settings.CustomerCd = e.LicenseActivated.CustomerCd;
        Settings.UserAgentCd = e.LicenseActivated.UserAgentCd;
        Settings.UserAgentType = (Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages.UATypes)e.LicenseActivated.UaType;
        Settings.McAccountRefreshToken = e.RefreshToken;
        Settings.ChatUserId = e.LicenseActivated.ChatUserId;
        Settings.MlocaMobileId = e.LicenseActivated.MlocaMobileId;
        // Derived here rather than read from the event: any non-empty MlocaMobileId counts as
        // licensed.
        Settings.MlocaLicensed = !string.IsNullOrEmpty(e.LicenseActivated.MlocaMobileId);
        Settings.GgwTerminalId = e.LicenseActivated.GgwTerminalId;
        Settings.UaType = e.LicenseActivated.UaType;
        // The keepalive and GPS values are reset to the configuration defaults instead of being
        // carried over.
        IAppConfiguration conf = AppConfiguration.GetIntance();
        Settings.SessionServerKeepaliveInterval = conf.GetSessionServerKeepaliveInterval();
        // Reset to 0 on every reactivation.
        Settings.IntervalModeTimer = 0;
        Settings.MlocaGpsSpan = conf.GetMlocaGpsSpan();
        Settings.MlocaGpsMinTime = conf.GetGpsMinTime();
        Settings.MlocaGpsMinDistance = conf.GetGpsMinDistance();
        Settings.UiVersion = "2";    // Androidは"2"になっているので同様にする

        Task.Run(() =>
        {
            Application.Current.Dispatcher.Dispatch(() =>
            {
                DependencyService
                    .Get<IEntryAlertService>()
                    .ShowToast(AppResources.Msg_Reboot2, Galrinor.Shared.ViewSettings.Layout == GalrinorViewLayouts.Phone);
            });
            try
            {
                // Exclusive mode is requested only when the earlier deactivation was not in
                // exclusive mode; the reboot happens in both cases.
                if (!e.LicenseDeactivated.IsExclusiveMode)
                {
                    DependencyService.Get<IApplicationService>()
                        .SetExclusiveMode(true);
                }
            }
            catch
            {
            }

            try
            {
                EventLogger.Flush();
            }
            catch
            {
            }
            // トーストが表示し終わるまで待つ
            Task.Run(async () =>
            {
                await Task.Delay(2000);
                DependencyService.Get<IApplicationService>()
                    .Reboot();
            });
        });
    }
    #region Event

    #region OnSleep, OnResume    
    /// <summary>
    /// Subscribers are told before _app.OnSleep runs, and failures in the message or the Paused
    /// handlers do not stop it.
    /// </summary>
    protected override void OnSleep()
    {
        EventLogger.LogStartMedhot($"{nameof(App)}.{nameof(OnSleep)}");

        try
        {
            MessagingCenter.Send(this, "OnSleep");
        }
        catch (Exception ex)
        {
            EventLogger.LogError("iMESH", "MessagingCenter.Send(OnSleep) Failed.", ex, false);
        }
        try
        {
            Paused?.Invoke(this, null);
        }
        catch
        {
        }

        // Depends on _app having been set by OnStart.
        _app.OnSleep();

        // After the first sleep, resuming no longer sees the channel that came with the launch
        // arguments.
        _starupArgs.ChannelId = null;

        EventLogger.LogEndMedhot($"{nameof(App)}.{nameof(OnSleep)}");
    }

    /// <summary>
    /// The order is the reverse of OnSleep: _app.OnResume runs before the Resumed event is raised.
    /// </summary>
    protected override void OnResume()
    {
        EventLogger.LogStartMedhot($"{nameof(App)}.{nameof(OnResume)}");

        try
        {
            MessagingCenter.Send(this, "OnResume");
        }
        catch (Exception ex)
        {
            EventLogger.LogError("iMESH", "MessagingCenter.Send(OnResume) Failed.", ex, false);
        }

        _app.OnResume();

        try
        {
            Resumed?.Invoke(this, null);
        }
        catch
        {
        }

        EventLogger.LogEndMedhot($"{nameof(App)}.{nameof(OnResume)}");
    }
    #endregion
    #endregion

    #region "Private Methods"
    private void SetupCulture()
    {
        // LocalizeExtension.cが参照するAppResources.Cultureにカルチャを
        // 設定しておかないとやっぱりデバイスの言語になる。
        // 違う言語を参照するAppResources.Cultureを作れば可能だが、
        // 1言語毎にクラスを作るのとか、resxの一部キーを変えたい場合の
        // メンテのし辛さを考慮すると現実的でない。
        // Locale.Currentもセットされるが、resxの取得には影響しないようだ。

        if ((Device.RuntimePlatform == "iOS")
            || (Device.RuntimePlatform == "Android"))
        {
            var ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
            AppResources.Culture = ci; // set the RESX for resource localization
            DependencyService.Get<ILocalize>().SetLocale(ci); // set the Thread for locale-aware methods
        }
    }

    private void SetTheme()
    {
        EventLogger.LogStartMedhot(nameof(App) + "." + nameof(App.SetTheme));
        // テーマ用のリソースを変更する
        if (Resources is not null)
            Resources.Clear();
        // Phone and Tablet share one theme. Any other layout value leaves the cleared resource
        // dictionary as it is.
        switch (Galrinor.Shared.ViewSettings.Layout)
        {
            case GalrinorViewLayouts.Handy:
                Resources = new HandyAppTheme();
                break;
            case GalrinorViewLayouts.Phone:
            case GalrinorViewLayouts.Tablet:
                Resources = new PhoneAppTheme();
                break;
            case GalrinorViewLayouts.IM530:
                Resources = new Galrinor.Themes.IM530AppTheme();
                break;
        }
        EventLogger.LogEndMedhot(nameof(App) + "." + nameof(App.SetTheme));
    }

    /// <summary>
    /// Builds the JSON text for the crash attachment. It returns a fixed error string instead of
    /// throwing, because it runs inside crash reporting.
    /// </summary>
    private string GetDeviceInfo()
    {
        try
        {
            Galrinor.Shared.Devices.IDeviceInfo info = null;
            try
            {
                // If the device service cannot be resolved, FirmVersion and DeviceName are
                // reported as "unknown" instead of failing the whole summary.
                info = DependencyService.Get<Galrinor.Shared.Devices.IDeviceInfo>();
            }
            catch
            {
            }


            var info2 = new
            {
                CustomerCd = Settings.CustomerCd,
                AgentCd = Settings.UserAgentCd,
                Server = $"{Settings.SessionServer.Address}:{Settings.SessionServer.Port}",
                DeviceId = Settings.DeviceId,
                ChatUserId = Settings.ChatUserId,
                MlocaMobileId = Settings.MlocaMobileId,
                GgwTerminalId = Settings.GgwTerminalId,
                UsageRegion = Settings.UsageRegion.ToString(),
                IsDeveloperMode = Settings.IsDeveloperMode,
                ExclusiveMode = Settings.ExclusiveMode,
                IsDeviceOwner = Settings.DeviceOwner,
                IsExclusive = Settings.IsExclusiveMode().ToString(),
                UiVersion = Settings.UiVersion,
                FirmVersion = info == null ? "unknown" : info.FirmVersion,
                DeviceName = info == null ? "unknown" : info.DeviceName
            };
            // The JSON property names are the names of the anonymous type's members, for example
            // "AgentCd" for UserAgentCd.
            return Newtonsoft.Json.JsonConvert.SerializeObject(info2);
        }
        catch
        {
            return "GetDeviceInfo Error.";
        }
    }
    #endregion
}
