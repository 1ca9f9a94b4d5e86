/*
 * Transcodes a video file into a stream, optionally reporting progress as a double.
 */
using System.IO;
using System.Threading.Tasks;

namespace Galrinor.Shared;
public interface IVideoTranscoder
{
    public Task<Stream> TranscodeVideoAsync(string sourceVideoPath, Action<double>? progress = null);
}
