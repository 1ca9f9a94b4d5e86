/*
 * Holds one SIM subscription's ID, slot index, display name and carrier name as read-only values
 * set once in the constructor. It also checks and changes whether this line is the default data
 * subscription. Both of those members resolve IApplicationService through DependencyService on
 * every call and keep no reference to it.
 */
using Microsoft.Maui.Controls;

namespace Galrinor.Shared.Telephony
{
    /// <summary>
    /// ネットワーク情報を格納するデータモデルクラス
    /// </summary>
    public class SubscriptionInfo
    {
        /// <summary>
        /// ネットワーク情報を格納するデータモデルのコンストラクタ
        /// </summary>
        /// <param name="subscriptionId">回線ID</param>
        /// <param name="simSlotIndex">SIMスロットのインデックス</param>
        /// <param name="displayName">回線名</param>
        /// <param name="carrierName">キャリア名</param>
        public SubscriptionInfo(int subscriptionId, int simSlotIndex, string displayName, string carrierName)
        {
            SubscriptionId = subscriptionId;
            SimSlotIndex = simSlotIndex;
            DisplayName = displayName;
            CarrierName = carrierName;
        }

        /// <summary>
        /// 回線ID
        /// </summary>
        public int SubscriptionId { get; }

        /// <summary>
        /// SIMスロットのインデックス
        /// </summary>
        public int SimSlotIndex { get; }

        /// <summary>
        /// 回線名
        /// </summary>
        public string DisplayName { get; }

        /// <summary>
        /// キャリア名
        /// </summary>
        public string CarrierName { get; }

        /// <summary>
        /// 既定の回線
        /// </summary>
        public bool IsDefaultData
        {
            get
            {
                // The answer is fetched on every read, not stored, so two reads can differ if the
                // default line changes between them. For example, a service returning 3 makes only
                // the instance built with subscriptionId 3 report true.
                var service = DependencyService.Get<IApplicationService>();
                return service.GetDefaultDataSubscriptionId() == SubscriptionId;
            }
        }

        /// <summary>
        /// 既定の回線に設定する
        /// </summary>
        public void SetDefaultData()
        {
            var service = DependencyService.Get<IApplicationService>();
            // After this returns, IsDefaultData on this instance compares against whatever the
            // service reports from then on.
            service.SetDefaultDataSubId(SubscriptionId);
        }
    }
}
