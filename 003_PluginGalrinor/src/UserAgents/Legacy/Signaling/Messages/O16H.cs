/*
 * Call setup release content: two bytes holding the calling UA code with the high byte first.
 */
using System;
using System.Linq;

namespace Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages
{
    /// <summary>
    /// 通話設定解除信号データ
    /// </summary>
    internal class O16H : McMessageContent
    {
        #region コンストラクタ
        /// <summary>
        /// コンストラクタ - 初期値で初期化します。
        /// </summary>
        public O16H()
            : base(new byte[2])
        {
        }

        /// <summary>
        /// コンストラクタ - 指定データで初期化します。
        /// </summary>
        public O16H(byte[] data)
            : base(data)
        {
        }

        #endregion

        /// <summary>
        /// 呼出しSV番号
        /// </summary>
        public ushort UaCd
        {
            // Reverse turns BitConverter's host order into high byte first on a little-endian
            // host; 0x0102 is stored as 01 02.
            get { return BitConverter.ToUInt16(GetField(0, 2).Reverse().ToArray(), 0); }
            set { SetField(0, BitConverter.GetBytes(value).Reverse().ToArray()); }
        }
    }
}
