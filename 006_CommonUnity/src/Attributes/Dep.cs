using System;

namespace Common.Unity.Attributes
{
  public enum AutowiredType { SELF, CHILDREN, PARENT }

  /// <summary>
  /// Marks a field as a dependency; it carries no settings of its own.
  /// </summary>
  [AttributeUsage(AttributeTargets.Field)]
  public class Dep : Attribute
  {
  }
}
