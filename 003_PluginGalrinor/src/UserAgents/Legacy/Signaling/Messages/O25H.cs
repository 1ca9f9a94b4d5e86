/*
 * Short VoIP port notice content holding only the two-byte UA code; Parse picks this class for
 * command 0x25 only when the content is exactly two bytes.
 */
using System;
using System.Linq;

namespace Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages
{
    /// <summary>
    /// VoIPポート番号通信信号（簡易型）
    /// </summary>
    internal class O25H : McMessageContent
    {
        #region コンストラクタ

        /// <summary>
        /// コンストラクタ - 指定データで初期化します。
        /// </summary>
        public O25H(byte[] data)
            : base(data)
        {
        }

        /// <summary>
        /// コンストラクタ - 初期値で初期化します。
        /// </summary>
        public O25H()
            : base(new byte[2])
        {
        }

        #endregion

        /// <summary>
        /// 呼出しSV番号
        /// </summary>
        public ushort UaCd
        {
            // The UA code is stored high byte first; 0x0102 is stored as 01 02.
            get { return BitConverter.ToUInt16(GetField(0, 2).Reverse().ToArray(), 0); }
            set { SetField(0, BitConverter.GetBytes(value).Reverse().ToArray()); }
        }
    }
}
