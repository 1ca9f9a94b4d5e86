using System.Collections.Generic;
using System.Linq;
using System;

namespace Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages
{
    /// <summary>
    /// バイト配列操作クラス
    /// </summary>
    class ArrayUtil
    {
        /// <summary>
        /// バイト配列をUInt16に変換
        /// </summary>
        /// <param name="val">バイト配列</param>
        /// <param name="isBigEndian">ビックエンディアン</param>
        /// <returns></returns>
        public static UInt16 ToUInt16(byte[] val, bool isBigEndian)
        {
            // BitConverter reads in the machine's byte order. Reversing the array gives the
            // big-endian reading only on little-endian hosts. Only the first 2 bytes of the result
            // are read, so for an array longer than 2 bytes, the reversed array starts with the
            // last 2 bytes.
            if (isBigEndian)
                return BitConverter.ToUInt16(val.Reverse().ToArray(), 0);

            return BitConverter.ToUInt16(val, 0);
        }

        /// <summary>
        /// バイト配列をUInt16に変換
        /// </summary>
        /// <param name="val">バイト配列</param>
        /// <param name="idx">開始位置</param>
        /// <param name="size">長さ</param>
        /// <param name="isBigEndian">ビックエンディアン</param>
        /// <returns></returns>
        public static UInt16 ToUInt16(byte[] val, int idx, int size, bool isBigEndian)
        {
            // Only size bytes starting at idx are taken. Size should be 2 here, or 4 for the
            // UInt32 overloads, so that the reversed bytes are the ones read.
            if (isBigEndian)
                return BitConverter.ToUInt16(
                    GetRange(val, idx, size).Reverse().ToArray(), 0);

            return BitConverter.ToUInt16(ArrayUtil.GetRange(val, idx, size), 0);
        }

        /// <summary>
        /// バイト配列をUInt16に変換
        /// </summary>
        /// <param name="val">バイト配列</param>
        /// <param name="isBigEndian">ビックエンディアン</param>
        /// <returns></returns>
        public static UInt16 ToUInt16(List<byte> val, bool isBigEndian)
        {
            if (isBigEndian)
                return BitConverter.ToUInt16(val.ToArray().Reverse().ToArray(), 0);

            return BitConverter.ToUInt16(val.ToArray(), 0);
        }

        /// <summary>
        /// バイト配列をUInt16に変換
        /// </summary>
        /// <param name="val">バイト配列</param>
        /// <param name="idx">開始位置</param>
        /// <param name="size">長さ</param>
        /// <param name="isBigEndian">ビックエンディアン</param>
        /// <returns></returns>
        public static UInt16 ToUInt16(List<byte> val, int idx, int size, bool isBigEndian)
        {
            if (isBigEndian)
                return BitConverter.ToUInt16(GetRange(val, idx, size).Reverse().ToArray(), 0);

            return BitConverter.ToUInt16(GetRange(val, idx, size), 0);
        }

        /// <summary>
        /// バイト配列をUInt32に変換
        /// </summary>
        /// <param name="val">バイト配列</param>
        /// <param name="isBigEndian">ビックエンディアン</param>
        /// <returns></returns>
        public static UInt32 ToUInt32(byte[] val, bool isBigEndian)
        {
            // The same rule applies as for ToUInt16, with 4 bytes instead of 2. The array must
            // hold at least 4 bytes, or BitConverter throws.
            if (isBigEndian)
                return BitConverter.ToUInt32(val.Reverse().ToArray(), 0);

            return BitConverter.ToUInt32(val, 0);
        }

        /// <summary>
        /// バイト配列をUInt32に変換
        /// </summary>
        /// <param name="val">バイト配列</param>
        /// <param name="idx">開始位置</param>
        /// <param name="size">長さ</param>
        /// <param name="isBigEndian">ビックエンディアン</param>
        /// <returns></returns>
        public static UInt32 ToUInt32(byte[] val, int idx, int size, bool isBigEndian)
        {
            if (isBigEndian)
                return BitConverter.ToUInt32(
                    ArrayUtil.GetRange(val, idx, size).Reverse().ToArray(), 0);

            return BitConverter.ToUInt32(ArrayUtil.GetRange(val, idx, size), 0);
        }

        /// <summary>
        /// バイト配列をUInt32に変換
        /// </summary>
        /// <param name="val">バイト配列</param>
        /// <param name="isBigEndian">ビックエンディアン</param>
        /// <returns></returns>
        public static UInt32 ToUInt32(List<byte> val, bool isBigEndian)
        {
            if (isBigEndian)
                return BitConverter.ToUInt32(val.ToArray().Reverse().ToArray(), 0);

            return BitConverter.ToUInt32(val.ToArray(), 0);
        }

        /// <summary>
        /// バイト配列をUInt32に変換
        /// </summary>
        /// <param name="val">バイト配列</param>
        /// <param name="idx">開始位置</param>
        /// <param name="size">長さ</param>
        /// <param name="isBigEndian">ビックエンディアン</param>
        /// <returns></returns>
        public static UInt32 ToUInt32(List<byte> val, int idx, int size, bool isBigEndian)
        {
            if (isBigEndian)
                return BitConverter.ToUInt32(GetRange(val, idx, size).Reverse().ToArray(), 0);

            return BitConverter.ToUInt32(GetRange(val, idx, size), 0);
        }

        /// <summary>
        /// Listから置き換えた配列を取得
        /// </summary>
        /// <param name="src"></param>
        /// <param name="idx"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public static byte[] GetRange(List<byte> src, int idx, int size)
        {
            return src.GetRange(idx, size).ToArray();
        }

        /// <summary>
        /// 配列から取得
        /// </summary>
        /// <param name="src"></param>
        /// <param name="idx"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public static byte[] GetRange(byte[] src, int idx, int size)
        {
            // This copies the whole array into a list first. It throws ArgumentException if idx
            // plus size goes past the end of the array.
            return new List<byte>(src).GetRange(idx, size).ToArray();
        }

        /// <summary>
        /// 配列に置き換えた結果を取得
        /// </summary>
        /// <param name="src"></param>
        /// <param name="idx"></param>
        /// <param name="value"></param>
        public static void SetRange(List<byte> src, int idx, byte[] value)
        {
            // Overwrites the list in place starting at idx. It does not grow the list, so writing
            // past the end throws.
            for (int i = 0; i < value.Length; i++)
            {
                src[idx] = value[i];
                idx++;
            }
        }
    }
}
