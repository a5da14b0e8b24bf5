/*
 * Represents an inventory entry as a Type and ObjectCode pair and resolves it to the real object
 * through GameInventory, which supplies its title and weight. Equality and hashing use only that
 * pair.
 */
using System;

namespace App.Game.Inventory {
public class GameInventoryItem : IGameInventoriable {
#region Verified

public string Type;
public string ObjectCode;

public bool IsType<T>() {
    return GameInventory.IsType<T>(this);
}

public T GetObjectOf<T>() {
    return GameInventory.GetObjectOf<T>(this);
}

public IGameInventoriable GetObjectOf() {
    return GameInventory.GetObjectOf(this);
}

public string GetInventoryTitle() {
    // The object is resolved anew on each call.
    return GetObjectOf().GetInventoryTitle();
}

public string GetInventoryType() {
    return Type;
}

public string GetInventoryObjectCode() {
    return ObjectCode;
}

public int GetInventoryWeight() {
    return GetObjectOf().GetInventoryWeight();
}

protected bool Equals(GameInventoryItem other) {
    return Type == other.Type && ObjectCode == other.ObjectCode;
}

public override bool Equals(object obj) {
    if (ReferenceEquals(null, obj)) return false;
    if (ReferenceEquals(this, obj)) return true;
    // Runtime types must match exactly, so a subclass instance never equals a base instance with
    // the same pair.
    if (obj.GetType() != this.GetType()) return false;
    return Equals((GameInventoryItem) obj);
}

public override int GetHashCode() {
    return HashCode.Combine(Type, ObjectCode);
}

#endregion

/// <summary>
/// Count and UpdatedAt are ignored by Equals and GetHashCode.
/// </summary>
public int Count = 1;
public GameDate UpdatedAt = GameDate.Empty;
}
}
