/*
 * Base class for an EXT field, encoded as one ID byte, one size byte and the content bytes that a
 * subclass supplies through GetContentBytes. Size and ToBytes both call GetContentBytes, so the
 * content is rebuilt on every call.
 */
using System;
using System.Collections.Generic;

namespace Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages
{
    /// <summary>
    /// EXTフィールド
    /// </summary>
    public abstract class Ext
    {
        /// <summary>
        /// 終端フラグ
        /// </summary>
        public const byte END_FLG = 0;

        /// <summary>
        /// Extフィールドの全体サイズ(バイト数)。IDとSIZEの2バイト分が加算されている。
        /// </summary>
        internal int Size { get { return this.GetContentBytes().Length + /*ext-id*/1 + /*size*/1; } }

        /// <summary>
        /// 識別子フィールドと、オプションコンテンツフィールドのバイト配列を返します。
        /// </summary>
        protected abstract byte[] GetContentBytes();

        ///<summary>
        /// 機能を識別するフィールド
        /// </summary>
        internal byte ID { get; private set; }

        public Ext(byte id)
        {
            this.ID = id;
        }

        /// <summary>
        /// 電文の内容をバイト配列で返します。
        /// </summary>
        /// <returns>IDフィールド、サイズフィールド、オプションコンテンツの
        /// バイト配列を統合したbyte配列</returns>
        internal byte[] ToBytes()
        {
            var contentBytes = this.GetContentBytes();
            List<byte> buf = new List<byte>();

            buf.Add(this.ID);
            // The size byte counts itself and the ID byte, so 3 content bytes give 5.
            // Convert.ToByte throws when there are more than 253 content bytes.
            buf.Add(Convert.ToByte(contentBytes.Length + 2));
            buf.AddRange(contentBytes);

            return buf.ToArray();
        }
    }
}
