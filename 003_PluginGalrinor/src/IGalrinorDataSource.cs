using System.Collections.Generic;
using Plugin.Galrinor.Models;

namespace Plugin.Galrinor
{
    /// <summary>
    /// GALRINOR データソース
    /// </summary>
    public interface IGalrinorDataSource
    {
        /// <summary>
        /// ライセンスのConsume
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="cd"></param>
        /// <param name="uaType"></param>
        /// <param name="useGgw"></param>
        /// <param name="cryptOn"></param>
        /// <param name="chatUserRegion"></param>
        /// <returns></returns>
        LicenseResponse ConsumeLicense(string deviceId, ushort cd, int uaType, bool useGgw, bool cryptOn, string chatUserRegion);

        /// <summary>
        /// ライセンスのRelease
        /// </summary>
        /// <param name="customerCd"></param>
        /// <param name="deviceId"></param>
        /// <param name="chatUserRegion"></param>
        /// <returns></returns>
        LicenseReleaseResponse ReleaseLicense(string customerCd, string deviceId, string chatUserRegion);

        /// <summary>
        /// サーバー情報の取得
        /// </summary>
        /// <param name="customerCd"></param>
        /// <returns></returns>
        ServerInfo GetServerInfo(string customerCd);

        /// <summary>
        /// グループ情報の取得
        /// </summary>
        /// <param name="customerCd"></param>
        /// <returns></returns>
        GroupList GetGroups(string customerCd);

        /// <summary>
        /// UserAgentの取得
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        UserAgentInfo GetUserAgent(string deviceId);

        /// <summary>
        /// 全ての UserAgentBasicInfo を取得
        /// </summary>
        /// <returns></returns>
        IEnumerable<UserAgentBasicInfo> GetUserAgentsAll();

        /// <summary>
        /// グループ設定を行う
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        UserAgentInfo SetGroup(GroupSettingRequest req);

        /// <summary>
        /// チャンネル設定を行う
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        UserAgentInfo SetChannel(ChannelSettingRequest req);

        /// <summary>
        /// 利用者CD変更を行う
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        ChangeUserAgentCdResults ChangeUserAgentCd(UserAgentCdSettingRequest req);

        /// <summary>
        /// 端末名称変更を行う
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        EditUserAgentResults EditUserAgent(UserAgentEditRequest req);

        /// <summary>
        /// アプリの情報変更を行う
        /// </summary>
        /// <param name="userAgentId">変更対象のUserAgentのID</param>
        /// <param name="appInfo">端末の情報</param>
        /// <returns></returns>
        UpdateAppInfoResults UpdateAppInfo(long userAgentId, AppInfo appInfo);

        /// <summary>
        /// Keyed by the numeric user-agent ID, whereas license and lookup calls are keyed by device
        /// ID.
        /// </summary>
        UpdateFunctionalSettingsResults UpdateFunctionalSettings(long userAgentId, FunctionalSettings functionalSettings);

        FunctionalSettings GetFunctionalSettings(long userAgentId);

        /// <summary>
        /// Tells which app setting is assigned to a device; the returned ID is then passed to
        /// GetAppSetting.
        /// </summary>
        AppSettingAssigned GetAppSettingAssigned(string deviceid);

        AppSetting GetAppSetting(long settingid);

        /// <summary>
        /// Reports back that a fetched app setting has been applied.
        /// </summary>
        ApplyAppSettingResults ApplyAppSetting(AppSettingApplyRequest req);

        MapsApikeyResponse GetMapsApikey();

        /// <summary>
        /// Returns the multi-profile reset request for a customer.
        /// </summary>
        ResetRequest GetMultiProfileResetInfo(string customerCd);
    }
}
