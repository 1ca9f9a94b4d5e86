namespace Plugin.Galrinor.UserAgents.Legacy.Streaming
{
    /// <summary>
    /// The voice key of a talk, as the call setup (O95H CryptVector, CryptKey) hands it out.
    /// </summary>
    internal class AesKey
    {
        public byte[] IV { get; set; }

        public byte[] Key { get; set; }
    }
}
