/*
 * Carries the settings used when placing a call: a CallSettingMode, a fixed-setting type with its
 * number string, and a main group code, all freely settable.
 */
using Plugin.MLoca;
using System.Timers;
using Plugin.Galrinor;

namespace Galrinor.Shared.Data.Local
{
    /// <summary>
    /// 各種通話の発信時の設定
    /// </summary>
    class CallSetting : ICallSetting
    {
        public CallSettingMode CallMode { get; set; }
        public CallFixedSettingType CallFixedType { get; set; }
        public string CallFixedNum { get; set; }
        public int MainGroupCd { get; set; }
    }
}
