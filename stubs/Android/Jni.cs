// Stand-in for the JNI plumbing of the Android host (Android.Runtime, Java.Interop, the peer side of
// Java.Lang.Object): only the members the bindings call. There is no Java VM here, so no Java class
// of a bound SDK is present: every Java object, class, method or field reference handed out is the
// null reference, every call answers its type's default (null, 0, false), and wrapping a null
// reference gives null, as JNI does for a null result. Not the real Mono.Android binding.
using Android.Runtime;
using Java.Interop;

namespace Java.Lang
{
	public partial class Object : IJavaObject, IJavaPeerable
	{
		static readonly JniPeerMembers members = new XAPeerMembers("java/lang/Object", typeof(Object));

		IntPtr handle;

		public Object() { }

		public Object(IntPtr handle, JniHandleOwnership transfer) { SetHandle(handle, transfer); }

		public virtual JniPeerMembers JniPeerMembers => members;

		protected virtual IntPtr ThresholdClass => members.JniPeerType.PeerReference.Handle;

		protected virtual System.Type ThresholdType => members.ManagedPeerType;

		protected void SetHandle(IntPtr value, JniHandleOwnership transfer) { handle = value; }

		protected virtual void Dispose(bool disposing)
		{
			if (handle != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef(handle);
			handle = IntPtr.Zero;
		}

		/// <summary>The managed peer of a Java reference; no Java object is ever live here, so null.</summary>
		public static T GetObject<T>(IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject => null;

		public static T GetObject<T>(IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject => GetObject<T>(handle, transfer);
	}

	public abstract class Enum : Object
	{
		protected Enum(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}
}

namespace Java.Util
{
	public class Properties : Java.Lang.Object
	{
	}
}

namespace Android.Runtime
{
	public enum JniHandleOwnership
	{
		DoNotTransfer = 0,
		TransferLocalRef = 1,
	}

	public interface IJavaObject : IDisposable
	{
		IntPtr Handle { get; }
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Constructor | AttributeTargets.Field | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false)]
	public sealed class RegisterAttribute : Attribute
	{
		public RegisterAttribute(string name) { Name = name; }

		public RegisterAttribute(string name, string signature, string connector) : this(name)
		{
		}

		public string Name { get; }
		public bool DoNotGenerateAcw { get; set; }
	}

	public class XAPeerMembers : JniPeerMembers
	{
		public XAPeerMembers(string jniPeerTypeName, System.Type managedPeerType) : base(jniPeerTypeName, managedPeerType) { }
	}

	/// <summary>A JNI call argument, as the raw JNI entry points take it.</summary>
	public struct JValue
	{
		readonly long value;

		public JValue(int value) { this.value = value; }
		public JValue(IntPtr value) { this.value = (long)value; }
		public JValue(IJavaObject value) { this.value = value == null ? 0 : (long)value.Handle; }
	}

	public static class JNINativeWrapper
	{
		/// <summary>The callback Java would call back through; no Java code calls it here.</summary>
		public static Delegate CreateDelegate(Delegate dlg) => dlg ?? throw new ArgumentNullException(nameof(dlg));
	}

	public static unsafe class JNIEnv
	{
		public static IntPtr NewString(string text) => IntPtr.Zero;

		public static string GetString(IntPtr value, JniHandleOwnership transfer) => null;

		public static IntPtr NewArray(byte[] array) => IntPtr.Zero;

		public static Array GetArray(IntPtr array_ptr, JniHandleOwnership transfer, System.Type element_type) => null;

		public static IntPtr ToLocalJniHandle(IJavaObject value) => value == null ? IntPtr.Zero : value.Handle;

		public static void DeleteLocalRef(IntPtr handle) { }

		public static IntPtr NewGlobalRef(IntPtr handle) => handle;

		public static void DeleteGlobalRef(IntPtr handle) { }

		public static IntPtr GetObjectClass(IntPtr handle) => IntPtr.Zero;

		/// <summary>As JNI's IsInstanceOf: the null reference is an instance of every class; no other object exists.</summary>
		public static bool IsInstanceOf(IntPtr handle, IntPtr klass) => handle == IntPtr.Zero;

		public static string GetClassNameFromInstance(IntPtr handle) => null;

		public static IntPtr GetMethodID(IntPtr kls, string name, string signature) => IntPtr.Zero;

		public static void CallVoidMethod(IntPtr handle, IntPtr methodID) { }

		public static void CallVoidMethod(IntPtr handle, IntPtr methodID, JValue* args) { }

		public static IntPtr CallObjectMethod(IntPtr handle, IntPtr methodID) => IntPtr.Zero;

		public static IntPtr CallObjectMethod(IntPtr handle, IntPtr methodID, JValue* args) => IntPtr.Zero;

		public static bool CallBooleanMethod(IntPtr handle, IntPtr methodID, JValue* args) => false;
	}

	/// <summary>A java.util.List seen from managed code.</summary>
	public class JavaList<T> : Java.Lang.Object
	{
		public static IntPtr ToLocalJniHandle(IList<T> items) => IntPtr.Zero;

		public static IList<T> FromJniHandle(IntPtr handle, JniHandleOwnership transfer) => null;
	}
}

namespace Java.Interop
{
	using Android.Runtime;

	public interface IJavaPeerable : IDisposable
	{
		JniPeerMembers JniPeerMembers { get; }
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method, AllowMultiple = false)]
	public sealed class JavaTypeParameters : Attribute
	{
		public JavaTypeParameters(string[] typeParameters) { }
	}

	public struct JniObjectReference
	{
		public IntPtr Handle { get; }
	}

	/// <summary>A JNI call argument, as the Java.Interop members take it.</summary>
	public struct JniArgumentValue
	{
		readonly long value;

		public JniArgumentValue(int value) { this.value = value; }
		public JniArgumentValue(long value) { this.value = value; }
		public JniArgumentValue(IntPtr value) { this.value = (long)value; }
	}

	/// <summary>The Java class a managed peer type binds; the class is absent, so its reference is null.</summary>
	public sealed class JniType
	{
		internal JniType(string name) { Name = name; }

		public string Name { get; }

		public JniObjectReference PeerReference => default;
	}

	public class JniPeerMembers
	{
		public JniPeerMembers(string jniPeerTypeName, System.Type managedPeerType)
		{
			ManagedPeerType = managedPeerType ?? throw new ArgumentNullException(nameof(managedPeerType));
			JniPeerType = new JniType(jniPeerTypeName);
			InstanceMethods = new JniInstanceMethods();
			StaticMethods = new JniStaticMethods();
			StaticFields = new JniStaticFields();
		}

		public System.Type ManagedPeerType { get; }
		public JniType JniPeerType { get; }
		public JniInstanceMethods InstanceMethods { get; }
		public JniStaticMethods StaticMethods { get; }
		public JniStaticFields StaticFields { get; }

		/// <summary>
		/// Calls on an instance, by "name.signature" (constructors by signature). A peer made here
		/// holds the null reference: the Java class is absent, so nothing is created or called.
		/// </summary>
		public sealed unsafe class JniInstanceMethods
		{
			internal JniInstanceMethods() { }

			public JniObjectReference StartCreateInstance(string constructorSignature, System.Type declaringType, JniArgumentValue* parameters) => default;
			public void FinishCreateInstance(string constructorSignature, IJavaPeerable self, JniArgumentValue* parameters) { }

			public JniObjectReference InvokeVirtualObjectMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => default;
			public int InvokeVirtualInt32Method(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => 0;
			public long InvokeVirtualInt64Method(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => 0;
			public bool InvokeVirtualBooleanMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => false;
			public void InvokeVirtualVoidMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) { }

			public JniObjectReference InvokeAbstractObjectMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => default;
			public int InvokeAbstractInt32Method(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => 0;
			public bool InvokeAbstractBooleanMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => false;
			public void InvokeAbstractVoidMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) { }

			public JniObjectReference InvokeNonvirtualObjectMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => default;
			public void InvokeNonvirtualVoidMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) { }
		}

		public sealed unsafe class JniStaticMethods
		{
			internal JniStaticMethods() { }

			public JniObjectReference InvokeObjectMethod(string encodedMember, JniArgumentValue* parameters) => default;
			public int InvokeInt32Method(string encodedMember, JniArgumentValue* parameters) => 0;
			public bool InvokeBooleanMethod(string encodedMember, JniArgumentValue* parameters) => false;
			public void InvokeVoidMethod(string encodedMember, JniArgumentValue* parameters) { }
		}

		public sealed class JniStaticFields
		{
			internal JniStaticFields() { }

			public JniObjectReference GetObjectValue(string encodedMember) => default;
		}
	}

	/// <summary>
	/// Joins a C# event to a Java listener: one implementor per source, made and handed to Java on
	/// the first handler, handed back (null) once its last handler is removed.
	/// </summary>
	public static class EventHelper
	{
		public static void AddEventHandler<TInterface, TImplementor>(ref WeakReference implementor, Func<TImplementor> creator, Action<TInterface> setListener, Action<TImplementor> add)
			where TImplementor : Java.Lang.Object, TInterface
		{
			TImplementor impl = null;
			if (implementor == null || (impl = implementor.Target as TImplementor) == null)
			{
				impl = creator();
				implementor = new WeakReference(impl, true);
				setListener(impl);
			}
			add(impl);
		}

		public static void RemoveEventHandler<TInterface, TImplementor>(ref WeakReference implementor, Func<TImplementor, bool> empty, Action<TInterface> unsetListener, Action<TImplementor> remove)
			where TImplementor : Java.Lang.Object, TInterface
		{
			TImplementor impl = null;
			if (implementor == null || (impl = implementor.Target as TImplementor) == null)
				return;
			remove(impl);
			if (empty(impl))
			{
				unsetListener(impl);
				implementor = null;
				impl.Dispose();
			}
		}
	}
}
