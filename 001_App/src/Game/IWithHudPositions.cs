/*
 * Supplies a 2D position used for HUD placement.
 */
using UnityEngine;

namespace App.Game
{
    public interface IWithHudPositions
    {
        Vector2 GetHudPosition();
    }
}
