/*
 * Contract for the location service. Initialize takes the configuration, device id and GPS outlier
 * filters. StartAsync takes team auth, the mobile id and an optional gateway endpoint and mobile.
 * Stop ends the service. Other members upload positions and button presses, read and set state and
 * emergency flags, fetch settings (optionally cached), manage a GPS log and pause or resume GPS.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using static Plugin.MLoca.MLocaApiClient;
using Plugin.MLoca.Models;

namespace Plugin.MLoca
{
    public interface IMLoca
    {
        event EventHandler<MobileChangedEventArgs> MobileChanged;
        event EventHandler<MGateAddressChangedEventArgs> MGateAddressChanged;

        Mobile Me { get; }
        BizButtonSetting BizButtonSetting { get; }

        bool IsLicensed { get; }
        bool IsRunning { get; }

        /// <summary>
        /// By default, outlierAccuracy is 100, outlierSpeed is 0, the GPS logger is off and the
        /// locator is used.
        /// </summary>
        void Initialize(IConfiguration conf, string deviceId, bool enableGpsLogger = false,
            double outlierAccuracy = 100, double outlierSpeed = 0, bool useLocator = true);
        Task StartAsync(IMLocaTeamAuth teamAuth, string mobileId, IpEndpoint mgateAddress = null, Mobile mobile = null);
        void Stop();
        bool CheckLicense();
        Mobile CheckDeviceLicense();
        PositionAt GetLatestPosition();
        PositionAt UploadNow();
        void UploadButtonState(DateTimeOffset tp, string key, int btnNo, string btnName, PositionAt pos);
        /// <summary>
        /// Async form of UploadButtonState that also takes a cancellation token.
        /// </summary>
        Task UploadButtonStateAsync(DateTimeOffset tp, string key, int btnNo, string btnName, PositionAt pos, CancellationToken ct);
        int GetMyState(bool useCache = true);
        bool GetEmagencyState();
        void SetEmagencyState(bool emagency);
        BizButtonSetting GetMLocaBizButtonSetting(bool useCache = true);
        System.Collections.Generic.List<FilePlotSetting> GetMLocaFilePlotSettings(bool useCache = true);
        void EditMyNo(string newNo);
        void EditMyName(string newName);
        string GetGpsLog();
        void ClearGpsLog();
        void PostMessageRead(string messageId);
        void DeleteSavedMaster();
        bool IsGpsListening();
        void PauseGps();
        void RestartGps();

        /// <summary>
        /// Unlike the same-named class in IMLocaApiCelint, this one has a public setter.
        /// </summary>
        public class MobileChangedEventArgs : EventArgs
        {
            public MobileChangedEventArgs(Mobile mobile)
            {
                this.Mobile = mobile;
            }

            public Mobile Mobile { get; set; }
        }
        /// <summary>
        /// Carries the gateway as a separate address string and port number.
        /// </summary>
        public class MGateAddressChangedEventArgs : EventArgs
        {
            public MGateAddressChangedEventArgs(string address, int port)
            {
                this.Address = address;
                this.Port = port;
            }
            public string Address { get; set; }
            public int Port { get; set; }
        }
    }
}
