// Stand-in for more of the Java side of the Android host (Java.Lang exceptions, Class and reflection,
// Integer, Runtime.exec, Java.IO readers): only the members the app head calls. Java reflection is
// answered from the managed stand-in types: a Java method name maps to the member of the same name in
// PascalCase ("getPackageInstaller" to the property PackageInstaller), so a method the stand-in does
// not have is missing, as NoSuchMethodException says. Runtime.exec runs the command on the host.
namespace Java.Lang
{
	public class Exception : Throwable
	{
		public Exception(string message) : base(message) { }
	}

	public class RuntimeException : Exception
	{
		public RuntimeException(string message) : base(message) { }
	}

	public class IllegalStateException : RuntimeException
	{
		public IllegalStateException(string message) : base(message) { }
	}

	public class NoSuchMethodException : ReflectiveOperationException
	{
		public NoSuchMethodException(string message) : base(message) { }
	}

	public class ClassNotFoundException : ReflectiveOperationException
	{
		public ClassNotFoundException(string message) : base(message) { }
	}

	public class ReflectiveOperationException : Exception
	{
		public ReflectiveOperationException(string message) : base(message) { }
	}

	/// <summary>A Java class: the managed type that stands for it.</summary>
	public sealed class Class : Object
	{
		static readonly Dictionary<string, System.Type> known = new Dictionary<string, System.Type>
		{
			["android.telephony.SubscriptionManager"] = typeof(Android.Telephony.SubscriptionManager),
			["android.content.pm.PackageManager"] = typeof(Android.Content.PM.PackageManager),
			["android.os.SystemProperties"] = typeof(Android.OS.SystemProperties),
		};

		Class(System.Type type) { Type = type; }

		public System.Type Type { get; }
		public string Name => known.FirstOrDefault(k => k.Value == Type).Key ?? Type.FullName;

		public static Class FromType(System.Type type) => new Class(type);

		public static Class ForName(string className) =>
			known.TryGetValue(className, out var t) ? new Class(t) : throw new ClassNotFoundException(className);

		public Reflect.Method GetMethod(string name, params Class[] parameterTypes)
		{
			var pascal = char.ToUpperInvariant(name[0]) + name.Substring(1);
			var prop = name.StartsWith("get") && parameterTypes.Length == 0 ? Type.GetProperty(pascal.Substring(3)) : null;
			if (prop != null)
				return new Reflect.Method(name, prop.GetGetMethod());
			var method = Type.GetMethods().FirstOrDefault(m => m.Name == pascal && m.GetParameters().Length == parameterTypes.Length);
			return method != null ? new Reflect.Method(name, method) : throw new NoSuchMethodException(Name + "." + name);
		}
	}

	public sealed class String : Object
	{
		readonly string value;
		public String() : this("") { }
		public String(string value) { this.value = value; }
		public override string ToString() => value;
		public Class Class => Class.FromType(typeof(string));
	}

	public sealed class Integer : Object
	{
		public static Class Type { get; } = Class.FromType(typeof(int));
	}

	public class Runtime : Object
	{
		static readonly Runtime runtime = new Runtime();
		public static Runtime GetRuntime() => runtime;

		public Process Exec(string[] parts)
		{
			var psi = new System.Diagnostics.ProcessStartInfo(parts[0]) { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
			foreach (var a in parts.Skip(1))
				psi.ArgumentList.Add(a);
			try
			{
				return new Process(System.Diagnostics.Process.Start(psi));
			}
			catch (System.ComponentModel.Win32Exception e)
			{
				throw new Java.IO.IOException("Cannot run program \"" + parts[0] + "\": " + e.Message);
			}
		}
	}

	public class Process : Object
	{
		readonly System.Diagnostics.Process process;
		internal Process(System.Diagnostics.Process process) { this.process = process; }
		public System.IO.Stream InputStream => process.StandardOutput.BaseStream;
		public System.IO.Stream ErrorStream => process.StandardError.BaseStream;
	}

}

namespace Java.Lang.Reflect
{
	public class Method : Java.Lang.Object
	{
		readonly System.Reflection.MethodInfo method;
		internal Method(string name, System.Reflection.MethodInfo method) { Name = name; this.method = method; }
		public string Name { get; }

		/// <summary>Calls the member on the receiver (null for a static one); the result is the managed value.</summary>
		public object Invoke(Java.Lang.Object receiver, params object[] args)
		{
			try
			{
				var managed = args.Select(a => a is Java.Lang.String js ? js.ToString() : a).ToArray();
				return method.Invoke(method.IsStatic ? null : receiver, managed);
			}
			catch (System.Reflection.TargetInvocationException e)
			{
				throw new InvocationTargetException(e.InnerException);
			}
		}
	}

	public class InvocationTargetException : Java.Lang.ReflectiveOperationException
	{
		public InvocationTargetException(System.Exception inner) : base(inner?.Message) { }
	}
}

namespace Java.IO
{
	public class IOException : Java.Lang.Exception
	{
		public IOException(string message) : base(message) { }
	}

	public class InputStreamReader : Java.Lang.Object
	{
		public InputStreamReader(System.IO.Stream stream) { Reader = new StreamReader(stream); }
		internal StreamReader Reader { get; }
	}

	public class BufferedReader : Java.Lang.Object
	{
		readonly InputStreamReader reader;
		public BufferedReader(InputStreamReader reader) { this.reader = reader; }
		public string ReadLine() => reader.Reader.ReadLine();
	}
}

namespace Android.OS
{
	/// <summary>android.os.SystemProperties (reached by reflection): the properties a host sets; get answers the default otherwise.</summary>
	public static class SystemProperties
	{
		public static readonly Dictionary<string, string> Values = new Dictionary<string, string>();
		public static string Get(string key, string def) { lock (Values) return Values.TryGetValue(key, out var v) ? v : def; }
	}
}
