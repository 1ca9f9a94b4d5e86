/*
 * Declares an empty sealed internal attribute type with default usage settings.
 */
using System;

namespace Microsoft.CodeAnalysis;

internal sealed class EmbeddedAttribute : Attribute
{
}
