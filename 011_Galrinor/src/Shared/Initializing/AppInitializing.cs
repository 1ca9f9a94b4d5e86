using Galrinor.Controls;

namespace Galrinor.Shared.Initializing;

/// <summary>
/// Runs startup with the app and its startup arguments.
/// </summary>
public interface IStartup
{
    void Start(IApp app, StartupArgument args);
}

/// <summary>
/// アプリケーションの起動段階を定義した列挙型
/// </summary>
public enum StartupStatus
{
    /// <summary>
    /// 初期値
    /// </summary>
    None,

    /// <summary>
    /// １段階目の初期化中
    /// </summary>
    Step1Initializing,

    /// <summary>
    /// １段階目の初期化完了済み
    /// </summary>
    /// <remarks>
    /// SplashScreenを非表示とする
    /// </remarks>
    Step1Initialized,

    /// <summary>
    ///  ２段階目の初期化中
    /// </summary>
    Step2Initializing,

    /// <summary>
    ///  ２段階目の初期化完了
    /// </summary>
    Step2Initialized
}
