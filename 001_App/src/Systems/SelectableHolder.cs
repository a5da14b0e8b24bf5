/*
 * A global static slot for the currently inspected selected object.
 */
using App.DataTypes;
using App.DataTypes.Story;
using Game;

namespace App.Systems
{
    public static class SelectableHolder
    {
        public static object InspectedSelectedObject;
    }
}
