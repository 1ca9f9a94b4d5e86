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
