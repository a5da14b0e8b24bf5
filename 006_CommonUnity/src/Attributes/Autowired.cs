/*
 * Field-only attribute that records an AutowiredType, which is SELF unless the constructor is
 * given another, plus a Required flag settable by name.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Common.Unity.Attributes
{
    [AttributeUsage(AttributeTargets.Field)]
    public class Autowired : Attribute
    {
        public AutowiredType Type { get; set; }
        public bool Required { get; set; }

        public Autowired(AutowiredType type = AutowiredType.SELF)
        {
            Type = type;
        }
    }
}
