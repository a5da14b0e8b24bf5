/*
 * Defines locally the attribute the C# compiler emits to record the nullability of reference
 * types.
 */
using System;

namespace System.Runtime.CompilerServices
{
#pragma warning disable SA1402 // File may only contain a single class

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Event | AttributeTargets.Field | AttributeTargets.GenericParameter | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue, AllowMultiple = false, Inherited = false)]
    internal sealed partial class NullableAttribute : Attribute
    {
        /// <summary>
        /// A single byte applies one nullability state to the whole type, stored as a one-element
        /// array.
        /// </summary>
        public NullableAttribute(byte i)
        {
            this.NullableFlags = new byte[] { i };
        }

        /// <summary>
        /// An array gives one state per part of a constructed type and is kept as passed, without
        /// copying.
        /// </summary>
        public NullableAttribute(byte[] i)
        {
            this.NullableFlags = i;
        }
    }
#pragma warning restore SA1402 // File may only contain a single class
}
