/*
 * PSTN variant of the call setup content in ten bytes: a UA code with the high byte first at 0 and
 * 1, the kind byte at 2, the digit count at 3 and a six-byte BCD number at 4 to 9, so a number has
 * at most twelve digits.
 */
using System;
using System.Linq;

namespace Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages
{
    /// <summary>
    /// 通話設定要求信号データ（PSTN 固定電話接続）
    /// </summary>
    internal class O15H_PSTN : McMessageContent
    {
        #region コンストラクタ

        /// <summary>
        /// コンストラクタ - 初期値で初期化します。
        /// </summary>
        public O15H_PSTN()
            : base(new byte[10])
        {
        }

        /// <summary>
        /// コンストラクタ - 指定データで初期化します。
        /// </summary>
        public O15H_PSTN(byte[] data)
            : base(data)
        {
        }

        #endregion

        public ushort UaCd
        {
            get { return BitConverter.ToUInt16(GetField(0, 2).Reverse().ToArray(), 0); }
            set { SetField(0, BitConverter.GetBytes(value).Reverse().ToArray()); }
        }

        /// <summary>
        /// 通話区分
        /// </summary>
        public TsuuwaKbns TsuuwaKbn
        {
            get { return (TsuuwaKbns)this.GetField(2) & (TsuuwaKbns)0x3F; }
            // The top two bits of byte 2 are kept; the kind value is not masked.
            set { SetField(2, (byte)((GetField(2) & 0xC0) | (byte)value)); }
        }

        /// <summary>
        /// Writes the digit count before the digits, because the TelNo getter relies on the count
        /// to pick the digits.
        /// </summary>
        public void SetTelNo(string telNo)
        {
            if (telNo.Length > 12)
            {
                throw new ArgumentOutOfRangeException("telNo", "相手先電話番号が12桁をオーバーしています。");
            }
            this.TelNoSize = (byte)telNo.Length;
            this.TelNo = telNo;
        }

        /// <summary>
        /// 相手先電話番号桁数
        /// </summary>
        public byte TelNoSize
        {
            get { return GetField(3, 1)[0]; }
            private set { SetField(3, value); }
        }

        /// <summary>
        /// 相手先電話番号
        /// </summary>
        public string TelNo
        {
            get
            {
                // Each BCD byte prints as two hex characters that equal its two digits, and the
                // count selects the rightmost ones. Example: bytes 00 03 12 34 56 78 with count 10
                // give "000312345678" and then "0312345678", so a leading zero lost in the Int64
                // conversion is restored.
                var bcd = BitConverter.ToString(GetField(4, 6)).Replace("-", string.Empty);
                return bcd.Substring(bcd.Length - TelNoSize, TelNoSize);
            }
            private set
            {
                long numericValue = 0;

                // A null or empty number writes zero; non-digit text makes Convert.ToInt64 throw
                // FormatException.
                if (!string.IsNullOrEmpty(value))
                {
                    numericValue = Convert.ToInt64(value);
                }
                SetField(4, BCDUtil.ToBCD(numericValue, 6));
            }
        }
    }
}
