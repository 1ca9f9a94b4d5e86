/*
 * Field strength measurement content: the UA code at bytes 0 and 1, the customer code length at
 * bytes 2 and 3, then that many Shift_JIS bytes from index 4.
 */
using System;
using System.Linq;
using System.Text;

namespace Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages
{
    /// <summary>
    /// 電界測定信号
    /// </summary>
    internal class O30H : McMessageContent
    {
        /// <summary>
        /// One encoder shared by all instances for the customer code text.
        /// </summary>
        private static Encoding _enc = System.Text.Encoding.GetEncoding("Shift_JIS");

        /// <summary>
        /// コンストラクタ - 初期値で初期化します。
        /// </summary>
        public O30H()
            : base(new byte[4])
        {
        }

        /// <summary>
        /// コンストラクタ - 指定データで初期化します。
        /// </summary>
        public O30H(byte[] data)
            : base(data)
        {
        }

        /// <summary>
        /// UACD
        /// </summary>
        public ushort UaCd
        {
            get
            {
                // Reading as signed and casting to ushort gives the same bit pattern as reading
                // unsigned.
                return (ushort)BitConverter.ToInt16(GetField(0, 2).Reverse().ToArray(), 0);
            }
            set
            {
                SetField(0, BitConverter.GetBytes(value).Reverse().ToArray());
            }
        }

        /// <summary>
        /// 顧客コードの長さ
        /// </summary>
        private ushort CustomerCdLength
        {
            get { return BitConverter.ToUInt16(GetField(2, 2).Reverse().ToArray(), 0); }
            set { SetField(2, BitConverter.GetBytes(value).Reverse().ToArray()); }
        }

        /// <summary>
        /// 顧客コード
        /// </summary>
        public string CustomerCd
        {
            get
            {
                // Reads exactly the stored byte count from index 4 and decodes it.
                return _enc.GetString(GetField(4, CustomerCdLength), 0, CustomerCdLength);
            }
            set
            {
                var def = _enc.GetBytes(value);
                if (CustomerCdLength > 0)
                {
                    // The old code is removed using the old length, so this must run before the
                    // length is overwritten.
                    RemoveRangeField(4, CustomerCdLength);
                }
                // AddField appends at the end, so the new bytes land at index 4 only when nothing
                // follows the code. Example: "AB" appends 41 42 and sets the length to 00 02.
                this.AddField(def);
                CustomerCdLength = System.Convert.ToUInt16(_enc.GetBytes(value).Length);
            }
        }
    }
}
