/*
 * Keeps an 8-byte payload of type 0x01 as a mutable byte list and exposes fixed offsets as
 * properties. Bytes 0–2 and 3–5 hold two 3-byte values, high byte first, and bytes 6 and 7 are
 * single-byte values. Setters edit the list in place and GetContentBytes returns a copy, so
 * properties can be set in any order before serializing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages.Extensions
{
    /// <summary>
    /// 警戒ユーザ－から警戒センターへの位置情報
    /// </summary>
    public class KengaiFukkiExt : Ext
    {
        private List<byte> _content;

        public KengaiFukkiExt() : base(0x01)
        {
            // A new instance starts as eight zero bytes, so every property reads 0 until it is
            // set.
            this._content = new List<byte>(new byte[8]);
        }

        public KengaiFukkiExt(byte[] content) : base(0x01)
        {
            // Received bytes are taken as-is with no length check; reading or writing a property
            // whose offset lies past the end throws.
            this._content = new List<byte>(content);
        }

        protected override byte[] GetContentBytes()
        {
            return this._content.ToArray();
        }

        /// <summary>
        /// 緯度
        /// </summary>
        public UInt32 Latitude
        {
            get
            {
                // Bytes are passed to BitConverter in reverse order with a zero high byte, so
                // content[0] is the most significant byte on a little-endian host; bytes 12 34 56
                // read as 0x123456.
                return BitConverter.ToUInt32(new byte[]{
                    this._content[2], this._content[1], this._content[0],0
                },0);
            }
            set
            {
                // Only the low three bytes of value are kept, written most significant first; any
                // bits above 0x00FFFFFF are dropped.
                var buf = BitConverter.GetBytes(value);
                this._content[0] = buf[2];
                this._content[1] = buf[1];
                this._content[2] = buf[0];
            }
        }

        /// <summary>
        /// 経度
        /// </summary>
        public UInt32 Longitude
        {
            get
            {
                // Uses the same 3-byte, high-byte-first decoding as Latitude, on bytes 3 to 5.
                return BitConverter.ToUInt32(new byte[]{
                    this._content[5], this._content[4], this._content[3],0
                },0);
            }
            set
            {
                var buf = BitConverter.GetBytes(value);
                this._content[3] = buf[2];
                this._content[4] = buf[1];
                this._content[5] = buf[0];
            }
        }

        /// <summary>
        /// 速度
        /// </summary>
        public byte Speed
        {
            get
            {
                return this._content[6];
            }
            set
            {
                this._content[6] = value;
            }
        }

        /// <summary>
        /// 方角
        /// </summary>
        public byte Direction
        {
            get
            {
                return this._content[7];
            }
            set
            {
                this._content[7] = value;
            }
        }
    }
}
