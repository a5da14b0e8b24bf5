/*
 * Monster visitors keep all of the guest controller's behaviour except litter, which here is a
 * secretion with different odds and costs and no rating penalty.
 */
using System.Linq;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.Game.AI;
using Common;
using Common.Ext;
using Common.Unity;
using static App.Game.GameSpaceStation;
using UnityEngine;

namespace App.Game.AI
{
    public class MonsterStationVisitController : GuestStationVisitController
    {
        public MonsterStationVisitController(GamePersonaVisit visit) : base(visit) { }

        protected override void GarbageGenerate()
        {
            if (!universe) return;
            if (visit.StationPlaceWhere != GameStationPlaceWhere.BLOCK) return;
            if (visit.StationBlock?.Type.Kind != StoryStationBlockKind.COMMON) return;
            if (!visit.Resources.TryGet(universe.Get.Story.GarbageResource, out var desGarbageResource)) return;
            // Compared with guests, the threshold is 0.6 of the garbage scale, and the method
            // returns on a 55% roll, so about 45% of eligible calls continue.
            if (visit.Resources.GetValueFactor(desGarbageResource) <= 0.6f) return;
            if (GameRandom.Default.IsTrue(0.55f)) return;
            var garbage =
                GameRandom.Default.OneOfEnumerable(desGarbageResource.Type.ViewStationObjects.Where(stationObject => stationObject.Name.Contains("Monster Secretion")));
            if (garbage == null) return;
            if (garbage.Resources.TryGet(desGarbageResource.Type, out var objectGarbageResource))
            {
                visit.Think(new GamePersonaVisitThink(objectGarbageResource.GetLinkIcon(), "ugh...", 15));
                // Only a third of the object's amount is taken, and it is applied to the
                // secretion's own session resource effects rather than to the visitor's resources.
                desGarbageResource.Dec(objectGarbageResource.Value / 3, garbage.SessionSpec.ResourceEffects);
            }

            // Placement matches the guest version, but no rating is recorded.
            Dispatcher.InvokeAsync(() =>
            {
                visit.StationBlock.AddFreeObject(garbage,
                        visit.Result.MiniView.Transform.position + new Vector3(GameRandom.Default.Range(-0.35f, 0.35f), GameRandom.Default.Range(0.15f, 0.2f)),
                        visit.StationPlaceWhere)
                    .RequireDestroy();
            });
        }
    }
}
