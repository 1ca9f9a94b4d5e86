// Stand-in for Android.Media.MediaMetadataRetriever and Android.Graphics.Bitmap of the Android host:
// only the members the project calls. The host has no video decoder, so no frame can be taken from
// a video: GetFrameAtTime answers null, as Android does for a frame it cannot decode.
namespace Android.Media
{
	public class MediaMetadataRetriever : Java.Lang.Object
	{
		string path;

		/// <summary>Throws for a missing file, as Android does.</summary>
		public void SetDataSource(string path)
		{
			if (!System.IO.File.Exists(path))
				throw new ArgumentException("No such file: " + path);
			this.path = path;
		}

		public Android.Graphics.Bitmap GetFrameAtTime(long timeUs) => path == null ? throw new InvalidOperationException("No data source") : null;

		public void Release() => path = null;
	}
}

namespace Android.Graphics
{
	public class Bitmap : Java.Lang.Object
	{
		public sealed class CompressFormat : Java.Lang.Object
		{
			public static CompressFormat Jpeg { get; } = new CompressFormat();
		}

		/// <summary>No bitmap is ever made on the host, so there are no pixels to write.</summary>
		public bool Compress(CompressFormat format, int quality, Stream stream) => false;
	}
}
