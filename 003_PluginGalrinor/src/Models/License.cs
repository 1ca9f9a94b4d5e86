namespace Plugin.Galrinor.Models
{
    /// <summary>
    /// ライセンス情報
    /// </summary> 
    public class License
    {
        /// <summary>使用しているライセンス数</summary>
        public int UsingLicenseCount { get; set; }

        /// <summary>購入済みライセンス数</summary>
        public int PurchasedLicenseCount { get; set; }

        /// <summary>企業契約コード</summary>
        public string CustomerCd { get; set; }

        /// <summary>ユーザーエージェントCD（アプリごとのユニークなID）</summary>
        public string ChatUserId { get; set; }

        /// <summary>mloca mobile IDで発呼する場合に、mloca mobile用クライアント番号×100+ライセンス情報で決められているオフセット値</summary>
        public string MlocaMobileId { get; set; }

        /// <summary>端末が接続先とするGGWのターミナルID</summary>
        public string GgwTerminalId { get; set; }

        /// <summary>サンドローンで動作中・またはサンドローンで動作したことが有るライセンスか？∵サンドローンを動作させる場合にはライセンスが必要だからです。</summary>
        public bool? IsTrialLicense { get; set; } = false;

        /// <summary>トライアル期間（IsTrialLicense = TURE &amp; サンドローンが動作している場合のみ）</summary>
        public LicensePeriod TrialPeriod { get; set; }

        /// <summary>（エンタープライズ版規格PSTN対応の場合のみのみ存在する項目）自動発着信ライセンス有無</summary>
        public bool? PstnOn { get; set; } = false;
    }

    /// <summary>
    /// ライセンス期間情報
    /// </summary>
    public class LicensePeriod
    {
        /// <summary>
        /// 開始日
        /// </summary>
        public string From { get; set; }

        /// <summary>
        /// 終了日
        /// </summary>
        public string To { get; set; }
    }
}
