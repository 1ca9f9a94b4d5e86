namespace Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages
{
    /// <summary>
    /// The command byte of each message the handset sends. The session server
    /// answers a command with the same code plus 0x80 (O15H → O95H, O1AH → O9AH ...).
    /// TcpTransport names this table MessageCommands.
    /// </summary>
    public static class MessageCodes
    {
        /// <summary>Keepalive</summary>
        public const byte O10H = 0x10;
        /// <summary>Call setup</summary>
        public const byte O15H_V2_E = 0x15;
        /// <summary>Cancel while calling</summary>
        public const byte O16H_E = 0x16;
        /// <summary>Leave the talk</summary>
        public const byte O17H_E = 0x17;
        /// <summary>Talk-status poll</summary>
        public const byte O1AH_E = 0x1A;
        /// <summary>Reject list</summary>
        public const byte O1CH_E = 0x1C;
        /// <summary>The public UDP endpoint</summary>
        public const byte O25H_V2_E = 0x25;
        /// <summary>Back to standby</summary>
        public const byte O26H_E = 0x26;
        /// <summary>Login</summary>
        public const byte O30H = 0x30;
    }
}
