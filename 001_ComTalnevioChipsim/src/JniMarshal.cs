/*
 * Internal delegate types, one for each shape of Java-to-managed callback, so callbacks with the
 * same parameter and return kinds share one type. Object references cross as raw IntPtr handles,
 * not as managed objects.
 */
using System;

namespace Com.Talnevio.Chipsim {
	// The signatures of the Java-to-managed callbacks (n_*): P a pointer (the JNI env, this),
	// L an object reference, I int, J long, Z boolean, V void; after the underscore the return.
	internal delegate IntPtr _JniMarshal_PP_L (IntPtr jnienv, IntPtr klass);
	internal delegate void _JniMarshal_PP_V (IntPtr jnienv, IntPtr klass);
	internal delegate IntPtr _JniMarshal_PPI_L (IntPtr jnienv, IntPtr klass, int p0);
	internal delegate void _JniMarshal_PPI_V (IntPtr jnienv, IntPtr klass, int p0);
	internal delegate void _JniMarshal_PPJ_V (IntPtr jnienv, IntPtr klass, long p0);
	internal delegate int _JniMarshal_PPL_I (IntPtr jnienv, IntPtr klass, IntPtr p0);
	internal delegate IntPtr _JniMarshal_PPL_L (IntPtr jnienv, IntPtr klass, IntPtr p0);
	internal delegate void _JniMarshal_PPL_V (IntPtr jnienv, IntPtr klass, IntPtr p0);
	/// <summary>
	/// Z marks a Java boolean result, which comes back here as a managed bool.
	/// </summary>
	internal delegate bool _JniMarshal_PPII_Z (IntPtr jnienv, IntPtr klass, int p0, int p1);
	internal delegate bool _JniMarshal_PPLI_Z (IntPtr jnienv, IntPtr klass, IntPtr p0, int p1);
	internal delegate int _JniMarshal_PPLL_I (IntPtr jnienv, IntPtr klass, IntPtr p0, IntPtr p1);
	internal delegate void _JniMarshal_PPLL_V (IntPtr jnienv, IntPtr klass, IntPtr p0, IntPtr p1);
	internal delegate IntPtr _JniMarshal_PPILI_L (IntPtr jnienv, IntPtr klass, int p0, IntPtr p1, int p2);
	internal delegate void _JniMarshal_PPLLL_V (IntPtr jnienv, IntPtr klass, IntPtr p0, IntPtr p1, IntPtr p2);
	internal delegate void _JniMarshal_PPLLLL_V (IntPtr jnienv, IntPtr klass, IntPtr p0, IntPtr p1, IntPtr p2, IntPtr p3);
	/// <summary>
	/// Each letter is one parameter in order, so the ten letters before the underscore give env,
	/// this, seven ints and then one reference.
	/// </summary>
	internal delegate IntPtr _JniMarshal_PPIIIIIIIL_L (IntPtr jnienv, IntPtr klass, int p0, int p1, int p2, int p3, int p4, int p5, int p6, IntPtr p7);
}
