/*
 * Provides a navigation bar whose back area and connection indicator can be shown or hidden, and
 * whose back button, when no command is bound, closes the top modal page if one is open or
 * otherwise pops the regular navigation stack.
 */
using System;
using Galrinor.Shared;
using Galrinor.Shared.ViewHelpers;
using Plugin.XamarinUtil.Logging;

namespace Galrinor.Controls
{
    public partial class NavigationBar : ContentViewBase
    {
        /// <summary>
        /// Toggles the whole back area (gridBack), not only the button.
        /// </summary>
        public bool BackIsVisible
        {
            get { return this.gridBack.IsVisible; }
            set { this.gridBack.IsVisible = value; }
        }

        public bool ConnectionStatusIsVisible
        {
            get { return this.ConnectionStatus.IsVisible; }
            set { this.ConnectionStatus.IsVisible = value; }
        }

        public NavigationBar()
        {
            InitializeComponent();
            // Clicked fires even when a Command is bound, so the handler checks for one itself.
            btnBack.Clicked += BtnBack_Clicked;
        }

        private async void BtnBack_Clicked(object sender, EventArgs e)
        {
            // 親側の上書きコマンドが指定されていない場合は、標準の戻る動作
            if (this.btnBack.Command == null)
            {
                // A non-empty modal stack means the visible page is modal, which the normal stack
                // pop would not close.
                if (this.Navigation.ModalStack.Count > 0)
                {
                    // モーダル状態の場合
                    try
                    {
                        await Navigation.SafePopModalAsync(false);
                    }
                    catch (Exception ex)
                    {
                        // Errors are logged rather than rethrown because an async void handler has
                        // no caller to catch them.
                        EventLogger.LogError("iMESH", "画面の戻る処理中に予期しないエラーが発生しました。1", ex, false);
                    }
                }
                else
                {
                    try
                    {
                        await Navigation.SafePopAsync();
                    }
                    catch (Exception ex)
                    {
                        EventLogger.LogError("iMESH", "画面の戻る処理中に予期しないエラーが発生しました。2", ex, false);
                    }
                }
            }
        }
    }
}
