using System;

namespace Galrinor.Shared
{
    /// <summary>
    /// システム現在日時を取得・設定するクラス。
    /// </summary>
    public static class SystemDT
    {
        /// <summary>
        /// 初期表示日時に戻す。
        /// </summary>
        public static void Reset()
        {
            // Restores the real clock after a test has replaced Now.
            SystemDT.Now = () => { return DateTime.Now; };
        }

        /// <summary>
        /// システム日時。
        /// </summary>
        public static Func<DateTime> Now = () => { return DateTime.Now; };
    }
}
