/*
 * Keeps the app-wide view layout, resolution and safe-area insets in static properties, which
 * default to Phone, Normal and a zero Thickness. It derives handy-layout flags from them. The
 * flags are computed on each read, so a change to Layout or Resolution shows up at the next read
 * by any caller.
 */
using Microsoft.Maui;
using System.Diagnostics;
using Galrinor.Shared.Data.Local;

namespace Galrinor.Shared
{
    public class ViewSettings
    {
        /// <summary>
        /// ハンディビューかどうかを返す
        /// </summary>
        public static bool IsHandyViewLayout
        {
            get
            {
                // Handy and IM530 both count as handy layouts; Phone does not.
                return Layout == GalrinorViewLayouts.Handy || Layout == GalrinorViewLayouts.IM530;
            }
        }

        /// <summary>
        /// ハンディビューかつ高解像度かどうかを返す
        /// </summary>
        public static bool IsHandyViewHighResolution
        {
            get
            {
                // True only for those two layouts combined with High resolution. For example,
                // IM530 at Normal resolution gives false.
                return (Layout == GalrinorViewLayouts.Handy || Layout == GalrinorViewLayouts.IM530) && Resolution == GalrinorViewResolution.High;
            }
        }

        // ビューレイアウト
        public static GalrinorViewLayouts Layout { get; set; } = GalrinorViewLayouts.Phone;
        // ビュー解像度
        public static GalrinorViewResolution Resolution { get; set; } = GalrinorViewResolution.Normal;

        // セーフエリアインセット
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static Thickness byv = new();

        /// <summary>
        /// セーフエリアの取得、設定をする
        /// </summary>
        public static Thickness SafeAreaInsets
        {
            get { return byv; }
            set { byv = value; }
        }
    }
}
