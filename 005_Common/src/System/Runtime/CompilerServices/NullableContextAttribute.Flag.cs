/*
 * Declares the readonly byte Flag on the internal NullableContextAttribute.
 */
namespace System.Runtime.CompilerServices
{
    internal sealed partial class NullableContextAttribute
    {
        public readonly byte Flag;
    }
}
