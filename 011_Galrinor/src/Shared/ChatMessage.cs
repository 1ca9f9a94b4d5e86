/*
 * Holds a chat post's channel and post ids, favorite talk room, room mode and a callback taking a
 * bool.
 */
using System;
using Plugin.Galrinor.Models;

namespace Galrinor.Shared;public class ChatMessage
{
    public string ChannelId { get; set; }
    public string PostId { get; set; }
    public FavoriteTalkRoom FavoriteTalkRoom { get; set; }
    public TalkRoomMode Mode { get; set; }
    public Action<bool> FeedAction { get; set; }
}
