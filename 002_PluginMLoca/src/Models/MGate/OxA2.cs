/*
 * Builds a message body: the byte 0xA2 followed by this object's MobileBasicState properties as
 * UTF-8 JSON.
 */
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;

namespace Plugin.MLoca.Models.MGate
{
    /// <summary>
    /// 位置情報アップロード(完全版) (0xA2)
    /// </summary>
    internal class OxA2 : MobileBasicState, IMessageBody
    {
        public byte[] ToBytes()
        {
            var body = new List<byte>();
            // JSON keys come from MobileBasicState's JsonProperty attributes, and multi-byte
            // characters add more than one byte each.
            var json = JsonConvert.SerializeObject(this);
            var bytJson = Encoding.UTF8.GetBytes(json);
            body.Add(0xA2);
            body.AddRange(bytJson);
            return body.ToArray();
        }
    }
}
