/*
 * XAML markup extension that looks up Text in the AppResources resource file and returns the
 * translation, or the key itself when none exists.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Galrinor.Shared.Resx;

namespace Galrinor.Shared
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        /// <summary>
        /// Must match the embedded resource's base name, or every lookup misses and returns the
        /// key.
        /// </summary>
        private const string ResourceId = "Galrinor.Shared.Resx.AppResources";

        readonly CultureInfo ci = null;

        public TranslateExtension()
        {
            if (Device.RuntimePlatform == "iOS" || Device.RuntimePlatform == "Android")
            {
                // Only iOS and Android ask the platform for a culture; elsewhere ci stays null and
                // ResourceManager uses the current UI culture.
                ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
            }
        }
        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
            {
                // Null Text gives an empty string instead of a failed lookup.
                return "";
            }
            // A new ResourceManager is created on each call, reading from the assembly that
            // contains this class.
            ResourceManager resmgr = new ResourceManager(
                ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly);
            var translation = resmgr.GetString(Text, ci);
            // 値が取得できなければキーを返す
            // キーを返すようにしているのは、個別に指定されている文字列をAndroidでは変換しないように指定しているため。
            if (translation == null)
            {
                translation = Text;
            }
			return translation;
        }
    }
}
