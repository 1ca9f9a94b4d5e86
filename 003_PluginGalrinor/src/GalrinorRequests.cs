using Plugin.Galrinor.Models;

namespace Plugin.Galrinor
{
    /// <summary>
    /// ライセンス消費の要求。DviceId keeps the spelling the web API binds to.
    /// </summary>
    public class LicenseRequest
    {
        public ushort UserAgentCd { get; set; }
        public string DviceId { get; set; }
        public int UaType { get; set; }
        public bool UseGgw { get; set; }
        public bool CryptOn { get; set; }
        public string ChatUserRegion { get; set; }
    }

    /// <summary>
    /// ライセンス解放の要求
    /// </summary>
    public class LicenseReleaseRequest
    {
        public string CustomerCd { get; set; }
        public string DviceId { get; set; }
        public string ChatUserRegion { get; set; }
    }

    /// <summary>
    /// ErrorCode is empty on success, and Result is null on failure.
    /// </summary>
    public class LicenseResponse
    {
        public string ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public License Result { get; set; }
    }

    public class LicenseReleaseResponse
    {
        public string ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public License Result { get; set; }
    }

    public class UserAgentGetDeviceRequest
    {
        public string DeviceId { get; set; }
    }

    public class MapsApikeyRequest
    {
        public string PackageName { get; set; }
        public string Platform { get; set; }
    }

    public class MapsApikeyResponse
    {
        public string ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public string Apikey { get; set; }
    }

    /// <summary>
    /// グループ設定の要求: the device's main group and its sub groups.
    /// </summary>
    public class GroupSettingRequest
    {
        public string DeviceId { get; set; }
        public string MainGroupCd { get; set; }
        public string[] SubGroupCds { get; set; }
    }

    /// <summary>
    /// チャンネル設定の要求: the channels joined in one group.
    /// </summary>
    public class ChannelSettingRequest
    {
        public string DeviceId { get; set; }
        public string GroupCd { get; set; }
        public int[] ChannelNos { get; set; }
    }

    public class UserAgentCdSettingRequest
    {
        public string DeviceId { get; set; }
        public ushort UserAgentCd { get; set; }
    }

    public class UserAgentEditRequest
    {
        public string DeviceId { get; set; }
        public string DisplayName { get; set; }
    }

    /// <summary>
    /// Reports which setting revision the device has applied, and on which versions.
    /// </summary>
    public class AppSettingApplyRequest
    {
        public string DeviceId { get; set; }
        public long SettingId { get; set; }
        public int SettingRevNo { get; set; }
        public string AppVersion { get; set; }
        public string FirmVersion { get; set; }
    }
}
