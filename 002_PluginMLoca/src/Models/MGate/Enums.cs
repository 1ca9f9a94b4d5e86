/*
 * Byte-backed message codes, so each casts straight to one byte. In MSG_TYPE, RESPONSE is 2 and
 * ACK is 3.
 */
namespace Plugin.MLoca.Models.MGate
{
    public enum PRIORITY : byte
    {
        PRIORITY_LOW = 0,
        PRIORITY_MID = 1,
        PRIORITY_HIGH = 2
    }

    public enum FUNC_ID : byte
    {
        STATUS = 1,
        POLLING = 2,
        MESSAGE = 3,
        ESCORT = 5,
        VERSION = 8
    }

    public enum MSG_TYPE : byte
    {
        REQUEST = 1,
        RESPONSE,
        ACK,
        NOTIFY = 0x10
    }
}
