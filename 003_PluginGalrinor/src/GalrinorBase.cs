using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Galrinor.Audio;
using Plugin.Galrinor.Models;
using Plugin.Galrinor.Net;
using Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages;
using Plugin.XamarinUtil.Logging;

namespace Plugin.Galrinor
{
    /// <summary>
    /// What IGalrinor does on every platform: keeps the configuration, the device ID and the team
    /// auth, and reaches the web API through GalrinorDataSource.
    /// </summary>
    public class GalrinorBase
    {
        protected IConfiguration _conf;
        protected string _deviceId;
        /// <summary>
        /// Kept from Activeate (or Setup) so that Reactiveate and the later calls are authorized.
        /// </summary>
        protected IGalrinorTeamAuth _teamAuth;
        internal GalrinorDataSource _dataSource;
        string _firmwareVersion;
        bool _useBluetoothSco;
        UserAgents.Legacy.LegacyUserAgent _userAgent;

        public void Initialize(IConfiguration conf, string deviceId)
        {
            // Shift_JIS (login message, TCP transport) comes from the code-pages provider, which
            // must be registered before any of them is built.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            _conf = conf;
            _deviceId = deviceId;
            _dataSource = new GalrinorDataSource(conf, _teamAuth);
        }

        public IUserAgent Setup(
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
            bool backgroundstun)
        {
            _teamAuth = teamAuth;
            _dataSource = new GalrinorDataSource(_conf, teamAuth);
            _firmwareVersion = firmwareVersion;
            // One agent per device: a new setup logs the previous one out.
            _userAgent?.Dispose();
            _userAgent = new UserAgents.Legacy.LegacyUserAgent(_dataSource, _deviceId, customerCd, userAgentCd, uaType, serverInfo, sessionServer, sendVoicePacketFormat, useEarSpeaker, keepaliveInterval, audioSetting, backgroundstun);
            if (_useBluetoothSco)
            {
                _userAgent.AudioController.SetBluetoothSco(true);
            }
            return _userAgent;
        }

        /// <summary>
        /// Reconnection and refreshing run inside the user agent; there is nothing more to start.
        /// </summary>
        public Task StartBackground(CancellationToken token)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// This device's user agent, or null when the server knows no licence for the device.
        /// </summary>
        public UserAgentInfo GetMe()
        {
            return _dataSource.GetUserAgent(_deviceId);
        }

        public LicenseResponse Activeate(IGalrinorTeamAuth teamAuth, ushort cd, int uaType, bool useGgw, bool cryptOn, string chatUserRegion = null)
        {
            _teamAuth = teamAuth;
            _dataSource = new GalrinorDataSource(_conf, teamAuth);
            return _dataSource.ConsumeLicense(_deviceId, cd, uaType, useGgw, cryptOn, chatUserRegion);
        }

        public LicenseReleaseResponse Deactiveate(string customerCd, string chatUserRegion = null)
        {
            return _dataSource.ReleaseLicense(customerCd, _deviceId, chatUserRegion);
        }

        public LicenseResponse Reactiveate(ushort cd, int uaType, bool useGgw, bool cryptOn, string chatUserRegion = null)
        {
            return _dataSource.ConsumeLicense(_deviceId, cd, uaType, useGgw, cryptOn, chatUserRegion);
        }

        public bool UseBluetoothSco
        {
            get { return _useBluetoothSco; }
            set
            {
                _useBluetoothSco = value;
                _userAgent?.AudioController.SetBluetoothSco(value);
            }
        }

        /// <summary>
        /// VoIP push is an iOS (PushKit) matter; Android has nothing to register.
        /// </summary>
        public void RegisterVoipSubscriber()
        {
        }

        public void SetDeviceID(string deviceId)
        {
            _deviceId = deviceId;
        }

        /// <summary>
        /// Sends this device's app, OS, SIM and battery-saver state to the server, keyed by the
        /// user agent's ID. Nothing is sent while the device holds no licence.
        /// </summary>
        public void UpdateAppInfo()
        {
            var me = GetMe();
            if (me == null)
            {
                return;
            }
            var sims = EventLogger.GetSimInfo();
            var multiProfile = _conf.GetMultiProfileSimInfo();
            bool? batteryProtection = _conf.GetBattryProtectionEnabled();
            var appInfo = new Models.AppInfo()
            {
                AppName = Plugin.XamarinUtil.AppInfo.PackageName,
                AppVersion = Plugin.XamarinUtil.AppInfo.VersionString,
                SystemName = new SystemInfo().PlatformName,
                SystemVersion = Android.OS.Build.VERSION.Release,
                Model = new Devices.DeviceInfo().DeviceName,
                FirmwareVersion = _firmwareVersion ?? Plugin.XamarinUtil.AppInfo.VersionString,
                Iccid = sims?.FirstOrDefault()?.Iccid,
                SimProfileName = multiProfile?.SimProfileName,
                ResetTime = multiProfile?.ResetTime,
                SubscriptionInfos = EventLogger.GetSubscritionSimInfos(),
                SupportCryptTypes = new byte[] { (byte)VoiceCryptType.AES128, (byte)VoiceCryptType.AES256 },
                UpdateTime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz"),
                BatteryProtection = batteryProtection == null ? "NotSet" : batteryProtection.Value.ToString(),
            };
            var result = _dataSource.UpdateAppInfo(me.Id, appInfo);
            EventLogger.LogDebug("GalrinorXamarinSDK", $"UpdateAppInfo {result}");
        }
    }
}
