/*
 * Lets the user change their own number: the content view binds an entry box to a view model, and
 * that view model's Regist validates the input, then changes the number through
 * Global.UserAgent.ChangeMyCd off the UI thread behind a progress overlay. If that succeeds and
 * MLoca is licensed, the same number is passed to MLoca; a failure there is only logged. On
 * success the local setting is updated and a change message is broadcast, and the display name is
 * changed too when it matched the old number. Each failure path shows a toast and returns false.
 */
using Plugin.MLoca;
using Plugin.Galrinor;
using Plugin.XamarinUtil.Logging;
using System.Threading.Tasks;
using Galrinor.Controls;
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;
using Galrinor.Shared.ViewHelpers;
using Galrinor.Shared.Resx;

namespace Galrinor.Views;

public partial class GalrinorNoSettingContentView : ContentViewBase, IFocusController
{
    public GalrinorNoSettingContentView()
    {
        InitializeComponent();
        // Each new view gets its own view model, so the entered text does not survive recreating
        // the view.
        BindingContext = new GalrinorNoSettingPageViewModel();
    }

    /// <summary>
    /// 対象画面のモデルを取得する。
    /// </summary>
    public GalrinorNoSettingPageViewModel ViewModel
    {
        get
        {
            // Uses "as", so this returns null if BindingContext has been replaced by an object of
            // another type.
            return this.BindingContext as GalrinorNoSettingPageViewModel;
        }
    }

    /// <summary>
    /// 画面のフォーカス対象コントロールを取得する。
    /// </summary>
    /// <returns>コントロール配列</returns>
    public View[] GetFocasables()
    {
        // The new-number entry is the only focus target this view offers.
        return new View[] { this.txtNewNo };
    }
}

/// <summary>
/// VPT番号設定画面用の ViewModel クラス。
/// </summary>
public class GalrinorNoSettingPageViewModel : ViewModelBase
{
    private string _userAgentCd = string.Empty;

    /// <summary>
    /// 現在のVPT番号表示用のテキスト。
    /// </summary>
    public string NowGalrinorNo
    {
        get
        {
            // Built again on every read from the current MyCd, e.g. label, colon, then 12 when
            // MyCd is 12.
            return AppResources.NoSettingPage_Label_NowNo +
                AppResources.Colon +
                Global.UserAgent.MyCd;
        }
    }

    /// <summary>
    /// GALRINOR 番号入力欄の値。
    /// </summary>
    public string UserAgentCd
    {
        get
        {
            return _userAgentCd;
        }

        set
        {
            _userAgentCd = value;

            // The property name is passed as a string literal, so renaming the property means
            // changing this string as well.
            this.OnPropertyChanged("UserAgentCd");
        }
    }

    /// <summary>
    /// GALRINOR 番号登録処理。（ローカル環境 → サーバ（Galrinor + MLoca）の順で変更登録します。）
    /// </summary>
    /// <returns>登録処理に成功したら true、失敗したら false。</returns>
    public async Task<bool> Regist()
    {
        // Assigned only once both checks pass, and then used for both the Galrinor change and the MLoca
        // change.
        ushort userAgentCd;

        // Null or empty input fails here, before any progress overlay is shown or any call is
        // made.
        if (string.IsNullOrEmpty(UserAgentCd))
        {
            DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Msg_NoSetting_InvalidNo_Error, ViewSettings.Layout == GalrinorViewLayouts.Phone);
            return false;
        }
        else
        {
            // TryParse rejects non-digits, negatives and anything over 65535, and the range check
            // narrows that to 1–9999: "0" parses but is below 1, "10000" parses but is over 9999,
            // and "70000" fails TryParse.
            if (!ushort.TryParse(UserAgentCd, out userAgentCd) || userAgentCd < 1 || userAgentCd > 9999)
            {
                DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Msg_NoSetting_InvalidNo_Error, ViewSettings.Layout == GalrinorViewLayouts.Phone);
                return false;
            }
        }

        try
        {
            // ローカル環境 → サーバ（Galrinor（→MLoca））の順で変更登録します。
            ChangeUserAgentCdResults changeResult =
                ChangeUserAgentCdResults.Success;

            // Write.
            DependencyService.Get<IHUDProvider>().ShowProgress();
            // The finally clears the overlay even if ChangeMyCd throws; that exception then
            // reaches the outer catch and shows the generic error toast.
            try
            {
                // changeResult is captured by the lambda and read after the await, so every later
                // branch sees the library's result.
                await Task.Run(() =>
                {
                    // Vptライブラリ（※Vpt側でローカルとサーバを更新します。）
                    changeResult = Global.UserAgent.ChangeMyCd(userAgentCd);
                });
            }
            finally
            {
                DependencyService.Get<IHUDProvider>().Dismiss();
            }

            // MLocaライセンス済みかつ Vpt番号のサーバ側変更に成功した場合
            if (CrossMLoca.Current.IsLicensed &&
                changeResult == ChangeUserAgentCdResults.Success)
            {
                // MLoca
                DependencyService.Get<IHUDProvider>().ShowProgress();

                try
                {
                    // An exception from EditMyNo is logged and does not skip the switch, because the
                    // Galrinor change already succeeded.
                    await Task.Run(() =>
                    {
                        // The number is sent as a plain decimal string without padding, e.g. 42
                        // becomes "42".
                        CrossMLoca.Current.EditMyNo(userAgentCd.ToString());
                    });
                }
                catch (Exception ex)
                {
                    EventLogger.LogError("iMESH", "CrossMLoca.Current.EditMyNo Failed.", ex, false);
                }
                finally
                {
                    DependencyService.Get<IHUDProvider>().Dismiss();
                }
            }

            // This switch runs whether or not the MLoca step ran or failed.
            switch (changeResult)
            {
                // 作成成功
                case ChangeUserAgentCdResults.Success:
                    // Vpt番号（ローカル変更）
                    ushort preMyCd = Settings.UserAgentCd;
                    // The stored value is taken from MyCd after the change, not from the parsed
                    // input, and preMyCd is read first so the display-name check can compare
                    // against the old number.
                    Settings.UserAgentCd = Global.UserAgent.MyCd;
                    // Listeners are told about the change before the display-name step, so they
                    // hear of it even if Regist later returns false.
                    MessagingCenter.Send("GalrinorNo", "GalrinorNoChanged");

                    // 変更前の Vpt番号 と 表示名が同じだった場合は一緒に変更する。
                    if (preMyCd.ToString() == Global.UserAgent.MyName)
                    {
                        // 表示名（変更 + サーバ登録）
                        var isDisplayNameChanged = await CommonUtil.ChangeDisplayName(Global.UserAgent.MyCd.ToString(), true);
                        
                        // When this is false, Regist returns false even though the number has
                        // already been changed and saved locally.
                        if (isDisplayNameChanged)
                        {
                            try
                            {
                                // A failed broadcast is only logged, and Regist still returns
                                // true.
                                MessagingCenter.Send("DisplayNameChanged", "DisplayNameChanged");
                            }
                            catch (Exception ex)
                            {
                                EventLogger.LogError("iMESH", "MessagingCenter.Send(DisplayNameChanged) Failed.", ex, false);
                            }

                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return true;
                    }

                // サーバーエラー
                case ChangeUserAgentCdResults.ServerError:
                    DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Msg_NoSetting_ServerError, ViewSettings.Layout == GalrinorViewLayouts.Phone);
                    return false;

                // VPT番号重複
                case ChangeUserAgentCdResults.Duplicated:
                    DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Msg_NoSetting_AlreadyExists, ViewSettings.Layout == GalrinorViewLayouts.Phone);
                    return false;

                // 指定したデバイスが見つからない。
                case ChangeUserAgentCdResults.NotFound:
                    DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Msg_NoSetting_DeviceNotFound, ViewSettings.Layout == GalrinorViewLayouts.Phone);
                    return false;

                default:
                    // ありえない戻り値のため、処理しない。
                    return false;
            }
        }
        catch
        {
            // Catches anything thrown outside the inner handlers, such as errors from ChangeMyCd,
            // the settings write or ChangeDisplayName, and reports them all with one generic
            // message.
            DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Msg_NoSetting_Error, ViewSettings.Layout == GalrinorViewLayouts.Phone);
            return false;
        }
    }
}
