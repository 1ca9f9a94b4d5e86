/*
 * Type-0x04 extension whose payload is read and written through Version. A new instance holds one
 * zero byte. A parsed payload is kept whole, but only its first byte is exposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages.Extensions
{
    /// <summary>
    /// バージョン情報通知拡張情報
    /// </summary>
    public class VersionExt : Ext
    {
        private List<byte> _content;

        public VersionExt()
            : base(0x04)
        {
            this._content = new List<byte>(new byte[1]);
        }

        public VersionExt(byte[] content)
            : base(0x04)
        {
            // An empty received payload makes Version throw on access.
            this._content = new List<byte>(content);
        }

        protected override byte[] GetContentBytes()
        {
            return this._content.ToArray();
        }

        /// <summary>
        /// バージョン
        /// </summary>
        public byte Version
        {
            get
            {
                return this._content[0];
            }
            set
            {
                this._content[0] = value;
            }
        }
    }
}
