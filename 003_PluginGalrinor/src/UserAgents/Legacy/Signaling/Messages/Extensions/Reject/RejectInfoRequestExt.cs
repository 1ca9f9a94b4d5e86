/*
 * Request extension of type 0x1 with an empty payload. The byte[] constructor ignores its
 * argument, so a parsed instance and a new one are identical.
 */
namespace Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages.Extensions.Reject
{
    /// <summary>
    /// 91・92番電文に埋め込む拡張情報要求拡張
    /// </summary>
    class RejectInfoRequestExt : Ext
    {
        public RejectInfoRequestExt()
            : base(0x1)
        {
        }

        public RejectInfoRequestExt(byte[] content)
            : base(0x1)
        {
        }

        protected override byte[] GetContentBytes()
        {
            return new byte[] { };
        }
    }
}
