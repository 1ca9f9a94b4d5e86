using System;

namespace Plugin.Galrinor.UserAgents.Legacy.Streaming.Transports
{
    /// <summary>
    /// 通信口がすでに開かれている場合にスローされる例外
    /// </summary>
    public class AlreadyOpenedException : Exception
    {
        /// <summary>
        /// コンストラクター
        /// </summary>
        /// <param name="message"></param>
        public AlreadyOpenedException(string message) : base(message)
        {
        }
    }
}
