/*
 * Declares the readonly NullableFlags byte array on the internal NullableAttribute.
 */
namespace System.Runtime.CompilerServices
{
    internal sealed partial class NullableAttribute
    {
        public readonly byte[] NullableFlags;
    }
}
