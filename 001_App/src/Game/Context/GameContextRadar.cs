/*
 * Checks the radar against optional conditions. The amounts of the listed resources spent on every
 * iteration, the current cycle number, whether a cycle is running, and its status must all pass.
 * Compare is shared by the resource and cycle comparisons.
 */
using System;
using App.BehaviourX;
using App.Game.Radar;
using Common.DI;

namespace App.Game.Context {
    [Serializable]
    public class GameContextRadar : IGameContextCondition {
        public GameContextCompareKind Compare;
        public int? Cycle;
        public GameRadarCycleStatus? CycleStatus;
        public bool? Launched;
        public GameResources Resources;

        public bool IsTrue(object source = null) {
            if (!Deps.Radar.Exists) {
                return false;
            }

            if (Resources != null) {
                // A resource the radar doesn't spend counts as 0, and it is compared with the
                // amount given in Resources.
                foreach (var resource in Resources) {
                    var value = 0;
                    if (Deps.Radar.Get.SpendEveryIterationResources.TryGet(resource, out GameResource radarResource)) {
                        value = radarResource.Value;
                    }

                    if (!GameContextCompareKinds.IsTrueForInteger(Compare, value, resource.Value)) {
                        return false;
                    }
                }
            }

            bool CheckCycle() {
                if (!Cycle.HasValue) {
                    return true;
                }

                // With no current cycle the number is -1. For example, Cycle 0 with GT_EQ gives -1
                // >= 0, which is false before any launch.
                var value = Deps.Radar.Apply(new DependencyExistsApplyHandle<int, GameRadar>(it => it.CurrentCycle?.Number ?? -1), -1);
                return Compare switch {
                    GameContextCompareKind.GT => value > Cycle,
                    GameContextCompareKind.GT_EQ => value >= Cycle,
                    GameContextCompareKind.LE => value < Cycle,
                    GameContextCompareKind.LE_EQ => value <= Cycle,
                    _ => value == Cycle
                };
            }

            if (!CheckCycle()) {
                return false;
            }

            // Launched is true exactly when a current cycle exists.
            if (Launched != null && (Deps.Radar.Get.CurrentCycle != null) != Launched) {
                return false;
            }

            // Without a current cycle the status is null, so any set CycleStatus fails.
            if (CycleStatus != null && CycleStatus != Deps.Radar.Get.CurrentCycle?.Status) {
                return false;
            }

            return true;
        }
    }
}
