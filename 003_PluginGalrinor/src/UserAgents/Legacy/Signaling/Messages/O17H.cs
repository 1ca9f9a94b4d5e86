/*
 * Call control request content of five bytes: the UA code at bytes 0 and 1, the control kind at
 * byte 2 and the controlling terminal number at bytes 3 and 4, with both numbers stored high byte
 * first.
 */
using System;
using System.Linq;

namespace Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages
{
    /// <summary>
    /// 通話制御要求通知信号データ
    /// </summary>
    internal class O17H : McMessageContent
    {
        #region コンストラクタ
        /// <summary>
        /// コンストラクタ - 初期値で初期化します。
        /// </summary>
        public O17H()
            : base(new byte[5])
        {
        }

        /// <summary>
        /// コンストラクタ - 指定データで初期化します。
        /// </summary>
        public O17H(byte[] data)
            : base(data)
        {
        }

        #endregion

        /// <summary>
        /// 呼出しSV番号
        /// </summary>
        public ushort UaCd
        {
            get { return BitConverter.ToUInt16(GetField(0, 2).Reverse().ToArray(), 0); }
            set { SetField(0, BitConverter.GetBytes(value).Reverse().ToArray()); }
        }

        /// <summary>
        /// 制御Kbn
        /// </summary>
        public TsuuwaControlKbns TsuuwaControlKbn
        {
            // The byte is cast straight to the enum, so values not defined in the enum come
            // through unchanged.
            get { return (TsuuwaControlKbns)GetField(2); }
            set { SetField(2, (byte)value); }
        }

        /// <summary>
        /// 制御端末番号
        /// </summary>
        public ushort ControlTerminalNo
        {
            // Example: terminal number 513 is stored as 02 01 in bytes 3 and 4.
            get { return BitConverter.ToUInt16(GetField(3, 2).Reverse().ToArray(), 0); }
            set { SetField(3, BitConverter.GetBytes(value).Reverse().ToArray()); }
        }
    }
}
