/*
 * Wraps the relay-server info body, command 148 or 149, over McMessageContent's byte buffer. A
 * fixed 24-byte base block is followed by optional sections whose offsets are kept in PstnStartIdx
 * and CryptStartIdx, with -1 meaning absent. An 8-byte PSTN block appears only with command 148,
 * and a variable crypt block may follow it, carrying a vector, a key, a relay endpoint and a
 * speech flag. Create sizes a zeroed buffer for the chosen sections, while the byte[] constructor
 * derives the offsets from command and length. Every section property returns a neutral value, or
 * ignores writes, when its offset is absent.
 */
using Plugin.Galrinor.Net;
using System;
using System.Linq;

namespace Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages
{
    /// <summary>
    /// V2のリレーサーバー情報通知。
    /// O95H（v10）,O95H_X（v20）の後継。
    /// 内線情報取得応答に情報を乗せて送信する。
    /// バイナリをそのまま渡して変換するコンストラクタと、
    /// 指定したバイナリの長さ分配列を用意するコンストラクタがあります。
    /// </summary>
    class O95H_v2 : O95H
    {
        /// <summary>
        /// Size of the fixed base block. Subclasses pass a larger base length to Create, as
        /// O95H_v2_E does.
        /// </summary>
        protected const int BASE_INFO_LENGTH = 24;
        protected const int PSTN_INFO_LENGTH = 8;
        /// <summary>
        /// With every length zero, the crypt block is the type byte, the vector, key and relay
        /// length bytes, and the speech flag: five bytes.
        /// </summary>
        protected const int CRYPT_INFO_MIN_LENGTH = 5;

        /// <summary>
        /// Both offsets start at -1, and the &lt;= 0 guards in the section properties treat that as
        /// absent.
        /// </summary>
        protected int PstnStartIdx = -1;
        protected int CryptStartIdx = -1;
        /// <summary>
        /// Example: Create(true, true) gives command 148, a 37-byte buffer, PSTN at 24 and crypt at
        /// 32.
        /// </summary>
        public static O95H_v2 Create(bool use050, bool useCrypt = false)
        {
            return Create<O95H_v2>(BASE_INFO_LENGTH, use050, useCrypt);
        }
        /// <summary>
        /// Generic so subclasses can reuse the sizing logic. Activator.CreateInstance needs T to
        /// have a public (byte, byte[]) constructor.
        /// </summary>
        protected static T Create<T>(int baseInfoLength, bool use050, bool useCrypt = false)
            where T : O95H_v2
        {
            if (use050)
            {
                T info;
                if (useCrypt == false)
                {
                    //pstn
                    info = (T)Activator.CreateInstance(
                        typeof(T),
                        new object[] { (byte)148, new byte[baseInfoLength + PSTN_INFO_LENGTH] }
                    );
                    // Offsets are assigned after construction so they follow baseInfoLength rather
                    // than whatever T's constructor derived from the zeroed buffer.
                    info.PstnStartIdx = baseInfoLength;
                    info.CryptStartIdx = -1;
                }
                else
                {
                    //pstn and crypt
                    info = (T)Activator.CreateInstance(
                        typeof(T),
                        new object[] { (byte)148, new byte[baseInfoLength + PSTN_INFO_LENGTH + CRYPT_INFO_MIN_LENGTH] }
                    );
                    info.PstnStartIdx = baseInfoLength;
                    info.CryptStartIdx = info.PstnStartIdx + PSTN_INFO_LENGTH;
                }
                return info;
            }
            // Without 050 the command is 149 and there is no PSTN block; a requested crypt block
            // starts right after the base block.
            if (useCrypt)
            {
                //crypt
                T info = (T)Activator.CreateInstance(
                    typeof(T),
                    new object[] { (byte)149, new byte[baseInfoLength + CRYPT_INFO_MIN_LENGTH] }
                );
                info.PstnStartIdx = -1;
                info.CryptStartIdx = baseInfoLength;
                return info;
            }
            // Neither section is requested: command 149 with a bare base block, so the constructor
            // leaves both offsets at -1.
            return (T)Activator.CreateInstance(typeof(T),
                new object[] { (byte)149, new byte[baseInfoLength] });
        }

        public O95H_v2(byte command, byte[] data)
            : base(data)
        {
            Command = command;

            // For any command other than 148, bytes beyond the base block are taken as the crypt
            // block; a 29-byte 149 body has crypt at 24.
            if (Command != 148)
            {
                if (data.Length > BASE_INFO_LENGTH)
                {
                    CryptStartIdx = BASE_INFO_LENGTH;
                }
            }
            // Command 148 always sets PSTN at 24, whatever the data length. Crypt is recognised
            // only when the data is longer than 32 bytes.
            if (Command == 148)
            {
                PstnStartIdx = BASE_INFO_LENGTH;
                if (data.Length > PstnStartIdx + PSTN_INFO_LENGTH)
                {
                    CryptStartIdx = PstnStartIdx + PSTN_INFO_LENGTH;
                }
            }
        }

        /// <summary>
        /// Command is not assigned here and both offsets stay -1, so every section property returns
        /// its neutral value.
        /// </summary>
        public O95H_v2()
            : base(new byte[BASE_INFO_LENGTH])
        {
        }

        public bool Use050 { get { return Command == 148; } }

        /// <summary>
        /// 一定間隔で送る通信間隔（ms）。30～200msの範囲外はArgumentExceptionとなる。
        /// </summary>
        public byte BlockSize
        {
            // Stored in units of 10. The setter accepts 30 to 200 and truncates, so 45 stores 4
            // and reads back as 40.
            get { return (byte)(GetField(13) * 10); }
            set
            {
                if (value < 30 || value > 200)
                {
                    throw new ArgumentException();
                }
                SetField(13, (byte)(value / 10));
            }
        }
        public byte ManobiCount
        {
            // Raw byte at offset 14, with no scaling.
            get { return GetField(14); }
            set { SetField(14, value); }
        }
        public int ManobiMaxSize
        {
            // Stored in units of 100; 1550 stores 15 and reads back as 1500.
            get { return GetField(15) * 100; }
            set { SetField(15, (byte)(value / 100)); }
        }
        public int DummySize
        {
            // Stored in units of 10, truncated on write.
            get { return GetField(16) * 10; }
            set { SetField(16, (byte)(value / 10)); }
        }
        public int DummySpan
        {
            // Stored in units of 10; 125 stores 12 and reads back as 120.
            get { return GetField(17) * 10; }
            set { SetField(17, (byte)(value / 10)); }
        }
        public int TsuuwachuDummySpan
        {
            // Stored in units of 1000; 2500 stores 2 and reads back as 2000.
            get { return GetField(18) * 1000; }
            set { SetField(18, (byte)(value / 1000)); }
        }
        public int AudioBufferSize1
        {
            // AudioBufferSize1 to AudioBufferSize3 occupy bytes 19 to 21, each in units of 100.
            get { return GetField(19) * 100; }
            set { SetField(19, (byte)(value / 100)); }
        }
        public int AudioBufferSize2
        {
            get { return GetField(20) * 100; }
            set { SetField(20, (byte)(value / 100)); }
        }
        public int AudioBufferSize3
        {
            get { return GetField(21) * 100; }
            set { SetField(21, (byte)(value / 100)); }
        }
        public bool UsePriority
        {
            // Only bit 0 of byte 22 is used. The setter keeps bits 1–7 unchanged.
            get { return (GetField(22) & 0x01) == 1; }
            set
            {
                var bit = (byte)((value == true) ? 1 : 0);
                SetField(22, (byte)((GetField(22) & 0xfe) | bit));
            }
        }
        public int GroupCd
        {
            get { return GetField(23); }
            // The cast keeps only the low 8 bits of value.
            set { SetField(23, (byte)value); }
        }

        public byte CallRingTimeout
        {
            get
            {
                // PSTN byte 0 packs CallRingTimeout in bits 1–7 and IsIncomingRequest in bit 0,
                // and each setter preserves the other.
                if (PstnStartIdx <= 0)
                {
                    return 0;
                }
                return (byte)(GetField(PstnStartIdx) >> 1);
            }
            set
            {
                if (PstnStartIdx <= 0)
                {
                    return;
                }
                // Shifting left loses bit 7 of value, so timeouts from 0 to 127 round-trip; 30
                // with an incoming request stores 0x3D.
                SetField(PstnStartIdx, (byte)((GetField(PstnStartIdx) & 1) | (value << 1)));
            }
        }

        public bool IsIncomingRequest
        {
            get
            {
                if (PstnStartIdx <= 0)
                {
                    return false;
                }
                return (GetField(PstnStartIdx) & 1) == 1;
            }
            set
            {
                if (PstnStartIdx <= 0)
                {
                    return;
                }
                byte bit = 0;
                if (value == true)
                {
                    bit = 1;
                }
                SetField(PstnStartIdx, (byte)((GetField(PstnStartIdx) & 0xfe) | bit));
            }
        }

        public byte TelNoSize
        {
            get
            {
                if (PstnStartIdx <= 0)
                {
                    return 0;
                }
                // PSTN byte 1 holds the number of digits in TelNo.
                return GetField(PstnStartIdx + 1, 1).First();
            }
            set
            {
                if (PstnStartIdx <= 0)
                {
                    return;
                }
                SetField(PstnStartIdx + 1, value);
            }
        }

        public string TelNo
        {
            get
            {
                if (PstnStartIdx <= 0)
                {
                    return string.Empty;
                }

                // The six bytes become 12 hex digits, and the last TelNoSize digits are returned,
                // so the number is read as right-aligned. Example: 00 00 00 12 34 56 with size 6
                // gives "123456".
                var str = BitConverter.ToString(GetField(PstnStartIdx + 2, 6)).Replace("-", string.Empty);
                return str.Substring(str.Length - TelNoSize, TelNoSize);
            }
            set
            {
                if (PstnStartIdx <= 0)
                {
                    return;
                }

                // Convert.ToInt64 requires decimal digits. TelNoSize is set from the string length
                // rather than the numeric value, so a leading zero such as in "03…" is still
                // counted.
                Int64 i = 0;
                if (!string.IsNullOrEmpty(value)) { i = Convert.ToInt64(value); }
                TelNoSize = Convert.ToByte(value.Length);
                SetField(PstnStartIdx + 2, BCDUtil.ToBCD(i, 6));
            }
        }

        public byte CryptType
        {
            get
            {
                // Crypt byte 0 holds the type.
                if (CryptStartIdx <= 0)
                {
                    return 0;
                }
                return GetField(CryptStartIdx);
            }
            set
            {
                if (CryptStartIdx <= 0)
                {
                    return;
                }
                SetField(CryptStartIdx, value);
            }
        }

        public byte CryptVectorLength
        {
            get
            {
                if (CryptStartIdx <= 0)
                {
                    return 0;
                }
                // Crypt byte 1 holds the vector length, and the vector starts at offset +2.
                return GetField(CryptStartIdx + 1);
            }
        }

        public byte[] CryptVector
        {
            get
            {
                if (CryptStartIdx <= 0)
                {
                    return new byte[0];
                }
                return GetField(CryptStartIdx + 2, CryptVectorLength);
            }
        }

        public byte CryptKeyLength
        {
            get
            {
                if (CryptStartIdx <= 0)
                {
                    return 0;
                }
                var vectorLength = CryptVectorLength;
                // The key length byte directly follows the vector. Convert.ToByte throws
                // OverflowException if the offset exceeds 255.
                var idx = Convert.ToByte(CryptStartIdx + 2 + vectorLength);
                return GetField(idx);
            }
        }

        public byte[] CryptKey
        {
            get
            {
                if (CryptStartIdx <= 0)
                {
                    return new byte[0];
                }
                var vectorLength = CryptVectorLength;
                var idx = Convert.ToByte(CryptStartIdx + 2 + vectorLength);
                return GetField(idx + 1, CryptKeyLength);
            }
        }

        public byte GgwTransRelayServerLength
        {
            get
            {
                if (CryptStartIdx <= 0)
                {
                    return 0;
                }
                var vectorLength = CryptVectorLength;
                var keyLength = CryptKeyLength;
                // The relay length byte follows the key at +3 + vector length + key length.
                var idx = Convert.ToByte(CryptStartIdx + 3 + vectorLength + keyLength);
                return GetField(idx);
            }
        }

        public byte[] GgwTransRelayServerBinary
        {
            get
            {
                if (CryptStartIdx <= 0)
                {
                    return new byte[0];
                }
                var vectorLength = CryptVectorLength;
                var keyLength = CryptKeyLength;
                var idx = Convert.ToByte(CryptStartIdx + 3 + vectorLength + keyLength);
                // Reads length + 2 bytes: the address followed by a two-byte port. An IPv4 length
                // of 4 gives 6 bytes.
                return GetField(idx + 1, GgwTransRelayServerLength + 2);
            }
        }

        public IPEndPoint GgwTransRelayServer
        {
            get
            {
                if (CryptStartIdx <= 0)
                {
                    return null;
                }
                var bytes = GgwTransRelayServerBinary;

                // Only the 6-byte IPv4 form is accepted; a relay length of 0 yields 2 bytes and
                // throws NotSupportedException.
                if (bytes.Length != 6)
                {
                    throw new NotSupportedException("現在はIPv4のみのサポートです");
                }

                var ip = bytes[0].ToString() + "." + bytes[1].ToString() + "."
                    + bytes[2].ToString() + "." + bytes[3].ToString();

                // The port is stored high byte first.
                var port = BitConverter.ToUInt16(new byte[] { bytes[5], bytes[4] }, 0);

                return new IPEndPoint(ip, port);
            }
        }

        public bool IsSpeechToTextEnabled
        {
            get
            {
                if (CryptStartIdx <= 0)
                {
                    return false;
                }

                var vectorLength = CryptVectorLength;
                var keyLength = CryptKeyLength;
                var relayServerLength = GgwTransRelayServerLength;
                // The flag follows the relay length byte, or, when a relay is present, its address
                // and 2-byte port. Example: crypt at 32 with vector 16, key 16 and relay 4 puts
                // the relay length at 67, the endpoint at 68–73 and the flag at 74.
                var idx = Convert.ToByte(CryptStartIdx + 3 + vectorLength + keyLength + relayServerLength + 1);
                if (relayServerLength > 0)
                {
                    idx = Convert.ToByte(idx + 2);
                }

                // A body that ends before the flag reads as false instead of throwing.
                if (ToBytes().Length <= idx)
                {
                    return false;
                }
                return GetField(idx) == 1;
            }
            set
            {
                if (CryptStartIdx <= 0)
                {
                    return;
                }

                var vectorLength = CryptVectorLength;
                var keyLength = CryptKeyLength;
                var relayServerLength = GgwTransRelayServerLength;
                // The setter computes the same offset as the getter, so the buffer must already
                // extend to it.
                var idx = Convert.ToByte(CryptStartIdx + 3 + vectorLength + keyLength + relayServerLength + 1);
                if (relayServerLength > 0)
                {
                    idx = Convert.ToByte(idx + 2);
                }
                SetField(idx, (byte)(value ? 1 : 0));
            }
        }
    }
}
