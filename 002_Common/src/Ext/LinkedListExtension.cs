using System;
using System.Collections.Generic;

namespace Common.Ext {
  public static class LinkedListExtension {
    /// <summary>
    /// Removes every item that matches, as List.RemoveAll; returns how many were removed.
    /// </summary>
    public static int RemoveAll<T>(this LinkedList<T> list, Predicate<T> match) {
      var removed = 0;
      var node = list.First;
      while (node != null) {
        var next = node.Next;
        if (match(node.Value)) {
          list.Remove(node);
          removed++;
        }
        node = next;
      }
      return removed;
    }
  }
}
