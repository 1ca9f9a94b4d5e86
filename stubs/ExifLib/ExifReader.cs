// Stand-in for the ExifLib package (not served): reads the Exif tags the chat uploader asks for,
// handed on to MetadataExtractor.
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;

namespace ExifLib
{
	/// <summary>The Exif tags callers read.</summary>
	public enum ExifTags
	{
		GPSLatitudeRef,
		GPSLatitude,
		GPSLongitudeRef,
		GPSLongitude,
		DateTimeOriginal,
	}

	/// <summary>
	/// Reads the file's metadata once; the file is not held open afterwards.
	/// </summary>
	public class ExifReader : IDisposable
	{
		readonly IReadOnlyList<MetadataExtractor.Directory> directories;

		/// <summary>Throws when the file is missing or is no image MetadataExtractor can read.</summary>
		public ExifReader(string fileName)
		{
			directories = ImageMetadataReader.ReadMetadata(fileName);
		}

		/// <summary>
		/// The tag's value as T (double[] for the GPS degrees, minutes and seconds, string for the
		/// refs, DateTime for the time taken); false and default when the file lacks it.
		/// </summary>
		public bool GetTagValue<T>(ExifTags tag, out T result)
		{
			result = default;
			object value = null;
			var gps = directories.OfType<GpsDirectory>().FirstOrDefault();
			switch (tag)
			{
				case ExifTags.GPSLatitude:
				case ExifTags.GPSLongitude:
					var rationals = gps?.GetRationalArray(tag == ExifTags.GPSLatitude ? GpsDirectory.TagLatitude : GpsDirectory.TagLongitude);
					value = rationals?.Select(r => r.ToDouble()).ToArray();
					break;
				case ExifTags.GPSLatitudeRef:
				case ExifTags.GPSLongitudeRef:
					value = gps?.GetString(tag == ExifTags.GPSLatitudeRef ? GpsDirectory.TagLatitudeRef : GpsDirectory.TagLongitudeRef);
					break;
				case ExifTags.DateTimeOriginal:
					var sub = directories.OfType<ExifSubIfdDirectory>().FirstOrDefault();
					if (sub != null && sub.TryGetDateTime(ExifDirectoryBase.TagDateTimeOriginal, out var time))
						value = time;
					break;
			}
			if (value is T typed)
			{
				result = typed;
				return true;
			}
			return false;
		}

		public void Dispose()
		{
		}
	}
}
