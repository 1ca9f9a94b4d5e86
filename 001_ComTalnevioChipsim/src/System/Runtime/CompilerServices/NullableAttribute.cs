/*
 * Internal attribute storing a byte array of flags, applicable once per class, generic parameter,
 * event, field, parameter, property or return value.
 */
using System;

namespace System.Runtime.CompilerServices;

[AttributeUsage(
    AttributeTargets.Class |
    AttributeTargets.GenericParameter |
    AttributeTargets.Event |
    AttributeTargets.Field |
    AttributeTargets.Parameter |
    AttributeTargets.Property |
    AttributeTargets.ReturnValue,
    AllowMultiple = false,
    Inherited = false)]
internal sealed class NullableAttribute : Attribute
{
    public readonly byte[] NullableFlags;

    /// <summary>
    /// A single byte becomes a one-element array.
    /// </summary>
    public NullableAttribute(byte b) => NullableFlags = new byte[1] { b };

    public NullableAttribute(byte[] b) => NullableFlags = b;
}
