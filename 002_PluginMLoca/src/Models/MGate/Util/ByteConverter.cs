/*
 * Converts between numbers or strings and byte sequences. Multi-byte numbers are read and written
 * with the most significant byte first by reversing BitConverter output, which holds on a
 * little-endian host. Strings use Shift_JIS.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Plugin.MLoca.Models.MGate.Util
{
    public class ByteConverter
    {
        /// <summary>
        /// b1 is the high byte: ToUShort(0x12, 0x34) gives 0x1234.
        /// </summary>
        public static UInt16 ToUShort(byte b1, byte b2)
        {
            return BitConverter.ToUInt16(new byte[] { b2, b1 }, 0);
        }

        public static UInt32 ToUInt32(byte[] b)
        {
            // Reverses the whole array and reads its first four bytes, so only a four-byte input
            // maps cleanly to big-endian order.
            b = b.Reverse().ToArray();
            return BitConverter.ToUInt32(b, 0);
        }

        public static string ToString(byte[] data)
        {
            return Encoding.GetEncoding("Shift_JIS").GetString(data, 0, data.Length);
        }

        public static IEnumerable<byte> ToBytes(UInt16 s)
        {
            return BitConverter.GetBytes(s).Reverse();
        }
        
        public static IEnumerable<byte> ToBytes(UInt32 s)
        {
            return BitConverter.GetBytes(s).Reverse();
        }

        /// <summary>
        /// Null or empty input gives an empty sequence instead of throwing.
        /// </summary>
        public static IEnumerable<byte> ToBytes(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return new byte[0];
            }
            return Encoding.GetEncoding("Shift_JIS").GetBytes(s);
        }
    }
}
