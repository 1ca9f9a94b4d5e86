/*
 * Holds a call setup request's content: a two-byte UA code, a flag and kind byte, then a tail
 * whose layout depends on the call kind. For Monitoring, byte 3 is a time value and UA codes
 * follow; for an extended channel call, byte 3 is 0xFF and three-byte group and channel entries
 * follow; other kinds list UA codes from byte 3, one byte each for Eigyousho and Group and two
 * bytes otherwise. UasCds and ChannelNos replace the whole tail, so the kind and the extended
 * marker must be set before the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages
{
    /// <summary>
    /// 通話設定要求信号データ
    /// </summary>
    internal class O15H : McMessageContent
    {
        #region コンストラクタ

        /// <summary>
        /// コンストラクタ - 初期値で初期化します。
        /// </summary>
        public O15H()
            : base(new byte[5])
        {
        }

        /// <summary>
        /// コンストラクタ - 指定データで初期化します。
        /// </summary>
        public O15H(byte[] data)
            : base(data)
        {
        }

        #endregion
        /// <summary>
        /// 呼び出しSV番号
        /// </summary>
        public ushort UaCd
        {
            // BitConverter yields host byte order, and Reverse puts the high byte first on a
            // little-endian host; 0x1234 is stored as 12 34.
            get { return BitConverter.ToUInt16(GetField(0, 2).Reverse().ToArray(), 0); }
            set { SetField(0, BitConverter.GetBytes(value).Reverse().ToArray()); }
        }

        /// <summary>
        /// 剣改フラグ
        /// </summary>
        public bool IsCompulsion
        {
            // Bit 7 of byte 2; the 0x7F mask in the setter keeps the other seven bits.
            get { return (GetField(2) >> 7) == 1; }
            set
            {
                if (value)
                {
                    SetField(2, (byte)((GetField(2) & 0x7F) | 0x80));
                }
                else
                {
                    SetField(2, (byte)((GetField(2) & 0x7F) | 0x00));
                }
            }
        }

        /// <summary>
        /// 自時間除外フラグ
        /// </summary>
        public bool ExceptJissha
        {
            // Bit 6 (0x40) of byte 2; the 0xBF mask keeps the other seven bits.
            get { return (GetField(2) & 64) != 0; }
            set
            {
                if (value)
                {
                    SetField(2, (byte)((GetField(2) & 0xBF) | 0x40));
                }
                else
                {
                    SetField(2, (byte)((GetField(2) & 0xBF) | 0x00));
                }
            }
        }

        /// <summary>
        /// 通話区分
        /// </summary>
        public TsuuwaKbns TsuuwaKbn
        {
            // Low six bits of byte 2. The setter keeps bits 6 and 7 but does not mask the value,
            // so a kind must fit in 0x3F.
            get { return (TsuuwaKbns)this.GetField(2) & (TsuuwaKbns)0x3F; }
            set { SetField(2, (byte)((GetField(2) & 0xC0) | (byte)value)); }
        }

        /// <summary>
        /// モニタリング時の通話時間(秒)
        /// </summary>
        public int MonitoringSec
        {
            //10秒単位
            get { return GetField(3) * 10; }
            // Ignored unless the kind is already Monitoring, so TsuuwaKbn must be set first. The
            // value is stored in 10-second units and truncated: 125 is stored as 12 and read back
            // as 120.
            set
            {
                if (this.TsuuwaKbn == TsuuwaKbns.Monitoring)
                {
                    if (value < 1 || value > 255)
                    {
                        throw new ArgumentException();
                    }
                    SetField(3, (byte)(value / 10));
                }
            }
        }

        /// <summary>
        /// 拡張チャンネル通話指定
        /// </summary>
        public bool IsExChannel
        {
            // Only a Channel kind whose byte 3 equals 0xFF counts as an extended channel call.
            get { return TsuuwaKbn == TsuuwaKbns.Channel && GetField(3) == 0xFF; }
            // Does nothing for kinds other than Channel; false writes 0 into byte 3.
            set
            {
                if (TsuuwaKbn == TsuuwaKbns.Channel)
                {
                    if (value)
                    {
                        SetField(3, 0xFF);
                    }
                    else
                    {
                        SetField(3, 0);
                    }
                }
            }
        }

        /// <summary>
        /// 呼び出しUAコード配列
        /// </summary>
        public int[] UasCds
        {
            get
            {
                if (IsExChannel)
                    throw new InvalidOperationException("拡張チャンネル通話の為、プロパティ UasCds は使用できません");

                // For Monitoring, byte 3 holds the time value, so the codes start one byte later
                // at index 4.
                var index = this.UasStartIndex;
                if (this.TsuuwaKbn == TsuuwaKbns.Monitoring)
                {
                    index++;
                }

                var retUaCds = new List<int>();
                // Eigyousho and Group codes are one byte; all other kinds use two bytes, high byte
                // first.
                var len = 2;
                if (TsuuwaKbn == TsuuwaKbns.Eigyousho || TsuuwaKbn == TsuuwaKbns.Group)
                {
                    len = 1;
                }
                // Example: for a Group kind, a 5-byte content whose bytes 3 and 4 are 05 09 gives
                // {5, 9}; for a two-byte kind the same bytes give {0x0509} = {1289}.
                for (int idx = index; idx < ToBytes().Length; idx += len)
                {
                    int value = 0;
                    if (len == 2)
                    {
                        value = BitConverter.ToUInt16(GetField(idx, 2).Reverse().ToArray(), 0);
                    }
                    else
                    {
                        value = GetField(idx);
                    }
                    retUaCds.Add(value);
                }
                return retUaCds.ToArray();
            }
            set
            {
                if (IsExChannel)
                    throw new InvalidOperationException("拡張チャンネル通話の為、プロパティ UasCds は使用できません");

                var index = this.UasStartIndex;
                if (this.TsuuwaKbn == TsuuwaKbns.Monitoring)
                {
                    index++;
                }

                // Everything from the start index to the end is dropped before appending, so the
                // new list replaces the old tail; the content must already be at least index bytes
                // long.
                RemoveRangeField(index, ToBytes().Length - index);
                foreach (var v in value)
                {
                    if (TsuuwaKbn == TsuuwaKbns.Eigyousho || TsuuwaKbn == TsuuwaKbns.Group)
                    {
                        // Convert.ToByte throws OverflowException for codes above 255.
                        AddField(new byte[] { Convert.ToByte(v) });
                    }
                    else
                    {
                        // The ushort cast keeps only the low 16 bits; code 300 is appended as 01
                        // 2C.
                        var item = System.BitConverter.GetBytes((ushort)v).Reverse().ToArray();
                        AddField(item);
                    }
                }
            }
        }
        /// <summary>
        /// Index where the UA code list begins for non-Monitoring kinds; Monitoring adds one.
        /// </summary>
        protected int UasStartIndex = 3;

        /// <summary>
        /// グループコードチャンネル番号
        /// </summary>
        public Channel[] ChannelNos
        {
            get
            {
                var ret = new List<Channel>();
                if (IsExChannel)
                {
                    var bytes = ToBytes();
                    // Entries begin after the 0xFF marker and take three bytes each: a group code
                    // byte, then a channel number with the high byte first.
                    for (var idx = 4; idx < bytes.Length; idx += 3)
                    {
                        //2byte目+3byte目
                        var groupCd = GetField(idx);
                        var channel = BitConverter.ToUInt16(GetField(idx + 1, 2).Reverse().ToArray(), 0);
                        ret.Add(new Channel() { GroupCd = groupCd.ToString(), ChannelNo = channel.ToString() });
                    }
                }
                // Returns an empty array when the content is not an extended channel call.
                return ret.ToArray();
            }
            set
            {
                if (!IsExChannel)
                    throw new InvalidOperationException("拡張チャンネル通話でない為、プロパティ ChannelNos は使用できません");
                // Keeps bytes 0 to 3 (UA code, kind byte and 0xFF marker) and rewrites the rest.
                // Example: group "3" with channel "258" appends 03 01 02.
                RemoveRangeField(4, ToBytes().Length - 4);
                foreach (var v in value)
                {
                    var groupCd = System.Convert.ToByte(v.GroupCd);
                    var channel = BitConverter.GetBytes(System.Convert.ToUInt16(v.ChannelNo)).Reverse().ToArray();
                    AddField(new byte[] { groupCd });
                    AddField(channel);
                }
            }
        }
    }
}
