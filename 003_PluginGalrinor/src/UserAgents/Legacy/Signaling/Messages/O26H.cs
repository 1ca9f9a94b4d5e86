/*
 * Login request content: two bytes holding the calling UA code with the high byte first; Parse
 * builds it for command 0x26.
 */
using System;
using System.Linq;

namespace Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages
{
    /// <summary>
    /// ログイン要求信号
    /// </summary>
    internal class O26H : McMessageContent
    {
        #region コンストラクタ

        /// <summary>
        /// コンストラクタ - 初期値で初期化します。
        /// </summary>
        public O26H()
            : base(new byte[2])
        {
        }

        /// <summary>
        /// コンストラクタ - 指定データで初期化します。
        /// </summary>
        public O26H(byte[] data)
            : base(data)
        {
        }

        #endregion

        /// <summary>
        /// 呼出しSV番号
        /// </summary>
        public ushort UaCd
        {
            // Example: 0x00C8 is stored as 00 C8.
            get { return BitConverter.ToUInt16(GetField(0, 2).Reverse().ToArray(), 0); }
            set { SetField(0, BitConverter.GetBytes(value).Reverse().ToArray()); }
        }
    }
}
