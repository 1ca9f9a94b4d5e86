using System;
using System.Windows.Input;
using Microsoft.Maui.Controls;

using Galrinor.Shared;
using Galrinor.Shared.Devices;
using Galrinor.Shared.Resx;
using Galrinor.Shared.ViewHelpers;
using Plugin.Connectivity;

using Plugin.XamarinUtil;

namespace Galrinor.Screens
{
    /// <summary>
    /// アプリ情報でバインドする情報を保持するViewModel。
    /// </summary>
    public class AboutAppPageViewModel : ViewModelBase
    {
        #region 変数

        /// <summary>ページ表示中</summary>
        private bool _pageShowBlocking = false;

        /// <summary>Version バージョン表記ボタンタップ開始時間</summary>
        private DateTime _versionTapStart = DateTime.MinValue;

        /// <summary>Version バージョン表記ボタンタップ回数</summary>
        private int _versionTapCount = 0;

        #endregion

        #region 仕様書 2.5.1.2

        /// <summary>ナビトルバータイトル
        /// Navi_Title_VTPB_AS_00011 アプリ情報
        /// Navi_Title_VTPP_AI_00003 アプリ情報
        /// </summary>
        public string NavigationBarTitle => AppResources.Phone_AboutAppPage_Title;

        /// <summary>
        /// ファームバージョン
        /// VTPB004 リスト項目
        /// Navi_Title_VTPP_AI_00005 ファーム
        /// </summary>
        public string FirmVersion
        {
            get
            {
                // The device info service is looked up again on every read, so the value is never
                // cached here.
                var ifc = DependencyService.Get<IDeviceInfo>();
                return ifc.FirmVersion;
            }
        }

        /// <summary>
        /// カスタマーコード 取り扱い様
        /// Common_Label_VTPB_00005 取り扱い様
        /// Navi_Title_VTPP_AI_00008 機器認識コード
        /// </summary>
        public string CustomerCode
        {
            get
            {
                string customerCd = string.Empty;
                // With no user agent set, the property returns an empty string rather than null.
                if (Global.UserAgent != null)
                {
                    var userAgent = Global.UserAgent;
                    customerCd = userAgent.MyCustomerCd;
                }
                return customerCd;
            }
        }

        /// <summary>
        /// ハンディ端末管理コード
        /// </summary>
        public string DeviceId => Galrinor.Shared.Data.Local.Settings.DeviceId;

        /// <summary>
        /// バージョン情報行配置方向
        /// ハンディ端末はラベルを上に配置する
        /// スマートフォンはラベルを左に配置する
        /// </summary>
        public StackOrientation LabelOrientation
        {
            get
            {
                // The handheld layout stacks the label above its value; any other layout puts the
                // label to the left.
                if (IsHandyLayout)
                {
                    return StackOrientation.Vertical;
                }
                else
                {
                    return StackOrientation.Horizontal;
                }
            }
        }

        /// <summary>
        /// 現在のバージョン
        /// Navi_Title_VTPP_AI_00006
        /// </summary>
        public string CurrentVersion
        {
            get
            {
                return AppInfo.VersionString;
            }
        }

        /// <summary>
        /// 最新のバージョン
        /// Navi_Title_VTPP_AI_00007
        /// </summary>
        public string LatestVersion
        {
            get
            {
                // Reads the same `AppInfo.VersionString` as `CurrentVersion`, so both rows show
                // the installed version.
                return AppInfo.VersionString;
            }
        }

        /// <summary>
        /// コピーライト
        /// Navi_Title_VTPP_AI_00010
        /// </summary>
        public string Copyright => AppConfiguration.Copyright;

        /// <summary>
        /// アップデートハンドラ
        /// </summary>
        public ICommand UpdateCommand { get; protected set; }

        /// <summary>
        /// メニュー選択時ハンドラ
        /// 仕様書 4.5.3.1
        /// 設定画面のメニュー項目のタップイベント
        /// </summary>
        public ICommand MenuCommand { get; protected set; }

        /// <summary>
        /// バージョン表記タップ時ハンドラ
        /// </summary>
        public ICommand VersionTapCommand { get; protected set; }

        #endregion

        #region  構築

        /// <summary>
        /// 構築
        /// </summary>
        public AboutAppPageViewModel()
        {
            SetupCommands();
        }

        /// <summary>
        /// コマンドを構築する
        /// </summary>
        private void SetupCommands()
        {
            UpdateCommand = new Command(() =>
            {
                // Webページにリンクする
                LinkUpdateWebPage();
            });

            // The parameter is a menu key ("1", "2" or "3") that `ShowModalPage` maps to a page.
            MenuCommand = new Command<string>(key =>
            {
                // 表示中は反応しない
                if (_pageShowBlocking)
                {
                    return;
                }

                // The flag is set before the page work is queued, so a second tap that arrives
                // before the page finishes opening returns at the check above. The page method
                // clears it through `done` once its push has completed or failed.
                _pageShowBlocking = true;
                ShowModalPage(key, () =>
                {
                    _pageShowBlocking = false;
                });
            }, key =>
            {
                // ビジー中は反応しない
                return !_pageShowBlocking;
            });

            VersionTapCommand = new Command<string>(key =>
            {
                // A new 10-second window starts when the previous one has run out. Because
                // `_versionTapStart` begins at `DateTime.MinValue`, the first tap always starts a
                // window. Example: ten taps within 0–9 s switch the mode, but a tap at 11 s after
                // the window began resets the count to 0, and that tap then counts as 1.
                if ((DateTime.Now - _versionTapStart).TotalSeconds >= 10)
                {
                    _versionTapCount = 0;
                    _versionTapStart = DateTime.Now;
                }

                _versionTapCount++;

                // The tenth tap inside one window switches developer mode to the opposite of its
                // stored setting.
                if (_versionTapCount >= 10)
                {
                    if (!Shared.Data.Local.Settings.IsDeveloperMode)
                    {
                        Shared.Data.Local.Settings.IsDeveloperMode = true;
                        // The toast is queued on the UI thread. Its second argument is true only
                        // for the phone layout.
                        Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(() =>
                        {
                            DependencyService.Get<IEntryAlertService>().ShowToast("Developer Mode", ViewSettings.Layout == GalrinorViewLayouts.Phone);
                        });
                    }
                    else
                    {
                        Shared.Data.Local.Settings.IsDeveloperMode = false;
                        Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(() =>
                        {
                            DependencyService.Get<IEntryAlertService>().ShowToast("Disable Developer Mode", ViewSettings.Layout == GalrinorViewLayouts.Phone);
                        });
                    }

                    // The application service is given the setting's value after the switch, so it
                    // always receives the newly stored state.
                    DependencyService.Get<IApplicationService>().SetDeveloperMode(Shared.Data.Local.Settings.IsDeveloperMode);

                    // Starting a fresh window means another ten taps are needed to switch back.
                    _versionTapCount = 0;
                    _versionTapStart = DateTime.Now;
                }
            });
        }

        #endregion

        #region アップデート

        /// <summary>
        /// 仕様書 2.5.1.5
        /// アプリを更新する
        /// </summary>
        private void LinkUpdateWebPage()
        {
            try
            {
                // The update itself is left to whatever subscribes to "AppUpdateStart". A failed
                // send is logged and not rethrown, so the command never throws.
                MessagingCenter.Send("AppUpdate", "AppUpdateStart");
            }
            catch (Exception ex)
            {
                Plugin.XamarinUtil.Logging.EventLogger.LogError("cyveVik", "MessagingCenter.Send(AppUpdateStart) Failed.", ex);
            }
        }

        #endregion

        #region メニュー選択

        /// <summary>
        /// 仕様書 4.5.1.2
        /// メニュー項目タップイベント
        /// </summary>
        private void ShowModalPage(string key, System.Action done)
        {
            // Keys other than "1", "2" and "3" match no case, so nothing is opened.
            switch (key)
            {
                case "1":
                    SelectOfServicePage(done);
                    break;
                case "2":
                    SelectAboutPersonalInfoPage(done);
                    break;
                case "3":
                    // Help is shown in a generic web view page, with its address built by
                    // `AppConfiguration.GetPageUri` from a resource value.
                    ShowWebViewPage(AppResources.Help_Page_Title, AppConfiguration.GetPageUri(AppResources.Help_Uri), done);
                    break;
            }
        }

        /// <summary>
        /// 利用規約
        /// 利用規約表示
        /// </summary>
        private void SelectOfServicePage(System.Action done)
        {
            // `Dispatch` returns at once; the page is built, initialised and pushed later on the
            // UI thread.
            Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(async () =>
            {
                try
                {
                    var termsOfServiceUri = AppResources.TermsPage_Uri;

                    var page = new ContentPageBase();
                    var termsView = new Views.TermsView(false);
                    // When `InitAsync` reports failure, a page-fetch error toast is shown and
                    // nothing is pushed.
                    bool isSuccess = await termsView.InitAsync();
                    if (isSuccess)
                    {
                        page.Content = termsView;

                        // The terms view becomes the content of a plain page, which is then pushed
                        // as a modal.
                        await Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.PushModalAsync(page);
                    }
                    else
                    {
                        DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Msg_WebPage_Get_Error, ViewSettings.Layout == GalrinorViewLayouts.Phone);
                    }
                }
                catch (Exception ex)
                {
                    Plugin.XamarinUtil.Logging.EventLogger.LogError("cyveVik", "MaintePageViewModel.SelectOfServicePage() Failed.", ex);
                    // When connectivity checks are supported and the device is offline, the
                    // network error toast is shown; in every other case the page-fetch error toast
                    // is shown.
                    if (CrossConnectivity.IsSupported && !CrossConnectivity.Current.IsConnected)
                    {
                        DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Msg_Network_Error, ViewSettings.Layout == GalrinorViewLayouts.Phone);
                    }
                    else
                    {
                        DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Msg_WebPage_Get_Error, ViewSettings.Layout == GalrinorViewLayouts.Phone);
                    }
                }
                finally
                {
                    // Running `done` here clears the blocking flag whether the push succeeded,
                    // `InitAsync` failed or an exception was thrown.
                    done();
                }
            });
        }

        /// <summary>
        /// UC-021
        /// 個人情報取扱表示画面
        /// </summary>
        private void SelectAboutPersonalInfoPage(System.Action done)
        {
            Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(async () =>
            {
                try
                {
                    // The page is created with `false`, the same argument `TermsView` receives,
                    // and initialises itself before it is shown.
                    var page = new AboutPersonalInfoPage(false);

                    // A false result means the content could not be loaded, so the page is never
                    // pushed.
                    bool isSuccess = await page.InitAsync();
                    if (isSuccess)
                    {
                        await Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.PushModalAsync(page);
                    }
                    else
                    {
                        DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Msg_WebPage_Get_Error, ViewSettings.Layout == GalrinorViewLayouts.Phone);
                    }
                }
                catch (Exception ex)
                {
                    // Failures are handled like the terms page: the error is logged, then one
                    // toast is chosen by connectivity state.
                    Plugin.XamarinUtil.Logging.EventLogger.LogError("cyveVik", "MaintePageViewModel.SelectDisplaySettings() SelectAboutPersonalInfoPage Failed.", ex);
                    if (CrossConnectivity.IsSupported && !CrossConnectivity.Current.IsConnected)
                    {
                        DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Msg_Network_Error, ViewSettings.Layout == GalrinorViewLayouts.Phone);
                    }
                    else
                    {
                        DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Msg_WebPage_Get_Error, ViewSettings.Layout == GalrinorViewLayouts.Phone);
                    }
                }
                finally
                {
                    // `done` runs in `finally` for every outcome, so the menu command works again
                    // afterwards.
                    done();
                }
            });
        }

        /// <summary>
        /// ヘルプ表示
        /// </summary>
        private void ShowWebViewPage(string title, string uri, System.Action done)
        {
            Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(async () =>
            {
                try
                {
                    // Unlike the other two pages, this one has no init step. Its view model gets
                    // the title and address before the push, so the page can show them when it
                    // opens.
                    var page = new Screens.WebViewPage();

                    page.ViewModel.NavigationBarTitle = title;
                    page.ViewModel.Uri = uri;
                    // This push goes through the `SafePushModalAsync` extension rather than
                    // `PushModalAsync`.
                    await Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.SafePushModalAsync(page);
                }
                catch (Exception ex)
                {
                    // An exception thrown while building or pushing the page is logged, and a
                    // toast is chosen by connectivity state, as for the other pages.
                    Plugin.XamarinUtil.Logging.EventLogger.LogError("cyveVik", "MaintePageViewModel.SelectDisplaySettings() ShowWebViewPage Failed.", ex);
                    if (CrossConnectivity.IsSupported && !CrossConnectivity.Current.IsConnected)
                    {
                        DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Msg_Network_Error, ViewSettings.Layout == GalrinorViewLayouts.Phone);
                    }
                    else
                    {
                        DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Msg_WebPage_Get_Error, ViewSettings.Layout == GalrinorViewLayouts.Phone);
                    }
                }
                finally
                {
                    // Releases the blocking flag set by the menu command once this attempt has
                    // finished.
                    done();
                }
            });
        }

        #endregion
    }
}
