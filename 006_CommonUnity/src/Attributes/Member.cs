/*
 * Field-only attribute holding a name, fixed at construction and null when omitted, plus Required
 * and OnlyFirstLevel flags settable by name.
 */
using System;
using UnityEngine;

namespace Common.Unity.Attributes
{
    [AttributeUsage(AttributeTargets.Field)]
    public class Member : Attribute
    {
        public string Name { get; }
        public bool Required { get; set; }
        public bool OnlyFirstLevel { get; set; }

        public Member(string name = null)
        {
            Name = name;
        }
    }
}
