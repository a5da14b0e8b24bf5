/*
 * A method-only attribute that holds one string, set by its constructor and read-only from
 * outside.
 */
using System;

namespace Common.Unity.Attributes
{
  [AttributeUsage(AttributeTargets.Method)]
  public class OnAction : Attribute
  {
    public string Member { get; private set; }

    public OnAction(string member)
    {
      this.Member = member;
    }
  }
}
