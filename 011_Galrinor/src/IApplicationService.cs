using static Plugin.Galrinor.Models.Launcher;
using Galrinor.Shared.Devices;
using Galrinor.Shared.Telephony;

namespace Galrinor;

/// <summary>
/// 本体アプリケーションサービスインターフェイス
/// </summary>
public interface IApplicationService
{
    /// <summary>
    /// 本体アプリケーションの終了
    /// </summary>
    void Exit();

    /// <summary>
    /// アプリケーション再起動
    /// </summary>
    void Restart();

    /// <summary>
    /// 端末再起動
    /// </summary>
    void Reboot();

    /// <summary>
    /// 専用モードへの移行
    /// </summary>
    bool SetExclusiveMode(bool isExclusive);

    /// <summary>
    /// 専用モード解除
    /// </summary>
    void ClearDeviceOwner();

    /// <summary>
    /// ファームウェアアップデート
    /// </summary>
    void ExecuteFirmwareUpdate();

    /// <summary>
    /// Wi-Fi設定
    /// </summary>
    void ExecuteWifiSetting();

    /// <summary>
    /// Bluetooth設定
    /// </summary>
    void ExecuteBluetoothSetting();

    /// <summary>
    /// バッテリー設定
    /// </summary>
    void ExecuteBatterySetting();

    /// <summary>
    /// モバイルネットワーク設定
    /// </summary>
    void ExecuteMobileNetworkSetting();

    /// <summary>
    /// ファイル管理
    /// </summary>
    void ExecuteFileManagerSetting();

    /// <summary>
    /// USB設定
    /// </summary>
    void ExecuteUsbModeSetting();

    /// <summary>
    /// BluetoothPtt機能を起動
    /// </summary>
    void StartupOnBluetoothPtt();

    /// <summary>
    /// キーボード
    /// </summary>
    void ExecuteKeyBoardSetting();

    /// <summary>
    /// ディスプレイ
    /// </summary>
    void ExecuteDisplaySetting();

    /// <summary>
    /// アプリケーションのManual更新
    /// </summary>
    void ExecuteAppManualUpdate();

    /// <summary>
    /// アプリケーションのDirect切替
    /// </summary>
    void ExecuteAppModeChange();

    /// <summary>
    /// アプリケーションのAuto更新
    /// </summary>
    void ExecuteAppAutoUpdate();

    /// <summary>
    /// 開発者モードを設定
    /// </summary>
    /// <param name="enabled">開発者モード</param>
    void SetDeveloperMode(bool enabled);

    /// <summary>
    /// AppMonitor起動確認OFFを設定します。
    /// </summary>
    /// <returns></returns>
    bool SuspendAppMonitor();

    /// <summary>
    /// ソフトウェアキーボード非表示
    /// </summary>
    /// <param name="entry">表示テキストボックス</param>
    void HideKeyboard(Microsoft.Maui.Controls.IEntryController entry);

    /// <summary>
    /// PTT受付タイムアウトダイアログ表示
    /// </summary>
    void ShowIncomingDialog(string telno, CancellationToken ct);

    /// <summary>
    /// ファイル形式変換
    /// </summary>
    /// <param name="inputPath">変換前ファイルのパス</param>
    /// <param name="onProgress">進捗率</param>
    /// <returns>変換後ファイルのパス</returns>
    Task<string> ConvertFileAsync(string inputPath, Action<int, int>? onProgress = null);

    /// <summary>
    /// Launcher設定の反映
    /// </summary>
    /// <param name="setting">設定</param>
    void ExecuteAppLaunch(LauncherSetttig setting);

    /// <summary>
    /// IMEI取得
    /// </summary>
    /// <returns>IMEI</returns>
    string LoadImei();

    /// <summary>
    /// バッテリ保護設定
    /// </summary>
    /// <param name="mode">有効/無効</param>
    /// <returns>実行結果</returns>
    bool SetBatteryProtection(BatteryProtectionMode mode);

    /// <summary>
    /// 画面オフタイムアウト設定
    /// </summary>
    /// <param name="ms">タイムアウト値[ミリ秒]</param>
    /// <returns>実行結果</returns>
    bool SetScreenOffTimeout(int ms);

    /// <summary>
    /// ファームウェアアップデート設定
    /// </summary>
    /// <param name="mode">0:無効、1:USBケーブル経由、2:Wi-Fi経由</param>
    void SetFirmwareUpdate(int mode);

    /// <summary>
    /// アプリケーション自動更新設定
    /// </summary>
    /// <param name="mode">0:無効、1:USBケーブル経由、2:Wi-Fi経由</param>
    void SetAutoAppUpdate(int mode);

    /// <summary>
    /// 自動再起動設定
    /// </summary>
    /// <param name="mode">0:無効、1:有効</param>
    void SetAutoReboot(int mode);

    /// <summary>
    /// USB給電
    /// </summary>
    /// <param name="mode">USB給電モード</param>
    /// <returns>実行結果</returns>
    bool SetUsbPowerMode(UsbPowerMode mode);

    /// <summary>
    /// キー操作起動
    /// </summary>
    /// <param name="enable">有効/無効</param>
    /// <returns>実行結果</returns>
    bool SetWakeOnKeySetting(bool enable);

    /// <summary>
    /// ステータスバーを設定
    /// </summary>
    /// <param name="enabled">有効/無効</param>
    /// <returns>実行結果</returns>
    bool SetStatusBarEnabled(bool enabled);

    /// <summary>
    /// アプリ非表示を設定
    /// </summary>
    /// <param name="packageName">対象パッケージ名</param>
    /// <param name="isHidden">有効/無効</param>
    void SetApplicationHidden(string packageName, bool isHidden);

    /// <summary>
    /// 機内モードの取得
    /// </summary>
    /// <returns>int 接続モード 0: 3G/4G/VoLTE 1: 3G/4G 2: 4G/LTE 3:7=4G優先 255:無し</returns>
    int GetAirplaneMode();

    /// <summary>
    /// SIMメニューを開く（機内モードON）
    /// ※systemアプリでのみ有効
    /// </summary>
    void OpenSimMenu();

    /// <summary>
    /// デフォルトのサブスクリプションIDを設定する
    /// </summary>
    /// <param name="subId">サブスクリプションID</param>
    /// 
    void SetDefaultDataSubId(int subId);

    /// <summary>
    /// デフォルトサブスクリプションIDを取得する
    /// </summary>
    /// <returns> int サブスクリプションID</returns>
    int GetDefaultDataSubscriptionId();

    /// <summary>
    ///  アクティブなサブスクリプション情報リストを取得する
    /// </summary>
    /// <returns> List<SubscriptionInfo> サブスクリプション情報リスト</returns>
    List<SubscriptionInfo> GetAllActiveSubscriptionInfoList();

    /// <summary>
    /// 指定パッケージがインストールされているか判定
    /// </summary>
    /// <param name="packageName">パッケージ名</param>
    /// <returns>判定結果</returns>
    bool IsPackageInstalled(string packageName);

    /// <summary>
    ///  指定パッケージがオーナー端末であるかを取得する
    /// </summary>
    /// <param name="packageName">パッケージ名</param>
    /// <returns></returns>
    public bool IsPackageIsOwner(string packageName);

    /// <summary>
    /// 指定パッケージが管理者権限かを取得
    /// </summary>
    /// <param name="packageName">パッケージ名</param>
    /// <param name="adminReceiver">アプリ名</param>
    /// <returns></returns>
    bool IsPackageIsAdmin(string packageName, string adminReceiver);

    /// <summary>
    /// 管理者権限の取得
    /// </summary>
    /// <param name="packageName">パッケージ名</param>
    /// <param name="adminReceiver">アプリ名</param>
    /// <returns></returns>
    void RequestDeviceAdminPackage(string packageName, string adminReceiver);

    /// <summary>
    /// オーナー端末設定への切替え
    /// </summary>
    /// <param name="packageName">パッケージ名</param>
    /// <param name="adminReceiver">アプリ名</param>
    /// <returns></returns>
    void RequestDeviceOwnerPackage(string packageName, string adminReceiver);

    /// <summary>
    /// パッケージのダウンロード
    /// </summary>
    /// <param name="url">URL</param>
    /// <param name="fileName">保存パス</param>
    /// <returns></returns>
    public void DownloadPackage(string url, string fileName);

    /// <summary>
    /// パッケージのインストール
    /// </summary>
    /// <returns></returns>
    void StartPackage(string packageName);
}
