/*
 * Event data for the three license events. Activation carries settable identifiers and the
 * account. Deactivation carries only the exclusive-mode flag. Reactivation wraps a refresh token
 * with one argument object of each kind. The constructors store their arguments as given, with no
 * null checks.
 */
using Galrinor.Shared.Data.WebServices;

namespace Galrinor.Shared
{
    /// <summary>
    /// What the server granted on activation: the customer, the user agent and the account.
    /// </summary>
    public class LicenseActivatedEventArgs : EventArgs
    {
        public string CustomerCd { get; set; }

        /// <summary>
        /// A ushort, so the value is limited to 0 through 65535.
        /// </summary>
        public ushort UserAgentCd { get; set; }

        public int UaType { get; set; }

        public IMcAccount McAccount { get; set; }

        public string ChatUserId { get; set; }

        public string MlocaMobileId { get; set; }

        public string GgwTerminalId { get; set; }
    }

    public class LicenseDeactivatedEventArgs : EventArgs
    {
        public LicenseDeactivatedEventArgs(bool isExclusiveMode)
        {
            IsExclusiveMode = isExclusiveMode;
        }

        public bool IsExclusiveMode { get; }
    }

    public class LicenseReactivatedEventArgs : EventArgs
    {
        /// <summary>
        /// Any of these may be null; nothing here checks them.
        /// </summary>
        public LicenseReactivatedEventArgs(string refreshToken, LicenseActivatedEventArgs activated, LicenseDeactivatedEventArgs deactivated)
        {
            RefreshToken = refreshToken;
            LicenseActivated = activated;
            LicenseDeactivated = deactivated;
        }

        public string RefreshToken { get; }

        public LicenseActivatedEventArgs LicenseActivated { get; }

        public LicenseDeactivatedEventArgs LicenseDeactivated { get; }
    }
}
