/*
 * Defines locally the attribute the compiler uses to set a default nullability for the members of
 * a type or method.
 */
using System;

namespace System.Runtime.CompilerServices
{
#pragma warning disable SA1402 // File may only contain a single class

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Delegate | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
    internal sealed partial class NullableContextAttribute : Attribute
    {
        /// <summary>
        /// Stores the single default state byte, which applies wherever no NullableAttribute
        /// overrides it.
        /// </summary>
        public NullableContextAttribute(byte i)
        {
            this.Flag = i;
        }
    }

#pragma warning restore SA1402 // File may only contain a single class
}
