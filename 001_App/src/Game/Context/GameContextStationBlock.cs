/*
 * Counts the blocks of the space station whose kind is in Kinds and whose floor is Floor, then
 * compares the count with Count.
 */
using System;
using System.Linq;
using App.DataTypes.Story;
using Common.DI;

namespace App.Game.Context {
    [Serializable]
    public class GameContextStationBlock : IGameContextCondition {
        public GameContextCompareKind Compare;
        public int Count;
        public StoryStationBlockKind[] Kinds;
        public int? Floor;

        public bool IsTrue(object source = null) {
            if (!Deps.SpaceStation.Exists) {
                return false;
            }

            var value = Deps.SpaceStation.Get.AllBlocks.Count(info => {
                // A null Kinds or Floor accepts every block, while an empty Kinds array accepts
                // none.
                if (Kinds != null && !Kinds.Contains(info.Type.Kind)) {
                    return false;
                }

                if (Floor != null && info.Floor != Floor) {
                    return false;
                }

                return true;
            });

            return GameContextCompareKinds.IsTrueForInteger(Compare, value, Count);
        }
    }
}
