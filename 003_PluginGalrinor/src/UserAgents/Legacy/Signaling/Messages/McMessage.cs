/*
 * Frames and parses serial signaling messages. McMessage holds an eight-byte header and trailer
 * template plus a separate McMessageContent. Its ToBytes splices the content between the first six
 * template bytes and the last two, then fills in the length byte and an XOR check byte.
 * McMessageParser.Parse works the other way on a receive buffer: it checks the length and the
 * check byte, cuts out the content, and picks a content subclass by command byte and, for some
 * commands, by content length. McMessageContent is a growable byte list that the subclasses read
 * and write at fixed offsets.
 */
using System;
using System.Collections.Generic;

namespace Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages
{
    /// <summary>
    /// デジタルメタルコミュニケータシグナリング制御メッセージ
    /// </summary>
    public class McMessage
    {
        /// <summary>
        /// メッセージデータ
        /// </summary>
        private List<byte> Data { get; set; }

        /// <summary>
        /// 指令
        /// </summary>
        public byte Command
        {
            // Byte 4 of the template holds the command; Parse reads the command from the same
            // offset of a received frame.
            get { return Data[4]; }
            private set { Data[4] = value; }
        }

        /// <summary>
        /// 送信回数
        /// </summary>
        public int SendCount
        {
            // Only the low three bits of byte 3 hold the count, so it reads 0 to 7.
            get { return Data[3] & 7; }
            set
            {
                if (value > 7) throw new ArgumentOutOfRangeException();
                // The upper five bits of byte 3 are kept. Example: byte 0xA5 with value 3 becomes
                // 0xA0 | 0x03 = 0xA3.
                Data[3] = (byte)(Data[3] & 0xF8 | (byte)value);
            }
        }

        /// <summary>
        /// 呼び出しUA種別
        /// </summary>
        public UATypes UAType
        {
            // Byte 5 carries the UA type and is cast straight to and from the enum.
            get { return (UATypes)Data[5]; }
            private set { Data[5] = (byte)value; }
        }
        /// <summary>
        /// コンテント
        /// </summary>
        public McMessageContent Content { get; private set; }

        /// <summary>
        /// コンストラクタ - 指定データで初期化します。
        /// </summary>
        public McMessage(byte command, UATypes uaType, McMessageContent content)
        {
            // The template holds the start bytes 0x01 0x02, then length, count, command, UA type,
            // check byte and end byte 0x03; the content is not stored here but spliced in by
            // ToBytes.
            Data = new List<byte>();
            Data.Add(0x1);
            Data.Add(0x2);
            Data.Add(0x0); //可変長
            Data.Add(0x0); //回数+送信先
            Data.Add(0x0);  //指令
            Data.Add(0x0);  //UA種別
            Data.Add(0x0); //BCC
            Data.Add(0x3); //FOOTER

            // These setters write into bytes 4 and 5, so the template list must be filled first.
            Command = command;
            Content = content;
            UAType = uaType;
        }

        /// <summary>
        /// ID
        /// </summary>
        public System.Guid ID = System.Guid.NewGuid();

        /// <summary>
        /// データを送信用に変換
        /// </summary>
        public byte[] ToBytes()
        {
            // Content.ToBytes runs on every call, so subclasses that rebuild their bytes from
            // properties are serialized in their current state.
            var contentBytes = Content.ToBytes();
            // Header bytes 0 to 5 come first, then the content, then the check byte and end byte
            // taken from the template's last two entries.
            var ret = new List<byte>(Data.GetRange(0, 6));
            ret.AddRange(contentBytes);
            ret.AddRange(Data.GetRange(Data.Count - 2, 2));
            // The length byte counts the whole frame, framing included, and the cast keeps only
            // the low eight bits; with empty content the frame is 8 bytes long.
            ret[2] = (byte)ret.Count;

            var checkSumPos = ret.Count - 2;
            // The check byte starts as byte 0 and is XORed with every later byte up to but not
            // including itself, so the length byte must be written before this.
            ret[checkSumPos] = ret[0];

            // Example: frame 01 02 08 00 10 00 ?? 03 gives 01^02^08^00^10^00 = 0x1B in the check
            // position.
            for (int i = 1; i < checkSumPos; i++)
            {
                ret[checkSumPos] ^= ret[i];
            }
            return ret.ToArray();
        }
    }

    /// <summary>
    /// //デジタルメタルコミュニケータシグナリング制御メッセージ・コンテント
    /// </summary>
    public class McMessageContent
    {
        /// <summary>
        /// データ
        /// </summary>
        /// <remarks>
        /// データ領域にあたる部分のみを格納する。
        /// </remarks>
        private List<byte> Data { get; set; }

        /// <summary>
        /// コンストラクタ - 指定データで初期化します。
        /// </summary>
        public McMessageContent(byte[] data)
        {
            // The list constructor copies the array, so later field edits do not change the
            // caller's array.
            Data = new List<byte>(data);
        }

        /// <summary>
        /// フィールドを追加します
        /// </summary>
        public void AddField(byte[] data)
        {
            // Always appends at the end, whatever the current layout; subclasses use it to grow
            // variable-length tails.
            Data.AddRange(data);
        }

        /// <summary>
        /// フィールドを削除します
        /// </summary>
        public void RemoveRangeField(int index, int count)
        {
            // List.RemoveRange throws when index plus count passes the end.
            Data.RemoveRange(index, count);
        }

        /// <summary>
        /// フィールドを取得します(1byte)
        /// </summary>
        public byte GetField(int idx)
        {
            return Data[idx];
        }

        /// <summary>
        /// フィールドを取得します(複数byte)
        /// </summary>
        public byte[] GetField(int idx, int size)
        {
            // Returns a new array; GetRange throws ArgumentException when the range passes the end
            // of the content.
            return Data.GetRange(idx, size).ToArray();
        }

        /// <summary>
        /// フィールドをセットします(1byte)
        /// </summary>
        public void SetField(int idx, byte value)
        {
            Data[idx] = value;
        }

        /// <summary>
        /// フィールドをセットします(複数byte)
        /// </summary>
        public void SetField(int idx, byte[] value)
        {
            // Overwrites in place starting at idx and never grows the list, so every target index
            // must already exist.
            for (var i = 0; i < value.Length; i++)
            {
                Data[idx] = value[i];
                idx++;
            }
        }
        /// <summary>
        /// Byte型配列に変換します。
        /// </summary>
        public virtual byte[] ToBytes()
        {
            // Returns a copy of the stored bytes; subclasses that keep parsed values in properties
            // override this to rebuild the bytes.
            return Data.ToArray();
        }
    }

    /// <summary>
    /// デジタルメタルコミュニケータシグナリング制御メッセージ解析クラス
    /// </summary>
    public class McMessageParser
    {
        /// <summary>
        /// Byte配列からデジタルメタルコミュニケータシグナリング制御メッセージに変換します。
        /// </summary>
        /// <exception cref="System.FormatException"></exception>
        public static McMessage Parse(byte[] data, int dataSize, out int parseSize)
        {
            // On the early returns below parseSize stays 0, telling the caller that nothing was
            // consumed and more bytes are needed.
            parseSize = 0;

            // Fewer than seven buffered bytes are too few to judge a frame yet.
            if (dataSize < 7)
                return null;

            var messageSize = data[2];
            // A length byte larger than the buffered size means the frame has not fully arrived.
            if (messageSize > dataSize)
                return null;

            //デバイスからの受信データに0値が含まれている場合、ここで終了
            if (messageSize == 0)
            {
                // A zero length byte marks the whole buffer as consumed, so the caller discards
                // it.
                parseSize = dataSize;
                return null;
            }

            // A length below 8 cannot hold the eight framing bytes, so it is reported as a format
            // error rather than waited on.
            if (messageSize < 8)
                throw new System.FormatException("データ長エラー");

            var bcc = data[0];
            // Recomputes the check byte the same way ToBytes writes it: XOR of bytes 0 through
            // messageSize − 3, compared with byte messageSize − 2.
            for (var idx = 1; idx < messageSize - 2; idx++)
            {
                bcc ^= data[idx];
            }
            if (data[messageSize - 2] != bcc)
                throw new System.FormatException("BCCエラー");

            // From here on the frame counts as consumed, even if no content type matches and null
            // is returned.
            parseSize = messageSize;

            var command = data[4];
            var uaType = data[5];
            // The eight framing bytes are stripped. A length below 8 has already been rejected
            // above.
            var content = new byte[messageSize - 8];
            // Content starts after the six header bytes and stops before the check byte and end
            // byte.
            System.Array.Copy(data, 6, content, 0, content.Length);

            McMessageContent retContent = null;
            // The command byte selects the content type; for 0x25, 0x94 and 0x95 the content
            // length also selects between formats.
            switch (command)
            {
                case 0x10:  //送受信確認通知
                    retContent = new O10H(content);
                    break;

                case 0x25:  //VoIPポート番号通知信号
                    // Example: a 2-byte content becomes O25H; content of any other length becomes
                    // O25H_E.
                    if (content.Length == 2)
                    {
                        retContent = new O25H(content);
                    }
                    else
                    {
                        retContent = new O25H_E(content);
                    }
                    break;

                case 0x26:  // ログイン確認開始通知
                    retContent = new O26H(content);
                    break;

                case 0x30:  // チャンネル帯電界測定信号
                    retContent = new O30H(content);
                    break;

                case 0x94:  // VoIP待受IP・PORT通知信号
                    // Content lengths other than 32 or at least 38 leave retContent null, so the
                    // frame is consumed but no message is returned.
                    if (content.Length == 32)
                    {
                        retContent = new O95H_v2(command, content);
                    }
                    else if (content.Length >= 38)
                    {
                        retContent = new O95H_v2_E(command, content);
                    }
                    break;

                case 0x95:  // 通話設定要求通知信号
                    // Only lengths 3, 13, 24 or at least 30 are accepted; the O95H_v2 types shared
                    // with 0x94 expect 8 fewer bytes here and are told the command.
                    if (content.Length == 3)
                    {
                        retContent = new O95H_X(content);
                    }
                    else if (content.Length == 13)
                    {
                        retContent = new O95H(content);
                    }
                    else if (content.Length == 24)
                    {
                        retContent = new O95H_v2(command, content);
                    }
                    else if (content.Length >= 30)
                    {
                        retContent = new O95H_v2_E(command, content);
                    }
                    break;

                case 0x96:  //IP変更用のログインイベント
                    retContent = new O96H(content);
                    break;

                // The O1AH and O1BH constructors throw FormatException on a malformed element
                // list, and the exception passes out of Parse.
                case 0x1A:  //Syn openサーバ接続要求通知
                    retContent = new O1AH(content);
                    break;

                case 0x9A: //Syn openサーバ接続要求通知 新フォーマット
                    retContent = new O9AH(content);
                    break;

                case 0x1B:  //グループ情報要求通知信号
                    retContent = new O1BH(content);
                    break;

                case 0x9B: //グループ情報要求通知信号 新フォーマット
                    retContent = new O9BH(content);
                    break;

                case 0x9C: //拒否情報要求通知信号 新フォーマット
                    retContent = new O9CH(content);
                    break;

                // Unknown commands return null, but parseSize already covers the frame so the
                // caller can move past it.
                default:
                    return null;
            }
            if (retContent == null)
                return null;

            // Only command, UA type and content go into the new message; its byte 3, including
            // SendCount, starts again at zero.
            return new McMessage(command, (UATypes)uaType, retContent);
        }
    }
}
