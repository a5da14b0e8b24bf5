/*
 * Gives assistant visitors a controller type of their own that behaves exactly like the guest
 * controller.
 */
using App.Game.Visit;
using App.Game.Visit.Support;
using App.View;
using Common;
using Common.Unity;
using Common.Unity.Ext;
using UnityEngine;

namespace App.Game.AI {
    public class AssistantStationVisitController : GuestStationVisitController {

        public AssistantStationVisitController(GamePersonaVisit visit) : base(visit) { }

    }
}
