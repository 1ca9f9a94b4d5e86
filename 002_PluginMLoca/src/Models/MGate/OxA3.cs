/*
 * Builds a message body: the byte 0xA3 followed by this object's MobileBasicState properties as
 * UTF-8 JSON.
 */
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;

namespace Plugin.MLoca.Models.MGate
{
    /// <summary>
    /// 位置情報アップロード(簡易版) (0xA3)
    /// </summary>
    internal class OxA3 : MobileBasicState, IMessageBody
    {
        public byte[] ToBytes()
        {
            var body = new List<byte>();
            var json = JsonConvert.SerializeObject(this);
            var bytJson = Encoding.UTF8.GetBytes(json);
            // The leading byte is the only difference from OxA2's output for the same field
            // values.
            body.Add(0xA3);
            body.AddRange(bytJson);
            return body.ToArray();
        }
    }
}
