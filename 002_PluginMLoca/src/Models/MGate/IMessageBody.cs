/*
 * Contract for a message body that turns itself into raw bytes.
 */
namespace Plugin.MLoca.Models.MGate
{
    internal interface IMessageBody
    {
        byte[] ToBytes();
    }
}
