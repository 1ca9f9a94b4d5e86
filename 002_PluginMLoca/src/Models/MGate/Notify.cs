/*
 * Notification message. Its payload is a version byte, a priority byte and then the body, which
 * BaseMessage frames. The public constructor sets version to DEFAULT_FORMAT_VERSION, priority to
 * low and leaves the step ID at 0. The internal one takes every field from its arguments.
 */
using System.Collections.Generic;

namespace Plugin.MLoca.Models.MGate
{
    /// <summary>
    /// 通知型报文,默认属性，Version = 1,PRIORITY.PRIORITY_LOW
    /// </summary>
    internal class Notify : BaseMessage
    {
        /// <summary>
        /// 创建新通知
        /// </summary>
        /// <param name="funcID">功能ID</param>
        public Notify(byte funcID)
            : base(funcID, MSG_TYPE.NOTIFY)
        {
            Priority = PRIORITY.PRIORITY_LOW;
            Version = Constant.DEFAULT_FORMAT_VERSION;
        }

        internal Notify(byte funcID, ushort procID, byte version, PRIORITY priority, byte[] body)
            : base(funcID, MSG_TYPE.NOTIFY, procID, body)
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
        /// Example: version 1, low priority and a 3-byte body give a 5-byte child, which framing
        /// turns into a 15-byte array.
        /// </summary>
        public override byte[] ToBytes()
        {
            var child = new List<byte>();
            child.Add(Version);
            child.Add((byte)Priority);
            // With a null Body the child is just the version and priority bytes.
            if (this.Body != null) child.AddRange(this.Body);

            return this.ToBytes(child.ToArray());
        }
    }
}
