/*
 * Matches the current story's name against Name, ignoring case, and a null Name always passes.
 */
using System;
using Common.DI;
using Common.Unity.Ext;

namespace App.Game.Context {
    [Serializable]
    public class GameContextStory : IGameContextCondition {
        public string Name;

        public bool IsTrue(object source = null) {
            if (Name != null) {
                // Without a story the Apply fallback is null, so any set Name fails.
                if (!string.Equals(Name, Deps.Story.Apply(new DependencyExistsApplyHandle<string, App.DataTypes.Story.Story>(it => it.GetName()), null), StringComparison.InvariantCultureIgnoreCase)) {
                    return false;
                }
            }

            return true;
        }
    }
}
