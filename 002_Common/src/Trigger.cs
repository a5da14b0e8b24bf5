/*
 * Runs a named event hub that keeps listeners for each trigger name in three maps: ones that get
 * the name and an argument, ones that take no arguments, and one-shot ones. On, Once and Off add
 * or remove delegates and return the same instance so calls can be chained. Invoke looks up all
 * three maps for the name. When the constructor is given names, every method rejects any other
 * name.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Common {
  public delegate void Trigger(string triggerName, object arg);
  public delegate void SimpleTrigger();

  public class Triggers {
    public bool Disabled { get; set; } = false;
    /// <summary>
    /// An empty set means no restriction: any trigger name is accepted.
    /// </summary>
    private readonly ISet<string> _allowedNames = new HashSet<string>();
    private readonly IDictionary<string, Trigger> _triggers = new ConcurrentDictionary<string, Trigger>();
    private readonly IDictionary<string, SimpleTrigger> _simpleTriggers = new ConcurrentDictionary<string, SimpleTrigger>();
    private readonly IDictionary<string, Trigger> _onceTriggers = new ConcurrentDictionary<string, Trigger>();
    public Triggers(params string[] allowedNames) {
      if (allowedNames != null) {
        foreach(var name in allowedNames) {
          _allowedNames.Add(name);
        }
      }
    }
    public Triggers On(string triggerName, Trigger action) {
      if (_allowedNames.Count > 0 && !_allowedNames.Contains(triggerName)) { throw new ArgumentException("Invalid trigger name - " + triggerName, "triggerName"); }
      // The key is seeded with null first because reading a missing key through the IDictionary
      // indexer throws. Combining null with a delegate then yields just that delegate.
      if (!_triggers.ContainsKey(triggerName)) { _triggers[triggerName] = null; };
      _triggers[triggerName] += action;
      return this;
    }
    public Triggers On(string triggerName, SimpleTrigger action) {
      if (_allowedNames.Count > 0 && !_allowedNames.Contains(triggerName)) { throw new ArgumentException("Invalid trigger name - " + triggerName, "triggerName"); }
      if (!_simpleTriggers.ContainsKey(triggerName)) { _simpleTriggers[triggerName] = null; };
      _simpleTriggers[triggerName] += action;
      return this;
    }
    /// <summary>
    /// Once-listeners live in their own map and are dropped as a group after the first Invoke of
    /// that name.
    /// </summary>
    public Triggers Once(string triggerName, Trigger action) {
      if (_allowedNames.Count > 0 && !_allowedNames.Contains(triggerName)) { throw new ArgumentException("Invalid trigger name - " + triggerName, "triggerName"); }
      if (!_onceTriggers.ContainsKey(triggerName)) { _onceTriggers[triggerName] = null; };
      _onceTriggers[triggerName] += action;
      return this;
    }
    public Triggers Off(string triggerName, Trigger action) {
      if (_allowedNames.Count > 0 && !_allowedNames.Contains(triggerName)) { throw new ArgumentException("Invalid trigger name - " + triggerName, "triggerName"); }
      // Off clears the delegate from both the persistent map and the one-shot map. Removing the
      // last delegate leaves a null entry, which Invoke skips.
      if (_triggers.ContainsKey(triggerName)) { _triggers[triggerName] -= action; }
      if (_onceTriggers.ContainsKey(triggerName)) { _onceTriggers[triggerName] -= action; }
      return this;
    }
    public Triggers Off(string triggerName, SimpleTrigger action) {
      if (_allowedNames.Count > 0 && !_allowedNames.Contains(triggerName)) { throw new ArgumentException("Invalid trigger name - " + triggerName, "triggerName"); }
      if (_simpleTriggers.ContainsKey(triggerName)) { _simpleTriggers[triggerName] -= action; }
      return this;
    }

    public Triggers Clear() {
      _triggers.Clear();
      _simpleTriggers.Clear();
      _onceTriggers.Clear();
      return this;
    }
    public Triggers Invoke(string triggerName, object arg = null) {
      if (_allowedNames.Count > 0 && !_allowedNames.Contains(triggerName)) { throw new ArgumentException("Invalid trigger name - " + triggerName, "triggerName"); }
      // The Disabled check comes after name validation, so an unknown name still throws while
      // disabled.
      if (Disabled) { return this; }

      Execution.RunSafe(() => {
        // The order is fixed: one-shot listeners first, then argument-less ones, then full ones.
        // The whole one-shot entry for the name is then removed.
        if (_onceTriggers.TryGetValue(triggerName, out var onceListener)) {
          if (onceListener != null) { onceListener(triggerName, arg); }
          _onceTriggers.Remove(triggerName);
        }
        if (_simpleTriggers.TryGetValue(triggerName, out var simpleTrigger)) {
          if (simpleTrigger != null) { simpleTrigger(); }
        }
        if (_triggers.TryGetValue(triggerName, out var trigger)) {
          if (trigger != null) { trigger(triggerName, arg); }
        }
      });
      return this;
    }
  }
}
