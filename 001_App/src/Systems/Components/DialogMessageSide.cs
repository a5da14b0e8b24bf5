/*
 * Which side a dialog message appears on: left or right.
 */
using UnityEngine;

namespace Systems.Components
{
    public enum DialogMessageSide
    {
        LEFT,
        RIGHT
    }
}
