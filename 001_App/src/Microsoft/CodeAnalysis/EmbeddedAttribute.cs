/*
 * A sealed internal marker attribute that is itself marked with EmbeddedAttribute.
 */
using System;

namespace Microsoft.CodeAnalysis
{
    [EmbeddedAttribute]
    sealed class EmbeddedAttribute : Attribute
    {
        public EmbeddedAttribute()
        {
        }
    }
}
