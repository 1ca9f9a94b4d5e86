/*
 * A page that plays a video from a file: the constructor shows one of two bars based on the layout
 * setting, FilePath passes through to the video control, and playback starts on the first
 * appearance only.
 */
using Microsoft.Maui.Controls;
using Galrinor.Controls;
using Galrinor.Shared;
using Galrinor.Views;

namespace Galrinor.Screens
{
    /// <summary>
    /// ビデオ用クラス.
    /// </summary>
    public partial class ChatVideoPage : ContentPageBase
    {
        /// <summary>
        /// 本画面起動時にビデオによる動画を表示する.
        /// 複数枚表示されるケースがあるため、一回のみ実行用.
        /// </summary>
        private bool _firstAppearing = true;
        /// <summary>
        /// Defaults to an empty string with two-way binding, but the FilePath property below reads
        /// and writes video.FilePath directly, not this property's value.
        /// </summary>
        public static BindableProperty FilePathProperty = BindableProperty.Create("FilePath", typeof(string), typeof(ChatVideoPage), string.Empty, BindingMode.TwoWay);

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public ChatVideoPage()
        {
            InitializeComponent();
            // Handy layout shows only handyBar; every other layout shows only smaphoBar.
            if (ViewSettings.Layout == GalrinorViewLayouts.Handy)
            {
                this.handyBar.IsVisible = true;
                this.smaphoBar.IsVisible = false;
            }
            else
            {
                this.handyBar.IsVisible = false;
                this.smaphoBar.IsVisible = true;
            }
        }

        
        /// <summary>
        /// 表示するビデオのファイルパスを設定.
        /// </summary>
        public string FilePath
        {
            get { return video.FilePath; }
            set { video.FilePath = value; }
        }

        /// <summary>
        /// ページが表示された時に動画を再生する.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Cleared before Play, so later appearances do not restart the video.
            if (_firstAppearing)
            {
                _firstAppearing = false;
                video.Play();
            }
        }
    }
}
