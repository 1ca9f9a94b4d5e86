namespace Galrinor.Shared;

/// <summary>
/// キーイベント共通定義
/// </summary>
public static class KeyEvents
{
    /// <summary>
    /// MaoMaoboard音声入力キー押下 [Type] プラグイン通知
    /// </summary>
    public const string NumKeyDown = "NumKeyDown";
    /// <summary>
    /// MaoMaoboard発信キー押下 [Call] プラグイン通知
    /// </summary>
    public const string CallKeyDown = "CallKeyDown";
    /// <summary>
    /// MaoMaoboardPTTキー押下 [End Call] プラグイン通知
    /// </summary>
    public const string EndcallKeyDown = "EndcallKeyDown";
    /// <summary>
    /// MaoMaoboard [#] プラグイン通知
    /// </summary>
    public const string SharpKeyDown = "SharpKeyDown";
    /// <summary>
    /// MaoMaoboard [*] プラグイン通知
    /// </summary>
    public const string AstKeyDown = "AstKeyDown";
    /// <summary>
    /// MaoMaoboard [問い合せ] プラグイン通知
    /// </summary>
    public const string AstKeyUp = "AstKeyUp";
    /// <summary>
    /// MaoMaoboard左キー押下 プラグイン通知
    /// </summary>
    public const string LeftKeyDown = "LeftKeyDown";
    /// <summary>
    /// MaoMaoboard右キー押下プラグイン通知
    /// </summary>
    public const string RightKeyDown = "RightKeyDown";
    /// <summary>
    /// 上押下プラグイン通知
    /// </summary>
    public const string UpKeyDown = "UpKeyDown";
    /// <summary>
    /// 上押下プラグイン通知
    /// </summary>
    public const string UpKeyUp = "UpKeyUp";
    /// <summary>
    /// 下押下プラグイン通知
    /// </summary>
    public const string DownKeyDown = "DownKeyDown";
    /// <summary>
    /// 下押下プラグイン通知
    /// </summary>
    public const string DownKeyUp = "DownKeyUp";
    /// <summary>
    /// 中央押下プラグイン通知
    /// </summary>
    public const string CenterKeyDown = "CenterKeyDown";
    /// <summary>
    /// 中央押下プラグイン通知
    /// </summary>
    public const string CenterKeyUp = "CenterKeyUp";
    /// <summary>
    /// MaoMaoboard [PTT(PTTキー)] プラグイン通知　※実装は通信インタフェースに依存
    /// </summary>
    public const string MicPressed = "MicPressed";
    /// <summary>
    /// MaoMaoboard [PTT(PTTキー)] プラグイン通知　※実装は通信インタフェースに依存
    /// </summary>
    public const string MicReleased = "MicReleased";
    /// <summary>
    /// MaoMaoboardPTTキー長押し プラグイン通知
    /// </summary>
    public const string MicPressHold = "MicPressHold";
    /// <summary>
    /// [Back] プラグイン通知 MAUI実装でMPTT SDKを呼ばない
    /// </summary>
    public const string Back = "Back";
    /// <summary>
    /// [Vol-] プラグイン通知 MAUI実装でMPTT SDKを呼ばない
    /// </summary>
    public const string VolumeDown = "VolumeDown";
    /// <summary>
    /// [Vol+] プラグイン通知 MAUI実装でMPTT SDKを呼ばない
    /// </summary>
    public const string VolumeUp = "VolumeUp";
    /// <summary>
    /// Menu key string, compared by value like the other constants.
    /// </summary>
    public const string Menu = "Menu";

    /// <summary>
    /// タッチイベント Down。
    /// <para>主に、共通プラグインモジュール用。内部仕様につき公開して使用している箇所を書き換えないで下さい。</para>
    /// </summary>
    public const string TouchDown = "TouchDown";

    /// <summary>
    /// タッチイベント Up。
    /// <para>主に、共通プラグインモジュール用。内部仕様につき公開して使用している箇所を書き換えないで下さい。</para>
    /// </summary>
    public const string TouchUp = "TouchUp";
}
