/*
 * Describes a Bluetooth SPP push-to-talk device: an optional device name, the strings sent to the
 * device when PTT is pressed and released, the PTT mode and the WithHolding flag. All three
 * constructor arguments default to null, so an empty config can be built and its commands set
 * later; only DeviceName is fixed after construction. Mode starts as PttSettings.HoldToTalk and
 * WithHolding as true unless changed.
 */
namespace Galrinor.Shared.Devices
{
    /// <summary>
    /// Bluetooth SPPデバイス設定
    /// </summary>
    public class BluetoothSppConfig
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="deviceName">デバイス名(暫定）</param>
        /// <param name="pressCommand">PTT ON時に送信する文字列</param>
        /// <param name="releaseCommand">PTT OFF時に送信する文字列</param>
        public BluetoothSppConfig(string deviceName = null
                                , string pressCommand = null
                                , string releaseCommand = null)
        {
            this.DeviceName = deviceName;
            this.PressCommand = pressCommand;
            this.ReleaseCommand = releaseCommand;
            
        }

        /// <summary>
        /// デバイス名(暫定)
        /// Androidの場合はBluetoothデバイス名とマッチするなら自動で接続開始する動作に利用（任意項目）
        /// </summary>
        public string DeviceName { get; }

        /// <summary>
        /// 発話開始のためにデバイスに送信する文字列
        /// </summary>
        public string PressCommand { get; set; }

        /// <summary>
        /// 発話終了のためにデバイスに送信する文字列
        /// </summary>
        public string ReleaseCommand { get; set; }

        /// <summary>
        /// ＰＴＴの動作モード(単信/連続発話/複信)
        /// </summary>
        public PttSettings Mode { get; set; } = PttSettings.HoldToTalk;

        /// <summary>
        /// 電話会議(コールスピーキング状態で着信中でも発話可能)発信モードの時にOFF1が押されたらログアウトするかどうか。
        /// ・TRUEの場合 : ログアウトする
        /// ・FALSEの場合 : ログアウトしない
        /// </summary>
        public bool WithHolding { get; set; } = true;

        /// <summary>
        /// Each preset is an expression-bodied property, so every access builds a new
        /// BluetoothSppConfig; changing one instance's commands, mode or WithHolding never affects
        /// later reads of the same preset.
        /// </summary>
        public static class Preset
        {
            /// <summary>
            /// SEECODE SCP860plus用プリセット
            /// </summary>
            public static BluetoothSppConfig SEECODE_SCP860PLUS
                            => new BluetoothSppConfig("SCP860plus", "<\0\0\x2\0\0>", "<\x2\0\x7\0\0>");

            /// <summary>
            /// SEECODE SHM-612用プリセット
            /// </summary>
            public static BluetoothSppConfig SEECODE_SHM612
                            => new BluetoothSppConfig(
                                    "SHM-612",
                                    "+PTT=P",
                                    "+PTT=R");
        }
    }
}
