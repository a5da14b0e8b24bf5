/*
 * Declares a field-only marker attribute with no members, and an enum where several names alias
 * three base values.
 */
using System;

namespace Common.Unity.Attributes
{
  public enum AutowiredType {
    SELF, CHILDREN, PARENT,
    Self = SELF, SelfChildren = CHILDREN, Descendant = CHILDREN, InParent = PARENT, Ancestor = PARENT,
    Editor = SELF, Weak = 8, ContextLookup = 16, GetOnly = 32
  }

  [AttributeUsage(AttributeTargets.Field)]
  public class Dep : Attribute
  {
  }
}
