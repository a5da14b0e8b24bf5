/*
 * Provides an inventory title, type, object code and weight.
 */
namespace App.Game.Inventory
{
    public interface IGameInventoriable
    {
        string GetInventoryTitle();
        string GetInventoryType();
        string GetInventoryObjectCode();
        int GetInventoryWeight();
    }
}
