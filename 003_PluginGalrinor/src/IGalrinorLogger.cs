/*
 * Logging contract with a plain debug sink and an error sink that also carries the exception.
 */
using System;

namespace Plugin.Galrinor
{
    /// <summary>
    /// ログ出力
    /// </summary>
    public interface IGalrinorLogger
    {
        void Debug(string message);
        void Error(string message, Exception ex);
    }
}
