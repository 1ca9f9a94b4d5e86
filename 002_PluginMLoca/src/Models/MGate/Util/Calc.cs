/*
 * Computes block check bytes by XOR-ing bytes together, either over a whole list or over a frame
 * minus its last two bytes.
 */
using System;
using System.Collections.Generic;
using System.Numerics;

namespace Plugin.MLoca.Models.MGate.Util
{
    public class Calc
    {
        private const int BccCalcEnd = 8;
        
        /// <summary>
        /// XOR of every byte, with 0 for null or empty input. For example, [0x01, 0x02, 0x04] gives
        /// 0x07.
        /// </summary>
        public static byte GetBcc(List<byte> list)
        {
            if (list == null || list.Count == 0) return 0;
            if (list.Count == 1) return list[0];
            byte num = list[0];
            for (int i = 1; i < list.Count; i++)
            {
                num = (byte)((uint)num ^ (uint)list[i]);
            }
            return num;
        }

        /// <summary>
        /// XORs indices 0 through size - 3, leaving out the last two bytes. For example, size 10
        /// covers bytes 0 to 7. Inputs shorter than 8 bytes give 0, and size must not exceed
        /// bytes.Length + 2.
        /// </summary>
        public static byte GetBcc(byte[] bytes, UInt16 size)
        {
            if (bytes == null || bytes.Length < 8)
            {
                return 0;
            }
            byte b = bytes[0];
            for (int i = 1; i < size - 2; i++)
            {
                b ^= bytes[i];
            }
            return b;
        }

    }
}
