/*
 * A class-only attribute with one settable flag, false unless set.
 */
using System;

namespace Common.Unity.Attributes
{
  [AttributeUsage(AttributeTargets.Class)]
  public class UseInjectionOnlyInEditor : Attribute
  {
    public bool WithoutEventBinding { get; set; }
  }
}
