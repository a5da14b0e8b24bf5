/*
 * Compares one resource type in a chosen resource collection: its raw value, its value factor and
 * its very-need state. The collection comes from the source, which may be a visiting persona or a
 * station object info, and otherwise from the protagonist.
 */
using System;
using App.BehaviourX;
using App.DataTypes.Story;
using Common.DI;

namespace App.Game.Context {
    [Serializable]
    public class GameContextResource : IGameContextCondition {
        public GameContextCompareKind Compare;
        public StoryResource Type;
        public int? Value;
        public float? ValueFactor;
        public bool? IsVeryNeed;

        public bool IsTrue(object source = null) {
            GameResources resources;
            if (source is GamePersonaVisit visitor) {
                resources = visitor.Resources;
            } else if (source is GameSpaceStation.StationObjectInfo info) {
                resources = info.Resources;
            } else {
                resources = Deps.Protagonist.Apply(new DependencyExistsApplyHandle<GameResources, GameProtagonist>(it => it.Resources), null);
            }

            if (resources == null) {
                return false;
            }

            // If the resource type is not in the collection, the check is false even when no
            // comparison fields are set.
            if (resources.TryGet(Type, out GameResource resource)) {
                if (Value != null) {
                    var value = resource.Value;
                    // Compare is shared by the Value and ValueFactor checks, so both use the same
                    // comparison kind.
                    if (!GameContextCompareKinds.IsTrueForInteger(Compare, value, Value.Value)) {
                        return false;
                    }
                }

                if (ValueFactor != null) {
                    var valueFactor = resources.GetValueFactor(resource);
                    if (!GameContextCompareKinds.IsTrueForFloat(Compare, valueFactor, ValueFactor.Value)) {
                        return false;
                    }
                }

                // IsVeryNeed, when set, must equal the resource's current very-need state.
                if (IsVeryNeed != null && resource.IsVeryNeed() != IsVeryNeed.Value) {
                    return false;
                }

                return true;
            }

            return false;
        }
    }
}
