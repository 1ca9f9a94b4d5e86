/*
 * Registration response body: a two-byte UaCd, high byte first, a RegistStatusCds byte, then
 * type/length/payload extensions ended by a zero type byte. Type 0x2 becomes GroupRegistedInfo and
 * type 0x3 becomes GroupInfo. Other types are skipped, and a repeated type replaces the earlier
 * one. ToBytes writes the header, GroupInfo, GroupRegistedInfo and a terminating 0.
 */
using Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages
{
    /// <summary>
    /// ユーザーエージェント登録応答メッセージ
    /// </summary>
    class O9BH : McMessageContent
    {
        /// <summary>
        /// 登録結果の状態
        /// </summary>
        public enum RegistStatusCds
        {
            /// <summary>未登録</summary>
            NotRegisted = 0x00,
            /// <summary>登録済み</summary>
            Registed = 0x01,
            /// <summary>登録失敗</summary>
            Failed = 0x02,
            /// <summary>登録実行しVPN環境から登録成功（従来互換モードにおいて、ルーティング情報を変更した場合）</summary>
            Success = 0x03,
            /// <summary>登録実行しVPN環境から登録成功</summary>
            Success2 = 0x04
        }

        /// <summary>
        /// Both extensions start null, with UaCd 0 and status NotRegisted.
        /// </summary>
        public O9BH() : base(new byte[] { }) { }

        public O9BH(byte[] data)
            : base(data)
        {
            // UaCd and the status byte need three bytes.
            if (data.Length < 3)
            {
                throw new FormatException();
            }

            this.UaCd = ArrayUtil.ToUInt16(data, 0, 2, true);
            // The cast is unchecked, so a byte with no enum member keeps its numeric value.
            this.RegistStatus = (RegistStatusCds)data[2];

            // The step re-reads the length byte only after the body has confirmed it lies inside
            // data and is at least 2. Example: length 5 at i = 3 moves the next header to 8.
            for (int i = 3; i < data.Length; i += data[i + 1])
            {
                if (data[i] == 0)
                {
                    break;
                }

                if (i + 1 >= data.Length)
                {
                    throw new FormatException();
                }

                byte length = data[i + 1];

                // The length counts the two header bytes; anything under 2 could not advance i.
                if (length < 2 || i + length > data.Length)
                {
                    throw new FormatException();
                }

                switch (data[i])
                {
                    case 0x2:
                        this.GroupRegistedInfo = new GroupRegistedInfoExt(ArrayUtil.GetRange(data, i + 2, length - 2));
                        break;

                    case 0x3:
                        this.GroupInfo = new GroupInfoExt(ArrayUtil.GetRange(data, i + 2, length - 2));
                        break;
                }
            }
        }

        public override byte[] ToBytes()
        {
            var list = new List<byte>();
            //[UA ID]
            list.AddRange(BitConverter.GetBytes(this.UaCd).Reverse());
            //[登録状態]
            list.Add((byte)this.RegistStatus);

            // The parser dispatches by type, so writing GroupInfo before GroupRegistedInfo
            // round-trips either way.
            if (this.GroupInfo != null)
            {
                list.AddRange(this.GroupInfo.ToBytes());
            }
            if (this.GroupRegistedInfo != null)
            {
                list.AddRange(this.GroupRegistedInfo.ToBytes());
            }

            //00ヘッダ
            list.Add(0);

            return list.ToArray();
        }

        /// <summary>
        /// UA-CD
        /// </summary>
        public UInt16 UaCd
        {
            get;
            set;
        }
        /// <summary>
        /// 登録状態
        /// </summary>
        public RegistStatusCds RegistStatus
        {
            get;
            set;
        }
        public GroupInfoExt GroupInfo
        {
            get;
            set;
        }
        public GroupRegistedInfoExt GroupRegistedInfo
        {
            get;
            set;
        }
    }
}
