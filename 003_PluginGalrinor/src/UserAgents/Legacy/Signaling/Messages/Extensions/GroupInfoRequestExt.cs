/*
 * Request extension of type 0x01 with no payload. Both constructors ignore any content, and
 * GetContentBytes always returns an empty array.
 */
namespace Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages.Extensions
{
    /// <summary>
    /// グループ宛同報通信用附加情報要求拡張
    /// </summary>
    class GroupInfoRequestExt : Ext
    {
        public GroupInfoRequestExt()
            : base(0x01)
        {

        }

        public GroupInfoRequestExt(byte[] content)
            : base(0x01)
        {

        }

        protected override byte[] GetContentBytes()
        {
            return new byte[] { };
        }
    }
}
