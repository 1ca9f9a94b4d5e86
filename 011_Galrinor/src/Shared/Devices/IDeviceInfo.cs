using Plugin.Galrinor.Audio;

namespace Galrinor.Shared.Devices;

/// <summary>
/// 端末情報インターフェイス
/// </summary>
public interface IDeviceInfo
{
    /// <summary>
    /// 端末名を取得する
    /// </summary>
    string DeviceName { get; }

    /// <summary>
    /// ハンディ端末判定
    /// </summary>
    bool IsHandy { get; }

    /// <summary>
    /// Mcシリーズ判定
    /// </summary>
    bool IsMcProduct { get; }

    /// <summary>
    /// 専用モード対応
    /// </summary>
    bool EnabledExclusiveMode { get; }

    /// <summary>
    /// ヘッドセットフックキーイベント対応
    /// </summary>
    bool EnabledHeadsethookKeyEvent { get; }

    /// <summary>
    /// オーディオ設定利用フラグ
    /// </summary>
    bool EnableAudioSetting { get; }

    /// <summary>
    /// 音声配信及び通話機能のＯＮ/ＯＦＦ制御フラグ
    /// </summary>
    bool EnablePttSetting { get; }

    /// <summary>
    /// マイクゲインの出力を制御するクラス
    /// </summary>
    RecordSetting DefaultRecordEffect { get; }

    /// <summary>
    /// スピーカー出力を制御するクラス
    /// </summary>
    PlaySetting DefaultPlayEffect { get; }

    /// <summary>
    /// サウンド全体の情報を出力するクラス
    /// </summary>
    SoundSetting DefaultSoundEffect { get; }

    /// <summary>
    /// バイブレーション制御クラス
    /// </summary>
    VibrationSetting DefaultVibrationSetting { get; }

    /// <summary>
    /// SPPプロファイル対応
    /// </summary>
    bool IsSppDeviceSupported { get; }

    /// <summary>
    /// バッテリ保護設定の状態
    /// </summary>
    BatteryProtectionMode BatteryProtection { get; }

    /// <summary>
    /// 画面オフタイムアウトの設定値
    /// </summary>
    int ScreenOffTimeoutMs { get; }

    /// <summary>
    /// アプリケーションのバージョン
    /// </summary>
    string AppVersion { get; }

    /// <summary>
    /// USB給電モード
    /// </summary>
    UsbPowerMode UsbPowerMode { get; }

    /// <summary>
    /// キー操作起動設定の状態
    /// </summary>
    bool IsWakeOnKeyEnabled { get; }

    /// <summary>
    /// ファームウェアのバージョンを取得する
    /// </summary>
    string FirmVersion { get; }

    /// <summary> 本体区分
    /// </summary>
    Models Model { get; }

    /// <summary>
    /// 端末の対応画面サイズ
    /// </summary>
    int DisplaySize { get; set; }
}
/// <summary>
/// 端末区分を表す列挙型
/// </summary>
public enum Models
{
    /// 端末区分：Android端末
    PhoneAndroid,

    /// 端末区分：iOS端末
    PhoneIOS,

    /// 端末区分：IM550
    IM550,

    /// 端末区分：IM530
    IM530,

    /// 端末区分：IM560
    IM560,
    // The names the handset screens use (aliases).
    SmartPhone = PhoneAndroid,
    iPhone = PhoneIOS,
    // A model of its own (it has a display size setting, which the IM550 has not).
    One = IM560 + 1,
}
