using Galrinor.Shared.Initializing;

namespace Galrinor;

/// <summary>
/// アプリケーションに対するインターフェースを定義します。
/// </summary>
public interface IApp
{
    /// <summary>
    /// スタートアップ終了後に表示するページを取得します。
    /// </summary>
    Screens.StartupPage GetStartupPage();

    /// <summary>
    /// ログインなど特殊な対応の上、メインページを開く。
    /// </summary>
    void StartUseAppPage();

    /// <summary>
    /// ライセンスページを表示する
    /// </summary>
    void ShowLicensePage();

    /// <summary>
    /// ログインページを表示する
    /// </summary>
    void ShowLoginPage();

    /// <summary>
    /// [iPhone/Andoird]メインページを表示する。
    /// </summary>
    /// <param name="args">スタートアップパラメータ</param>
    Task ShowMainAsync(StartupArgument args);

    /// <summary>
    /// アプリケーションを終了する。
    /// </summary>
    void Exit();

    // Xamarin ライフサイクルメソッド。Native 側のイベントをフックして、これら操作に対応すること！
#pragma warning disable CA1716 // Identifiers should not match keywords
    /// <summary>
    /// Application start.
    /// </summary>
    void OnStart(StartupArgument args);

    /// <summary>
    /// Handle when your app sleeps.
    /// </summary>
    void OnSleep();

    /// <summary>
    /// Handle when your app resumes.
    /// </summary>
    void OnResume();
#pragma warning restore CA1716
}
