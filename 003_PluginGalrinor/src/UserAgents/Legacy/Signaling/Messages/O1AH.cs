/*
 * Request content carrying a type-length-value element list: the first two bytes are the UA code,
 * then each element has a type byte, a length byte that counts the whole element, and a value. The
 * list ends at a zero type byte or at the end of the data. The constructor decodes the elements
 * into properties, and ToBytes rebuilds the bytes from those properties rather than returning the
 * received bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages.Extensions;

namespace Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages
{
    /// <summary>
    /// 拒否解除情報要求通知信号データ
    /// </summary>
    public class O1AH : McMessageContent
    {
        #region コンストラクタ

        /// <summary>
        /// コンストラクタ - 初期値で初期化します。
        /// </summary>
        public O1AH() : base(new byte[0])
        {
            // The default constructor creates empty element objects, so both properties start
            // non-null.
            KengaiFukkiInfo = new KengaiFukkiExt();
            VersionInfo = new VersionExt();
        }

        /// <summary>
        /// コンストラクタ - 指定データで初期化します。
        /// </summary>
        public O1AH(byte[] data) : base(data)
        {
            // Set before parsing so that element types missing from the data still leave non-null
            // objects.
            KengaiFukkiInfo = new KengaiFukkiExt();
            VersionInfo = new VersionExt();
            if (data.Length < 2)
            {
                throw new FormatException();
            }
            UaCd = ArrayUtil.ToUInt16(data, 0, 2, true);
            var index = 2;
            byte addPos = 0;
            while (index < data.Length)
            {
                if (data[index] == 0) break;

                // A type byte with no length byte after it is malformed.
                if (index + 1 >= data.Length)
                {
                    throw new FormatException();
                }
                addPos = data[index + 1];
                // The length counts the type and length bytes themselves, so a value below 2 is
                // invalid; this also guarantees that index moves forward on each pass.
                if (addPos < 2)
                {
                    throw new FormatException();
                }
                if (index + 2 > data.Length)
                {
                    throw new FormatException();
                }
                // The value is the addPos − 2 bytes after the type and length pair, and unknown
                // types are skipped by their length. Example: 00 05 01 10 … gives UaCd 5 and a
                // 14-byte restoration value from index 4, with the next element at index 18.
                switch (data[index])
                {
                    case 0x01: //剣改復旧
                        KengaiFukkiInfo = new KengaiFukkiExt(ArrayUtil.GetRange(data, index + 2, addPos - 2));
                        break;

                    case 0x04: //バージョン情報
                        VersionInfo = new VersionExt(ArrayUtil.GetRange(data, index + 2, addPos - 2));
                        break;
                }
                index += addPos;
            }
        }

        #endregion
        public ushort UaCd { get; set; }

        /// <summary>
        /// 剣改復旧情報 要素
        /// </summary>
        /// <remarks>
        ///サーバー u1(0x01L:剣改復旧情報)、u1(0x10L:剣改復旧情報長)、
        /// v16(剣改復旧情報13バイト)
        /// </remarks>
        public KengaiFukkiExt KengaiFukkiInfo { get; private set; }

        /// <summary>
        /// バージョン情報 要素
        /// </summary>
        /// <remarks>
        /// サーバー u1(0x04L:バージョン情報)、u1(0x10L:バージョン情報長)、
        /// v16(バージョン情報14バイト）
        /// </remarks>
        public VersionExt VersionInfo { get; private set; }

        /// <summary>
        /// Writes the UA code high byte first, the restoration element when present, then the zero
        /// byte that the constructor treats as the end of the list.
        /// </summary>
        public override byte[] ToBytes()
        {
            var retDatas = new List<byte>();

            var uaCd = BitConverter.GetBytes(UaCd).Reverse().ToArray();
            retDatas.AddRange(uaCd);

            if (KengaiFukkiInfo != null)
            {
                var kengaiFukkiBytes = KengaiFukkiInfo.ToBytes();
                retDatas.AddRange(kengaiFukkiBytes);
            }

            retDatas.Add(0);

            return retDatas.ToArray();
        }
    }
}
