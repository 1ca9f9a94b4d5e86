/*
 * Converts between integers and packed BCD, where each byte holds two decimal digits with the high
 * nibble first and the most significant byte first in the array. ToInt and ToLong read digits from
 * left to right. Both ToBCD overloads go through one generic method that fills the array from its
 * right end.
 */
using System;

namespace Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages
{
    /// <summary>
    /// BCDコードユーティリティクラス
    /// </summary>
    static class BCDUtil
    {
        /// <summary>
        /// BCD配列をIntに変換
        /// </summary>
        /// <param name="bcd"></param>
        public static int ToInt(byte[] bcd) 
        {
            // Convert.ToInt32 throws OverflowException when the decoded value is beyond the int
            // range.
            return Convert.ToInt32(ToLong(bcd));
        }

        /// <summary>
        /// BCD配列をLongに変換
        /// </summary>
        /// <param name="bcd"></param>
        public static long ToLong(byte[] bcd)
        {
            long num = 0;
            foreach (var b in bcd)
            {
                // 上４ビットと下４ビット
                int unsigned1 = b >> 4;
                int unsigned2 = b & 0xf;

                // Each byte appends two decimal digits: for { 0x12, 0x34 }, num becomes 12 and
                // then 1234.
                num = num * 100 + unsigned1 * 10 + unsigned2;
            }
            return num;
        }

        /// <summary>
        /// intからBCDのbyte配列に変換
        /// </summary>
        public static byte[] ToBCD(int num, int byteCount)
        {
            return ToBCD<int>(num, byteCount);
        }

        /// <summary>
        /// longからBCDのbyte配列に変換
        /// </summary>
        public static byte[] ToBCD(long num, int byteCount)
        {
            return ToBCD<long>(num, byteCount);
        }

        /// <summary>
        /// 数値からBCDのbyte配列に変換
        /// </summary>
        private static byte[] ToBCD<T>(T num, int byteCount)
            where T : struct
        {
            long work = Convert.ToInt64(num);
            var ret = new byte[byteCount];

            // Fills from the last byte backwards, two digits per byte, so 1234 with byteCount 3
            // gives { 0x00, 0x12, 0x34 }. Digits beyond byteCount*2 are dropped.
            for (var i = 1; i <= byteCount; i++)
            {
                long calcValue = work % 100;
                long one = calcValue % 10;
                long ten = (calcValue - one) / 10;

                ret[byteCount - i] = Convert.ToByte((ten * 16) + one);
                work = (work - calcValue) / 100;
            }
            return ret;
        }
    }
}
