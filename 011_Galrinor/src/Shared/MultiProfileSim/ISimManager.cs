using System;

namespace Galrinor.Shared.MultiProfileSim;
/// <summary>
/// Switch methods return 0 on success and 1 on failure, which is the reverse of a bool result.
/// IsMainProfile also works on a device with a single line.
/// </summary>
public interface ISimManager
{
    /// <summary> マルチプロファイルSIMの端末が対応しているかの真理値 </summary>
    /// <returns>対応していれば true、対応していなければ false</returns>
    bool IsMultiProfileSim { get; }
    /// <summary> メイン契約 or サブ契約の判定 1回線契約の端末でも使用可能 メイン回線契約ならtrue </summary>
    bool IsMainProfile { get; }
    /// <summary> サブ回線契約の有効 or 失効を示す真理値 サブ回線契約が有効ならtrue </summary>
    bool IsMultiProfileSimSubProfileEnable { get; }
    /// <summary>プロセス中である可能性を示す</summary>
    bool IsBusy { get; }
    /// <summary> サブ回線契約の自動切替設定 </summary>
    AutoProfileSettings AutoProfileSetting { get; set; }
    /// <summary>
    /// サブ回線契約に切替える
    /// </summary>
    /// <returns>確実は 0 / 失敗は1</returns>
    int SwitchToSubProfile();
    /// <summary>
    /// メイン契約に切替える
    /// </summary>
    /// <returns>確実は 0 / 失敗は1</returns>
    int SwitchToMainProfile();
    /// <summary>
    /// 現在のSIMの契約名を取得する
    /// </summary>
    /// <returns>契約名</returns>
    string GetCurrentProfileName();
    /// <summary>
    /// サブ回線契約の最終自動切替日時を設定する
    /// </summary>
    /// <param name="switchtime">サブ回線契約の最終自動切替日時</param>
    void SetLastSwitchTime(DateTime? switchtime);
    /// <summary>
    /// サブ回線契約の自動切替のために設定された日時を取得する
    /// </summary>
    /// <returns>サブ回線契約の自動切替のために設定された日時</returns>
    DateTime? GetResetTime();
    /// <summary>
    /// OSに SIMの契約切替を指示する
    /// </summary>
    /// <returns>OSの指示に成功したならtrue</returns>
    bool ReloadSIM();
    /// <summary>
    /// サブ回線契約のオート切り替え設定が変更したとき
    /// </summary>
    event EventHandler<AutoProfileSettingChangedEventArgs> OnAutoProfileSettingChanged;
    /// <summary>
    /// SIMが変わったときのイベントハンドラ
    /// </summary>
    event EventHandler<SimChangedEventArgs> OnSimChanged;
}
/// <summary>
/// マルチプロファイルSIMのオート切り替え設定を表す型
/// </summary>
public enum AutoProfileSettings
{
    /// <summary>
    /// サブ回線時に端末起動したときにメイン契約へ自動切替する機能：無効
    /// <para>サブ回線契約のオート切り替えを設定しないときはこちらを設定</para>
    /// </summary>
    [Obsolete]
    off,

    /// <summary>
    /// 自動切替オン(１回線)
    /// </summary>
    on,

    /// <summary>
    /// サブ回線時に端末起動したときにメイン契約へ自動切替する機能：有効
    /// <para>サブ回線契約のオート切り替えを設定するときはこちらを設定</para>
    /// </summary>
    on_double,
}
/// <summary>
/// AutoProfileSettingChanged イベントに渡されるイベント 引数を表します。
/// </summary>
public class AutoProfileSettingChangedEventArgs : EventArgs
{
    /// <summary>
    /// サブ契約の自動切替設定を取得する AutoProfileSettings 列挙値
    /// </summary>
    public AutoProfileSettings AutoProfileSetting { get; private set; }
}
/// <summary>
/// OnSimChanged に渡されるイベント引数を表します。
/// </summary>
public class SimChangedEventArgs : EventArgs
{
    /// <summary>
    /// SIMの状態(Subscription状態)を取得します
    /// </summary>
    public int SimState { get; private set; }
    /// <summary>
    /// SIMの契約切替の要因を取得します。
    /// </summary>
    /// <returns></returns>
    public string Reason { get; private set; }
    /// <summary>
    /// 更新前コントロールもしくは確認OKタッチ前のダイアログ
    /// </summary>
    [Obsolete($"{nameof(SimChangedEventArgs)}.Dialog は未使用オブジェクトのため。取得できない値です。")]
    public object Dialog { get; private set; }
}
