/*
 * Abstract base of the MGate frame. Each subclass builds its payload in ToBytes() and hands it to
 * the protected ToBytes(byte[]). That method wraps the payload with a start mark, a length, the
 * function ID, the message type, the step ID, a check byte and an end mark. FuncID and MsgType are
 * fixed at construction. ProcID can be set inside the assembly, and Body by anyone, before
 * serializing.
 */
using System.Collections.Generic;
using Plugin.MLoca.Models.MGate.Util;

namespace Plugin.MLoca.Models.MGate
{
    /// <summary>
    /// 作为EpicGateway中message的基类，封装了通用的报文组成方式
    /// </summary>
    public abstract class BaseMessage
    {
        /// <summary>
        /// 创建新消息
        /// </summary>
        /// <param name="funcID">功能ID</param>
        /// <param name="msgType">报文类型</param>
        protected BaseMessage(byte funcID, MSG_TYPE msgType)
        {
            this.FuncID = funcID;
            this.MsgType = msgType;
        }

        /// <summary>
        /// Sets the step ID and body at once. The other constructor leaves ProcID at 0 and Body
        /// null.
        /// </summary>
        protected internal BaseMessage(byte funcID, MSG_TYPE msgType, ushort procID, byte[] body)
        {
            this.FuncID = funcID;
            this.ProcID = procID;
            this.MsgType = msgType;
            this.Body = body;
        }

        /// <summary>
        /// 功能ID
        /// </summary>
        public byte FuncID { get; private set; }
        /// <summary>
        /// 报文类型
        /// </summary>
        public MSG_TYPE MsgType { get; private set; }
        /// <summary>
        /// 步骤ID
        /// </summary>
        public ushort ProcID { get; internal set; }
        /// <summary>
        /// 报文主体
        /// </summary>
        public byte[] Body { get; set; }

        /// <summary>
        /// Frame delimiters shared by every message: two bytes open each frame and one byte closes
        /// it.
        /// </summary>
        private static byte[] startMark = { 0x01, 0x02 };
        private static byte endMark = 0x03;

        /// <summary>
        /// 依照MGATE协议，输出可在网络上传输的数据流
        /// </summary>
        /// <returns>符合MGATE协议的数据</returns>
        public abstract byte[] ToBytes();

        protected byte[] ToBytes(byte[] child)
        {
            var childSize = (child == null) ? 0 : child.Length;
            // sum counts the whole frame. HEADER_SIZE (10) covers the eight header bytes written
            // below plus the check byte and end mark. So a 5-byte child gives sum 15 and a 15-byte
            // array. A child over 65525 bytes wraps the ushort.
            var sum = (ushort)(Constant.HEADER_SIZE + childSize);

            var result = new List<byte>();
            result.AddRange(startMark);
            result.AddRange(ByteConverter.ToBytes(sum));
            result.Add(this.FuncID);
            result.Add((byte)this.MsgType);
            result.AddRange(ByteConverter.ToBytes(ProcID));
            if (child != null) result.AddRange(child);
            // The check byte is computed by Calc.GetBcc over everything added so far, start mark
            // included. It must come just before the end mark.
            result.Add(Calc.GetBcc(result));
            result.Add(endMark);

            return result.ToArray();
        }
    }
}
