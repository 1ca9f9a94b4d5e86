/*
 * A status-icon view whose NotifyType and IconColor, set on the view itself, are copied into its
 * NotifyIconViewModel each time the binding context changes. NotifyTypes lists the kinds of status
 * it can show.
 */
using Galrinor.Controls;
using Galrinor.Shared.Data.Local;

namespace Galrinor.Handy.Views.SharedParts
{
    /// <summary>
    /// 状態表示アイコンのUIを表します。
    /// </summary>
    public partial class NotifyIconView : Shared.ContentViewBase
    {
        #region コンストラクタ

        /// <summary>
        /// 状態表示アイコンクラスのインスタンスを初期化します。
        /// </summary>
        public NotifyIconView()
        {
            InitializeComponent();
        }

        #endregion

        #region パブリックプロパティ

        /// <summary>
        /// A plain auto-property without change notification. It reaches the view model only in
        /// OnBindingContextChanged.
        /// </summary>
        public NotifyTypes NotifyType
        {
            get;
            set;
        }

        public Microsoft.Maui.Graphics.Color IconColor
        {
            get;
            set;
        }

        /// <summary>
        /// データソースの取得/設定をします。
        /// </summary>
        public NotifyIconViewModel ViewModel
        {
            // Null when the binding context is not a NotifyIconViewModel, and in that case nothing
            // is copied.
            get { return this.BindingContext as NotifyIconViewModel; }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Values set after the binding context is assigned are not passed on until the context
            // changes again.
            if (this.ViewModel != null)
            {
                this.ViewModel.NotifyType = this.NotifyType;
                this.ViewModel.IconColor = this.IconColor;
            }
        }

        #endregion

        #region パブリック列挙型
        /// <summary>
        /// 通知種類を表します。
        /// </summary>
        public enum NotifyTypes
        {
            /// <summary>
            /// 通知なし
            /// </summary>
            None = 0,
            /// <summary>
            /// 未読メッセージあり
            /// </summary>
            UnreadMessage = 1,
            /// <summary>
            /// MLocaビジネス連携使用中
            /// </summary>
            MobileState = 2,
            /// <summary>
            /// 不在着信あり
            /// </summary>
            MissedCall = 3,
            /// <summary>
            /// 緊急通報中
            /// </summary>
            Emergency = 4,
            /// <summary>
            /// ハンディキーロック中
            /// </summary>
            Keylock = 5,
        }

        #endregion

    }
}
