/*
 * Thin wrappers over System.IO for files and folders. FilePcl.Open maps a FilePclMode to a
 * FileMode and an access level, then opens a FileStream that other handles may read but not write.
 * FilePcl passes reads, writes and position through to that stream until Close or Dispose.
 */
namespace Plugin.XamarinUtil.IO;

public enum FilePclMode
{
	/// <summary>Opens an existing file, as FileMode.Open.</summary>
	Open,
	/// <summary>Fails when the file exists.</summary>
	CreateNew,
	/// <summary>Creates the file or truncates it.</summary>
	Create,
	OpenOrCreate,
	Append,
}

public class FileInfoPcl
{
	internal FileInfoPcl(FileInfo info)
	{
		FullName = info.FullName;
		Length = info.Length;
	}

	public string FullName { get; }
	public long Length { get; }
}

/// <summary>
/// A file opened for reading and writing.
/// </summary>
public class FilePcl : IDisposable
{
	readonly FileStream _stream;

	FilePcl(FileStream stream)
	{
		_stream = stream;
	}

	public static FilePcl Open(string path) => Open(path, FilePclMode.Open);

	public static FilePcl Open(string path, FilePclMode mode)
	{
		// Open and any value outside the enum both map to FileMode.Open, which throws when the
		// file is missing.
		var fileMode = mode switch
		{
			FilePclMode.CreateNew => FileMode.CreateNew,
			FilePclMode.Create => FileMode.Create,
			FilePclMode.OpenOrCreate => FileMode.OpenOrCreate,
			FilePclMode.Append => FileMode.Append,
			_ => FileMode.Open,
		};
		// FileMode.Append is allowed only with write access, so a file opened for appending cannot
		// be read through this handle.
		var access = mode == FilePclMode.Append ? FileAccess.Write : FileAccess.ReadWrite;
		return new FilePcl(new FileStream(path, fileMode, access, FileShare.Read));
	}

	public static void Delete(string path) => File.Delete(path);

	/// <summary>
	/// Length is read at once, so a missing file makes this throw FileNotFoundException.
	/// </summary>
	public static FileInfoPcl GetInfo(string path) => new FileInfoPcl(new FileInfo(path));

	public long Position
	{
		get => _stream.Position;
		set => _stream.Position = value;
	}

	public int Read(byte[] buffer, int offset, int count) => _stream.Read(buffer, offset, count);

	public void Write(byte[] buffer, int offset, int count) => _stream.Write(buffer, offset, count);

	/// <summary>
	/// Close and Dispose both dispose the stream, and disposing a FileStream again does nothing.
	/// </summary>
	public void Close() => _stream.Dispose();

	public void Dispose() => Close();
}

public static class DirectoryPcl
{
	public static bool Exists(string path) => Directory.Exists(path);

	public static void Create(string path) => Directory.CreateDirectory(path);

	public static string[] GetFiles(string path) => Directory.GetFiles(path);
}
