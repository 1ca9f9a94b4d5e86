using Microsoft.Maui.Controls.Xaml;
using Plugin.Galrinor;
using Galrinor.Shared;
using Galrinor.Shared.Resx;

namespace Galrinor.Screens;

/// <summary>
/// サーバー接続設定画面を表すコンポーネントです。
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ServerSettingPage : ContentPageBase
{
    /// <summary>
    /// <see cref="ServerSettingPage"/> クラスの新しいインスタンスを初期化します。
    /// </summary>
    public ServerSettingPage()
        : base()
    {
        // XAM要素の初期化
        this.InitializeComponent();

        // BindingContextの設定
        this.BindingContext = new ServerSettingPageViewModel();
    }
}

/// <summary>
/// <see cref="ServerSettingPage"/> クラスのビューモデルとして動作するクラスです。
/// </summary>
public class ServerSettingPageViewModel : ViewModelBase
{
    /// <summary>
    /// <see cref="ServerSettingPageViewModel"/> クラスの新しいインスタンスを初期化します。
    /// </summary>
    public ServerSettingPageViewModel()
        : base()
    {
    }

    public string NavigationBarTitle => AppResources.ServerSettingPage_Btn;

    /// <summary>
    /// GALRINOR API のベースURIをアプリ設定から取得し、アプリ設定に設定します。
    /// </summary>
    public string GalrinorApi
    {
        // Nothing is cached here; each read goes back to the stored configuration through the
        // IConfiguration view of the same instance the setter writes to.
        get => ((IConfiguration)AppConfiguration.GetIntance()).GetGalrinorApiBaseUri();
        // Each edit in the bound entry is written straight to the stored configuration, with no
        // check of the value, so a partly typed or empty address is saved as it stands.
        set => AppConfiguration.GetIntance().SetGalrinorApiBaseUri(value);
    }
}
