// Stand-in for the Java side of the Android host (Java.Lang, Java.IO, Java.Util): only the members
// the project calls, with plain .NET behaviour. Not the real Mono.Android binding.
using System.Text;

namespace Java.Lang
{
	public partial class Object : IDisposable
	{
		/// <summary>
		/// The handle is never set by the shown code, unlike Mono.Android, where it refers to the
		/// Java peer.
		/// </summary>
		public IntPtr Handle => handle;
		public virtual void Dispose() => Dispose(true);
	}

	public class Throwable : System.Exception
	{
		public Throwable(string message) : base(message) { }
	}

	public class SecurityException : Throwable
	{
		public SecurityException(string message) : base(message) { }
	}
}

namespace Java.IO
{
	/// <summary>A file path, as java.io.File.</summary>
	public class File : Java.Lang.Object
	{
		public File(string path) { AbsolutePath = System.IO.Path.GetFullPath(path); }
		public string AbsolutePath { get; }
		/// <summary>
		/// Path gives the absolute path, unlike java.io.File, whose getPath returns the path string
		/// as it was given.
		/// </summary>
		public string Path => AbsolutePath;
		/// <summary>
		/// CanonicalPath is the absolute path with no symbolic links resolved, unlike java.io.File.
		/// </summary>
		public string CanonicalPath => AbsolutePath;
		public override string ToString() => AbsolutePath;
	}

	public abstract class Writer : Java.Lang.Object
	{
		public abstract void Write(string s);
		public abstract void Flush();
		public abstract void Close();
	}

	public class FileWriter : Writer
	{
		readonly StreamWriter writer;
		public FileWriter(string fileName, bool append) { writer = new StreamWriter(fileName, append, new UTF8Encoding(false)); }
		public override void Write(string s) => writer.Write(s);
		public override void Flush() => writer.Flush();
		public override void Close() => writer.Dispose();
	}

	public class BufferedWriter : Writer
	{
		readonly Writer inner;
		readonly StringBuilder buffer = new StringBuilder();
		public BufferedWriter(Writer writer) { inner = writer; }
		public BufferedWriter Append(string s) { buffer.Append(s); return this; }
		/// <summary>
		/// Text is held in an unbounded buffer and reaches the inner writer only on Flush or Close,
		/// unlike java.io.BufferedWriter, which writes out whenever its fixed buffer fills.
		/// </summary>
		public override void Write(string s) => buffer.Append(s);
		public void NewLine() => buffer.Append('\n');
		public override void Flush() { inner.Write(buffer.ToString()); buffer.Clear(); inner.Flush(); }
		public override void Close() { Flush(); inner.Close(); }
	}
}

namespace Java.Util.Concurrent
{
	public interface IExecutor
	{
		void Execute(Action command);
	}
}
