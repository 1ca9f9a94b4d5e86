/*
 * Static helpers for voice data: one picks a packet's header length from its first byte, the other
 * gives the average level of 16-bit samples in decibels.
 */
using System;
using System.Linq;

namespace Plugin.Galrinor.UserAgents.Legacy.Streaming
{
    /// <summary>
    /// 音声情報ユーティリティクラス
    /// </summary>
    internal class GalrinorAudioUtil
    {
        /// <summary>
        /// 音声データブロックからヘッダーサイズを取得する。
        /// </summary>
        /// <param name="block">音声データブロック</param>
        /// <returns>ヘッダーバイト数</returns>
        public static int GetVoiceBlockHeaderSize(byte[] block)
        {
            // Five bytes unless the first byte is 0x02 (three) or 0x99 (eleven); block must hold
            // at least one byte.
            int headerSize = 5;

            if (block[0] == 0x02)
            {
                headerSize = 3;
            }
            else if (block[0] == 0x99)
            {
                headerSize = 11;
            }

            return headerSize;
        }

        /// <summary>
        /// 音声データを音声レベルを測定する。
        /// </summary>
        public static double MeasureDeceibel(short[] audio)
        {
            // Casting to int before Math.Abs keeps -32768 from overflowing.
            double avg = audio
                .Average(p => Math.Abs((int)p));
            // An average of 3277 gives 20 × log10(0.1) = -20 dB; all-zero samples give negative
            // infinity, and an empty array makes Average throw.
            return 20.0D * Math.Log10(avg / 32767.0D);
        }
    }
}
