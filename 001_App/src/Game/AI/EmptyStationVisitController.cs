/*
 * Drives a visitor with no candidate targets: whenever it stands outside a ROOT block, each Tick
 * moves it to the station's root block and hides its mini view. Having no candidates, target
 * choice always falls back to home or exit.
 */
using System.Collections.Generic;
using System.Linq;
using App.DataTypes.Story;
using App.Game.Visit;
using App.Game.Visit.Goal;
using App.Game.Visit.Support;

namespace App.Game.AI {
    public class EmptyStationVisitController : AbstractStationVisitController {

        public EmptyStationVisitController(GamePersonaVisit visit) : base(visit) { }

        protected override void DoAdditionalAction() {

            base.DoAdditionalAction();

            if (this.visit.StationBlock?.Type.Kind != StoryStationBlockKind.ROOT) {

                var rootBlock = Deps.SpaceStation.GetOrDefault?.RootBlock;
                if (rootBlock != null) {

                    this.visit.ToStation(rootBlock);
                    this.visit.Result.MiniView.gameObject.SetActive(false);
                }
            }
        }

        protected override IEnumerable<GamePersonaTarget> FindNewTargets() {

            return Enumerable.Empty<GamePersonaTarget>();
        }

    }
}
