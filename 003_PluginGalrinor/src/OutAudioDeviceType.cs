using System;

namespace Plugin.Galrinor
{
    /// <summary>
    /// A Flags enum, so values can be combined; each one is a distinct power of two (1, 2, 4).
    /// </summary>
    [Flags]
    public enum OutAudioDeviceType
    {
        /// <summary>
        /// 内蔵スピーカー
        /// </summary>
        BuiltinSpeaker = 1,
        /// <summary>
        /// 側面に近いスピーカー
        /// </summary>
        BuiltinEarpiece = 2,
        /// <summary>
        /// ヘッドセット、イヤフォン、有線マイク等
        /// </summary>
        Headset = 4,
        // The names the handset screens use (aliases).
        Speaker = BuiltinSpeaker,
        HandwriteVoice = BuiltinEarpiece,
    }
}
