/*
 * Declares the internal marker attribute the compiler uses to tag embedded types.
 */
using System;

namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : Attribute { }
}
