/*
 * Modes of a talk room; Normal, value zero, is the default.
 */
namespace Galrinor.Shared;

public enum TalkRoomMode
{
    Normal,
    CallMode,
    CallOnly,
    Calling,
    CallOnlyCalling,
    ReadOnly,
    ChatOnly,
    IncommingOnly
}
