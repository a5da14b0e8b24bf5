/*
 * Describes an item by ID, names, a Unity sprite icon and an optional color.
 */
using UnityEngine;

namespace Common.Types
{
    public interface ILinkable
    {
        string GetLinkID();
        string GetLinkName();
        string GetLinkSignName();
        Sprite GetLinkIcon();
        Color? GetLinkColor();
    }
}
