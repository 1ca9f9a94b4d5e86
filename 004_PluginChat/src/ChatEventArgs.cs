/*
 * Carries an event's type name and an optional payload; the one-argument constructor leaves Data
 * null.
 */
using System;

namespace Plugin.Chat
{
    public class ChatEventArgs : EventArgs
    {
        public string EventType { get; private set; }

        public object Data { get; private set; }

        public ChatEventArgs(string eventType)
        {
            this.EventType = eventType;
        }

        public ChatEventArgs(string eventType, object data)
        {
            this.EventType = eventType;
            this.Data = data;
        }
    }
}
