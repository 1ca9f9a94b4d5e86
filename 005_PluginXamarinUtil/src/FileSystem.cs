namespace Plugin.XamarinUtil;

public static class FileSystem
{
	/// <summary>
	/// The app's documents folder on external storage.
	/// </summary>
	public static string DocumentDirectory => Platform.AppContext.GetExternalFilesDir("Documents").AbsolutePath;

	/// <summary>
	/// The app's private files folder.
	/// </summary>
	public static string AppDataDirectory => Platform.AppContext.FilesDir.AbsolutePath;

	/// <summary>
	/// Opens a file shipped in the app package's assets.
	/// </summary>
	public static Task<Stream> OpenAppPackageFileAsync(string filename)
	{
		if (filename == null)
			throw new ArgumentNullException(nameof(filename));
		try
		{
			return Task.FromResult(Platform.AppContext.Assets.Open(filename.Replace('\\', '/')));
		}
		catch (IOException ex)
		{
			throw new FileNotFoundException(ex.Message, filename, ex);
		}
	}
}
