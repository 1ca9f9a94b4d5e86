// Stand-in for the MimeMapping package (not served): the MIME type of a file name, handed on to
// the MimeTypes source package.
namespace MimeMapping
{
	public static class MimeUtility
	{
		/// <summary>The MIME type for the file name's extension; application/octet-stream if unknown.</summary>
		public static string GetMimeMapping(string file) => MimeTypes.GetMimeType(file);
	}
}
