/*
 * Exposes a Java device class to managed code over JNI and lets managed subclasses stand in for
 * it. Each Java method gets two paths. A public virtual method forwards a managed call into Java
 * through the shared _members table. A static n_ callback, reached from Java through the handler
 * named in the RegisterAttribute, finds the managed object for the Java reference and calls that
 * same virtual method. A managed override therefore answers calls made from either side, and
 * strings and byte arrays are turned into JNI references and back at each crossing.
 */
using System;
using System.Text;
using Android.Runtime;
using Com.Talnevio.Chipsim.Interface;
using Android.OS;
using Java.Lang;

namespace Com.Talnevio.Chipsim.Impl
{
    [global::Android.Runtime.RegisterAttribute("com/talnevio/chipsim/impl/PbChipSIMDevice", DoNotGenerateAcw = true)]
    public abstract partial class PbChipSIMDevice : global::Com.Talnevio.Chipsim.Impl.DirectDataDevice, IChipSIMControllerCreator, IJavaDevice, IAPDUInterface, IDeviceInterface {
        /// <summary>
        /// One member table for the type, keyed by the Java class name that the RegisterAttribute
        /// above also uses. Every property, constructor and method call in this class looks up its
        /// Java class and method IDs here, so the two names must match.
        /// </summary>
        static readonly global::Java.Interop.JniPeerMembers _members = new XAPeerMembers ("com/talnevio/chipsim/impl/PbChipSIMDevice", typeof (PbChipSIMDevice));

        /// <summary>
        /// Raw JNI handle of the Java class, taken from the same member table.
        /// </summary>
        internal static IntPtr class_ref {
            get {
                return _members.JniPeerType.PeerReference.Handle;
            }
        }

        [global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
        [global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
        public override global::Java.Interop.JniPeerMembers JniPeerMembers {
            get { return _members; }
        }

        [global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
        [global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
        protected override IntPtr ThresholdClass {
            get { return _members.JniPeerType.PeerReference.Handle; }
        }

        [global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
        [global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
        protected override global::System.Type ThresholdType {
            get { return _members.ManagedPeerType; }
        }

        /// <summary>
        /// Used when a Java object already exists and only a managed wrapper is needed; transfer
        /// says whether the wrapper takes over the given reference.
        /// </summary>
        protected PbChipSIMDevice (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
        {
        }

        [Android.Runtime.RegisterAttribute (".ctor", "()V", "")]
        public unsafe PbChipSIMDevice ()
            : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
        {
            const string __id = "()V";

            // A non-zero handle means the Java object was already made and bound to this wrapper,
            // for example when construction began on the Java side, so creating a second one is
            // skipped.
            if (((global::Java.Lang.Object) this).Handle != IntPtr.Zero)
                return;

            // Passing the runtime type rather than this class lets a managed subclass get a Java
            // instance of its own matching class.
            var __r = _members.InstanceMethods.StartCreateInstance (__id, ((object) this).GetType (), null);
            // The wrapper takes ownership of the new local reference. This must happen before
            // FinishCreateInstance, which runs the Java constructor on the object behind this
            // handle.
            SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
            _members.InstanceMethods.FinishCreateInstance (__id, this, null);
        }

        /// <summary>
        /// Delegate built on the first request by the handler getter below and reused on every
        /// later registration.
        /// </summary>
        static Delegate cb_getController_I;
#pragma warning disable 0169
        static Delegate GetGetController_IHandler ()
        {
            if (cb_getController_I == null)
                cb_getController_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPI_L) n_GetController_I);
            return cb_getController_I;
        }

        /// <summary>
        /// Entry point for calls from Java. It looks up the managed wrapper for native__this
        /// without taking over that reference, then runs the virtual GetController so a managed
        /// override answers. The result goes back to Java as a new local reference.
        /// </summary>
        static IntPtr n_GetController_I (IntPtr jnienv, IntPtr native__this, int slot)
        {
            global::Com.Talnevio.Chipsim.Impl.PbChipSIMDevice __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Impl.PbChipSIMDevice> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            IChipSIMController __ret = __this.GetController (slot);
            return JNIEnv.ToLocalJniHandle (__ret);
        }
#pragma warning restore 0169

        [Android.Runtime.RegisterAttribute ("getController", "(I)Lcom/talnevio/chipsim/Interface/IChipSIMController;", "GetGetController_IHandler")]
        public virtual unsafe IChipSIMController GetController (int slot)
        {
            const string __id = "getController.(I)Lcom/talnevio/chipsim/Interface/IChipSIMController;";

            // One stack-allocated argument slot matches the single int in the (I) signature.
            global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
            __args [0] = new global::Java.Interop.JniArgumentValue (slot);
            var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
            // The returned local reference is handed to the wrapper that GetObject produces, which
            // then owns its release.
            return global::Java.Lang.Object.GetObject<IChipSIMController> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
        }

        static Delegate cb_iccCloseLogicalChannel_II;
#pragma warning disable 0169
        static Delegate GetIccCloseLogicalChannel_IIHandler ()
        {
            if (cb_iccCloseLogicalChannel_II == null)
                cb_iccCloseLogicalChannel_II = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPII_Z) n_IccCloseLogicalChannel_II);
            return cb_iccCloseLogicalChannel_II;
        }

        /// <summary>
        /// The boolean needs no conversion and passes straight back to Java.
        /// </summary>
        static bool n_IccCloseLogicalChannel_II (IntPtr jnienv, IntPtr native__this, int slot, int channel)
        {
            global::Com.Talnevio.Chipsim.Impl.PbChipSIMDevice __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Impl.PbChipSIMDevice> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            bool __ret = __this.IccCloseLogicalChannel (slot, channel);
            return __ret;
        }
#pragma warning restore 0169

        [Android.Runtime.RegisterAttribute ("iccCloseLogicalChannel", "(II)Z", "GetIccCloseLogicalChannel_IIHandler")]
        public virtual unsafe bool IccCloseLogicalChannel (int slot, int channel)
        {
            const string __id = "iccCloseLogicalChannel.(II)Z";

            global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [2];
            // The argument order slot, channel follows the (II)Z signature; swapping them would
            // send the channel number as the slot.
            __args [0] = new global::Java.Interop.JniArgumentValue (slot);
            __args [1] = new global::Java.Interop.JniArgumentValue (channel);
            var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, __args);
            return __rm;
        }

        static Delegate cb_iccOpenLogicalChannel_ILjava_lang_String_I;
#pragma warning disable 0169
        static Delegate GetIccOpenLogicalChannel_ILjava_lang_String_IHandler ()
        {
            if (cb_iccOpenLogicalChannel_ILjava_lang_String_I == null)
                cb_iccOpenLogicalChannel_ILjava_lang_String_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPILI_L) n_IccOpenLogicalChannel_ILjava_lang_String_I);
            return cb_iccOpenLogicalChannel_ILjava_lang_String_I;
        }

        /// <summary>
        /// AID arrives as a Java string reference that stays owned by the caller, hence
        /// DoNotTransfer. The byte[] from the managed method goes back as a new Java array
        /// reference.
        /// </summary>
        static IntPtr n_IccOpenLogicalChannel_ILjava_lang_String_I (IntPtr jnienv, IntPtr native__this, int slot, IntPtr native_AID, int p2)
        {
            global::Com.Talnevio.Chipsim.Impl.PbChipSIMDevice __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Impl.PbChipSIMDevice> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            string AID = JNIEnv.GetString (native_AID, JniHandleOwnership.DoNotTransfer);
            byte[] __ret = __this.IccOpenLogicalChannel (slot, AID, p2);
            return JNIEnv.NewArray (__ret);
        }
#pragma warning restore 0169

        [Android.Runtime.RegisterAttribute ("iccOpenLogicalChannel", "(ILjava/lang/String;I)[B", "GetIccOpenLogicalChannel_ILjava_lang_String_IHandler")]
        public virtual unsafe byte[] IccOpenLogicalChannel (int slot, string AID, int p2)
        {
            const string __id = "iccOpenLogicalChannel.(ILjava/lang/String;I)[B";

            // AID becomes a Java string local reference. The finally block deletes it whether the
            // call returns or throws, so repeated calls do not accumulate local references.
            IntPtr native_AID = JNIEnv.NewString (AID);
            try {
                global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [3];
                __args [0] = new global::Java.Interop.JniArgumentValue (slot);
                __args [1] = new global::Java.Interop.JniArgumentValue (native_AID);
                __args [2] = new global::Java.Interop.JniArgumentValue (p2);
                var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
                // TransferLocalRef lets GetArray release the returned array reference after
                // reading it into a managed byte[].
                return (byte[]) JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (byte));
            } finally {
                JNIEnv.DeleteLocalRef (native_AID);
            }
        }

        static Delegate cb_iccReset_I;
#pragma warning disable 0169
        static Delegate GetIccReset_IHandler ()
        {
            if (cb_iccReset_I == null)
                cb_iccReset_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPI_V) n_IccReset_I);
            return cb_iccReset_I;
        }

        /// <summary>
        /// Void result, so after the managed IccReset runs there is nothing to hand back to Java.
        /// </summary>
        static void n_IccReset_I (IntPtr jnienv, IntPtr native__this, int slot)
        {
            global::Com.Talnevio.Chipsim.Impl.PbChipSIMDevice __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Impl.PbChipSIMDevice> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            __this.IccReset (slot);
        }
#pragma warning restore 0169

        [Android.Runtime.RegisterAttribute ("iccReset", "(I)V", "GetIccReset_IHandler")]
        public virtual unsafe void IccReset (int slot)
        {
            const string __id = "iccReset.(I)V";

            global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
            __args [0] = new global::Java.Interop.JniArgumentValue (slot);
            _members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
        }

        static Delegate cb_iccTransmitApduLogicalChannel_IIIIIIILjava_lang_String_;
#pragma warning disable 0169
        static Delegate GetIccTransmitApduLogicalChannel_IIIIIIILjava_lang_String_Handler ()
        {
            if (cb_iccTransmitApduLogicalChannel_IIIIIIILjava_lang_String_ == null)
                cb_iccTransmitApduLogicalChannel_IIIIIIILjava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPIIIIIIIL_L) n_IccTransmitApduLogicalChannel_IIIIIIILjava_lang_String_);
            return cb_iccTransmitApduLogicalChannel_IIIIIIILjava_lang_String_;
        }

        /// <summary>
        /// Seven ints pass through unchanged. Only data needs conversion, from a caller-owned Java
        /// string, and the byte[] result goes back as a new Java array.
        /// </summary>
        static IntPtr n_IccTransmitApduLogicalChannel_IIIIIIILjava_lang_String_ (IntPtr jnienv, IntPtr native__this, int slot, int channel, int cla, int instruction, int p1, int p2, int p3, IntPtr native_data)
        {
            global::Com.Talnevio.Chipsim.Impl.PbChipSIMDevice __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Impl.PbChipSIMDevice> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            string data = JNIEnv.GetString (native_data, JniHandleOwnership.DoNotTransfer);
            byte[] __ret = __this.IccTransmitApduLogicalChannel (slot, channel, cla, instruction, p1, p2, p3, data);
            return JNIEnv.NewArray (__ret);
        }
#pragma warning restore 0169

        [Android.Runtime.RegisterAttribute ("iccTransmitApduLogicalChannel", "(IIIIIIILjava/lang/String;)[B", "GetIccTransmitApduLogicalChannel_IIIIIIILjava_lang_String_Handler")]
        public virtual unsafe byte[] IccTransmitApduLogicalChannel (int slot, int channel, int cla, int instruction, int p1, int p2, int p3, string data)
        {
            const string __id = "iccTransmitApduLogicalChannel.(IIIIIIILjava/lang/String;)[B";

            IntPtr native_data = JNIEnv.NewString (data);
            try {
                // Eight slots follow the (IIIIIIILjava/lang/String;) signature in order; for
                // example index 3 carries instruction and index 7 the string reference. Any
                // reordering sends the values to the wrong Java parameters.
                global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [8];
                __args [0] = new global::Java.Interop.JniArgumentValue (slot);
                __args [1] = new global::Java.Interop.JniArgumentValue (channel);
                __args [2] = new global::Java.Interop.JniArgumentValue (cla);
                __args [3] = new global::Java.Interop.JniArgumentValue (instruction);
                __args [4] = new global::Java.Interop.JniArgumentValue (p1);
                __args [5] = new global::Java.Interop.JniArgumentValue (p2);
                __args [6] = new global::Java.Interop.JniArgumentValue (p3);
                __args [7] = new global::Java.Interop.JniArgumentValue (native_data);
                var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
                return (byte[]) JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (byte));
            } finally {
                // Deleted in finally so the string reference is freed even when the Java call
                // throws.
                JNIEnv.DeleteLocalRef (native_data);
            }
        }

        /// <summary>
        /// Open has a handler and callback here, but its declaration is abstract and sits with the
        /// invoker's file, so the public method side of this pair has no body in this class.
        /// </summary>
        static Delegate cb_open_Ljava_lang_String_I;
#pragma warning disable 0169
        static Delegate GetOpen_Ljava_lang_String_IHandler ()
        {
            if (cb_open_Ljava_lang_String_I == null)
                cb_open_Ljava_lang_String_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLI_Z) n_Open_Ljava_lang_String_I);
            return cb_open_Ljava_lang_String_I;
        }

        /// <summary>
        /// A Java call to open lands here and runs the abstract Open. That reaches a managed
        /// subclass override, or the invoker's forward back into Java.
        /// </summary>
        static bool n_Open_Ljava_lang_String_I (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, int p1)
        {
            global::Com.Talnevio.Chipsim.Impl.PbChipSIMDevice __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Impl.PbChipSIMDevice> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
            bool __ret = __this.Open (p0, p1);
            return __ret;
        }
#pragma warning restore 0169
    }
}
