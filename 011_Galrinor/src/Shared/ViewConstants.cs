/*
 * Supplies the opacity for elements that are invisible but must still receive taps, chosen per
 * runtime platform.
 */
using Microsoft.Maui.Controls;

namespace Galrinor.Shared
{
    /// <summary>
    /// 定数クラス
    /// </summary>
    public class ViewConstants
    {
        /// <summary>
        /// タップを反応させるための透明度。
        /// iOSでは透明だとタッチイベントが呼ばれない。
        /// iOSでは不透明 UserInteractionEnabled=false としている。
        /// </summary>
        public static double OpacityZeroForTap
        {
            get
            {
                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        // Android gets fully transparent, 0.
                        return (double)0.0;

                    case Device.iOS:
                        return (double)0.011;

                    default:
                        // Every platform other than Android and iOS also gets 0.
                        return (double)0.0;
                }
            }
        }
    }
}
