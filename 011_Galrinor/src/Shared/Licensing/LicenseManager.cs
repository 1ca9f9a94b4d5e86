using Plugin.Galrinor;
using Plugin.XamarinUtil.Logging;
using Galrinor.Shared.Data.Local;
using Galrinor.Shared.Data.WebServices;
using Galrinor.Shared.Resx;

namespace Galrinor.Shared
{
    /// <summary>
    /// The device's licence: activation by the account (id and password, or an auth code) and the
    /// licence the server grants, release and re-activation from Maintenance. Only what the
    /// server hands out is passed on (LicenseActivated); StartupBase stores it in Settings.
    /// </summary>
    public class LicenseManager
    {
        private string _customerCd;

        public LicenseManager(string customerCd)
        {
            _customerCd = customerCd;
        }

        public event EventHandler<LicenseActivatedEventArgs> LicenseActivated;

        public event EventHandler<EventArgs> LicenseDeactivated;

        public event EventHandler<LicenseActivatedEventArgs> LicenseReactivated;

        public bool IsStarted { get; private set; }

        /// <summary>
        /// From here on the licence screen and Maintenance may activate, release and re-activate.
        /// </summary>
        public void Start()
        {
            IsStarted = true;
        }

        /// <summary>
        /// Signs in with the account's id and password, then consumes a licence for the user agent
        /// code. ErrorCode is empty on success.
        /// </summary>
        public LicenseResult Activate(string accountId, string password, ushort userAgentCd, int uaType)
        {
            var account = new McAccount(AppConfiguration.GetIntance());
            if (!account.Login(accountId, password))
            {
                return new LicenseResult { ErrorCode = "authorizeError", ErrorMessage = AppResources.Msg_License_Activation_Error_AccountId };
            }

            return Consume(account, userAgentCd, uaType);
        }

        /// <summary>
        /// Signs in with an auth code made on another device (Maintenance), then consumes a
        /// licence for the user agent code. ErrorCode is empty on success.
        /// </summary>
        public LicenseResult ActivateByAuthCode(string authCode, double lat, double lon, ushort userAgentCd, int uaType)
        {
            var account = new McAccount(AppConfiguration.GetIntance());
            if (!account.LoginByAuthCode(authCode, lat, lon))
            {
                return new LicenseResult { ErrorCode = "authorizeError", ErrorMessage = AppResources.Msg_License_AuthCode_Activation_Error };
            }

            return Consume(account, userAgentCd, uaType);
        }

        /// <summary>
        /// Frees this device's licence on the server. When the server holds none for the device
        /// (licenseNotFound) the device is not licensed either: both end in LicenseDeactivated.
        /// </summary>
        public LicenseResult Deactiveate()
        {
            var response = CrossGalrinor.Current.Deactiveate(_customerCd, ChatUserRegion());
            if (string.IsNullOrEmpty(response.ErrorCode) || response.ErrorCode == "licenseNotFound")
            {
                EventLogger.LogInfo("iMESH", $"ライセンス解除 customerCd={_customerCd} {response.ErrorCode}");
                _customerCd = string.Empty;
                LicenseDeactivated?.Invoke(this, EventArgs.Empty);
            }

            return Result(response.ErrorCode, DeactivationError);
        }

        /// <summary>
        /// Frees the licence and consumes it again for the stored user agent code, with the
        /// account of the running app. Null when the device holds no licence.
        /// </summary>
        public LicenseResult Reactivation()
        {
            if (string.IsNullOrEmpty(_customerCd) || Global.McAccount == null)
            {
                return null;
            }

            var released = CrossGalrinor.Current.Deactiveate(_customerCd, ChatUserRegion());
            if (!string.IsNullOrEmpty(released.ErrorCode))
            {
                return Result(released.ErrorCode, DeactivationError);
            }

            ushort userAgentCd = Settings.UserAgentCd;
            int uaType = Settings.UaType;
            var response = CrossGalrinor.Current.Reactiveate(userAgentCd, uaType, UseGgw(), false, ChatUserRegion());
            if (!string.IsNullOrEmpty(response.ErrorCode))
            {
                return Result(response.ErrorCode, ActivationError);
            }

            _customerCd = response.Result.CustomerCd;
            LicenseReactivated?.Invoke(this, Activated(response.Result, Global.McAccount, userAgentCd, uaType));
            return Result(response.ErrorCode, ActivationError);
        }

        private LicenseResult Consume(IMcAccount account, ushort userAgentCd, int uaType)
        {
            var response = CrossGalrinor.Current.Activeate(account, userAgentCd, uaType, UseGgw(), false, ChatUserRegion());
            if (string.IsNullOrEmpty(response.ErrorCode))
            {
                _customerCd = response.Result.CustomerCd;
                LicenseActivated?.Invoke(this, Activated(response.Result, account, userAgentCd, uaType));
            }

            return Result(response.ErrorCode, ActivationError);
        }

        private static LicenseActivatedEventArgs Activated(Plugin.Galrinor.Models.License license, IMcAccount account, ushort userAgentCd, int uaType)
        {
            return new LicenseActivatedEventArgs
            {
                CustomerCd = license.CustomerCd,
                UserAgentCd = userAgentCd,
                UaType = uaType,
                McAccount = account,
                ChatUserId = license.ChatUserId,
                MlocaMobileId = license.MlocaMobileId,
                GgwTerminalId = license.GgwTerminalId,
            };
        }

        private static LicenseResult Result(string errorCode, Func<string, string> message)
        {
            return new LicenseResult { ErrorCode = errorCode, ErrorMessage = string.IsNullOrEmpty(errorCode) ? null : message(errorCode) };
        }

        private static string ActivationError(string errorCode)
        {
            switch (errorCode)
            {
                case "authorizeError":
                    return AppResources.Msg_License_Activation_Error_AccountId;
                case "licenseCountOver":
                    return AppResources.Msg_License_Activation_Error_LicenseCount;
                case "invalidUserAgentCd":
                case "userAgentCdAlreadyExists":
                    return AppResources.Msg_License_Activation_Error;
                default:
                    return AppResources.Msg_License_Activation_Error_Unexpected;
            }
        }

        private static string DeactivationError(string errorCode)
        {
            switch (errorCode)
            {
                case "customerNotFound":
                    return AppResources.Msg_License_Deactive_Error_AccountNotFound;
                case "licenseNotFound":
                    return AppResources.Msg_License_Deactive_Error_LicenseNotFound;
                case "authorizeError":
                    return AppResources.Msg_License_Deactive_Error;
                default:
                    return AppResources.Msg_License_Deactive_Error_Unexpected;
            }
        }

        /// <summary>
        /// The device goes through the gateway where its region has one (AppConfiguration).
        /// </summary>
        private static bool UseGgw()
        {
            return !string.IsNullOrEmpty(AppConfiguration.GetIntance().GetGgwInitialHost());
        }

        /// <summary>
        /// The chat user's region the licence API takes: japan or usa.
        /// </summary>
        private static string ChatUserRegion()
        {
            return Settings.UsageRegion == UsageRegions.US ? "usa" : "japan";
        }
    }

    public class LicenseResult
    {
        public string ErrorCode { get; set; }

        public string ErrorMessage { get; set; }
    }
}
