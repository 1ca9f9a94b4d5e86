/*
 * Shared constants for the legacy streaming code: a G.729 decode multiple, the default packet
 * audio block size, and voice data header sizes for each send format.
 */
using System.Runtime.CompilerServices;

namespace Plugin.Galrinor.UserAgents.Legacy.Streaming
{
    internal class Common
    {
        // 基本単位情報
        public const int G729_DECODE_MULTIPLE = 16;
        public const int DEFAULT_PACKET_AUDIO_BLOCK_SIZE = 100;

        public const int VOICE_DATA_HEADER_SIZE_FMT03 = 5;
        public const int VOICE_DATA_HEADER_SIZE_FMT02 = 3;
        public const int VOICE_DATA_HEADER_SIZE_FMT01 = 1;
        public const int VOICE_DATA_HEADER_SIZE_FMT99 = 11;
    }
}
