/*
 * Request message, framed like Notify. Its payload is a version byte, a priority byte and the
 * body. The public constructor sets version to DEFAULT_FORMAT_VERSION, priority to low and step ID
 * 0. The internal one takes every field from its arguments.
 */
using System.Collections.Generic;

namespace Plugin.MLoca.Models.MGate
{
    /// <summary>
    /// 作为EpicGateway中的要求型报文，默认属性，Version = 1,PRIORITY.PRIORITY_LOW
    /// </summary>
    internal class Request : BaseMessage
    {
        /// <summary>
        /// 创建新请求
        /// </summary>
        /// <param name="funcID">功能ID</param>
        public Request(byte funcID)
            : base(funcID, MSG_TYPE.REQUEST)
        {
            Priority = PRIORITY.PRIORITY_LOW;
            Version = Constant.DEFAULT_FORMAT_VERSION;
        }

        internal Request(byte funcID, ushort procID, byte version, PRIORITY priority, byte[] body)
            : base(funcID, MSG_TYPE.REQUEST, procID, body)
        {
            Priority = priority;
            Version = version;
        }

        /// <summary>
        /// 优先级
        /// </summary>
        public PRIORITY Priority { get; set; }
        /// <summary>
        /// 版本号(优先为默认值)
        /// </summary>
        public byte Version { get; set; }
        /// <summary>
        /// 有效时间(仅限前台时间)
        /// </summary>
        public int TimeoutMs { get; set; }

        /// <summary>
        /// TimeoutMs is not written into the bytes. Only version, priority and body go into the
        /// child ahead of BaseMessage framing. For example, a null Body gives a 2-byte child and a
        /// 12-byte frame.
        /// </summary>
        public override byte[] ToBytes()
        {
            var child = new List<byte>();
            child.Add(Version);
            child.Add((byte)Priority);
            if (this.Body != null) child.AddRange(this.Body);

            return this.ToBytes(child.ToArray());
        }
    }
}
