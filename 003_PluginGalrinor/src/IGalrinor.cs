/*
 * Defines the plugin's entry point. Initialize takes the configuration and a device ID, Setup
 * builds an IUserAgent from authentication, server, packet format, audio and keepalive settings,
 * and StartBackground runs work until its token is cancelled. The license members wrap the same
 * request and response types as IGalrinorDataSource. Nothing in the signatures enforces an order
 * between these calls.
 */
using Plugin.Galrinor.Models;
using Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages;
using System.Threading.Tasks;
using System.Threading;
using Plugin.Galrinor.Net;
using Plugin.Galrinor.Audio;

namespace Plugin.Galrinor
{
    /// <summary>
    /// Each Setup call returns the IUserAgent the app then uses for calls, audio and settings.
    /// </summary>
    public interface IGalrinor
    {
        /// <summary>
        /// 初期化を行う。
        /// </summary>
        /// <param name="conf">初期化事項</param>
        /// <param name="deviceId">固有のデバイスID</param>
        void Initialize(IConfiguration conf, string deviceId);

        /// <summary>
        /// UserAgentを開始する。
        /// </summary>
        /// <param name="teamAuth">認証を行う実装</param>
        /// <param name="customerCd">顧客CD。未設定時はチームIDから取得する</param>
        /// <param name="userAgentCd">自分の利用者CD</param>
        /// <param name="uaType">UA種別</param>
        /// <param name="serverInfo">サーバ情報</param>
        /// <param name="sessionServer">セッションサーバのエンドポイント</param>
        /// <param name="sendVoicePacketFormat">送信する音声パケットのフォーマットバージョン</param>
        /// <param name="useEarSpeaker">ヒアリングレベルが特低の場合にイヤーピースを使用するか</param>
        /// <param name="firmwareVersion">アプリのファーム版数ファームが利用できない環境の場合はアプリ版数を指定する</param>
        /// <param name="keepaliveInterval">キープアライブを送信する間隔を秒で指定する</param>
        IUserAgent Setup(
            IGalrinorTeamAuth teamAuth,
            string customerCd,
            ushort userAgentCd,
            UATypes uaType,
            ServerInfo serverInfo,
            IPEndPoint sessionServer,
            SendVoicePacketFormatVersion sendVoicePacketFormat,
            bool useEarSpeaker,
            string firmwareVersion,
            int keepaliveInterval,
            AudioSetting audioSetting,
            bool backgroundstun);

        /// <summary>
        /// バックグラウンドで処理を開始する。
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        Task StartBackground(CancellationToken token);

        /// <summary>
        /// Takes no refresh flag, unlike IUserAgent.GetMe.
        /// </summary>
        UserAgentInfo GetMe();

        /// <summary>
        /// Takes the same arguments as IGalrinorDataSource.ConsumeLicense, apart from the device
        /// ID, and returns the same LicenseResponse type.
        /// </summary>
        LicenseResponse Activeate(IGalrinorTeamAuth teamAuth, ushort cd, int uaType, bool useGgw, bool cryptOn, string chatUserRegion = null);
        /// <summary>
        /// Takes the same arguments as IGalrinorDataSource.ReleaseLicense, apart from the device
        /// ID.
        /// </summary>
        LicenseReleaseResponse Deactiveate(string customerCd, string chatUserRegion = null);
        /// <summary>
        /// Takes the same arguments as Activeate but no team authentication.
        /// </summary>
        LicenseResponse Reactiveate(ushort cd, int uaType, bool useGgw, bool cryptOn, string chatUserRegion = null);

        /// <summary>
        /// Read-write switch; the value's effect on audio routing is not stated here.
        /// </summary>
        bool UseBluetoothSco { get; set; }

        void RegisterVoipSubscriber();
        /// <summary>
        /// Replaces the device ID after Initialize has received one.
        /// </summary>
        void SetDeviceID(string deviceId);
        void UpdateAppInfo();
    }
}
