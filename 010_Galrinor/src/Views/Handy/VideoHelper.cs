using MetadataExtractor.Formats.QuickTime;

namespace Galrinor.Views.Handy;

public static class VideoHelper
{
    /// <summary>
    /// The length of an MP4/QuickTime video from its movie header; zero when it has none.
    /// </summary>
    public static TimeSpan GetVideoDuration(Stream stream)
    {
        var header = QuickTimeMetadataReader.ReadMetadata(stream).OfType<QuickTimeMovieHeaderDirectory>().FirstOrDefault();
        if (header != null && header.GetObject(QuickTimeMovieHeaderDirectory.TagDuration) is TimeSpan duration)
        {
            return duration;
        }
        return TimeSpan.Zero;
    }
}
