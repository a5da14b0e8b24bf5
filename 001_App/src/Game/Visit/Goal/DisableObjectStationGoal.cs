/*
 * Defines a prank goal in which a visitor switches off station objects that support being
 * disabled. IsAvailableNowFor gates the goal on a per-visit chance, and DeterminateNeed scores
 * switchable working objects by distance. StartSession disables the target at once, and EndSession
 * posts a notification and registers a crime. DoingAtNight separately rolls for every switchable
 * object on the station.
 */
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using StationObject = App.DataTypes.Story.StationObject;
using App.Game.Notification;
using App.Game.Violation;
using App.Game.Visit.Support;
using App.View;
using Common;
using Common.DI;
using Common.Ext;
using Common.GFX;
using Common.Types;
using Common.UX;
using TMPro;
using UnityEngine;
using static Common.Types.L18N;

namespace App.Game.Visit.Goal {

    [CreateAssetMenu(fileName = "DISABLE", menuName = "Persona/Goals/Disable")]
    public class DisableObjectStationGoal : AbstractStationGoal {

        public override int Weight => 5000;
        public override bool NoFee => true;

        public override bool CanUseBusyObjects => true;
        protected override StationObject.StoryStationObject.InteractKindVariant? InteractKindVariant => StationObject.StoryStationObject.InteractKindVariant.INTERACT;

        public override void DoingAtNight(GamePersonaVisit visit) {
            base.DoingAtNight(visit);
            if (visit.IsArrested || visit.IsKickedOut) return;
            
            // The night roll doubles the per-visit DisableChance, so the default 0.15 becomes 0.3
            // per object.
            float chance = visit.GetDataFloat("DisableChance", 0.15f) * 2f;
            var count = 0;

            Deps.SpaceStation.OnExists(instance => {
                foreach (var objectInfo in instance.AllObjects) {
                    // Only objects whose type supports switching and that are still enabled get a
                    // roll; each success switches one object off and adds it to the count for the
                    // notification.
                    if (objectInfo.Type.AbilitySwitchDisabled && objectInfo.Disabled == false) {
                        if (GameRandom.Default.IsTrue(chance)) {
                            objectInfo.Disabled = true;
                            count++;
                        }
                    }
                }
            });

            // The notification reports the count tallied inside the OnExists callback, including 0
            // when nothing was switched off.
            GM.Notify(new GameNotification {
                Message = T("gm.disable.objects.happens", count.Bolded())
            });
        }

        public override bool IsAvailableNowFor(GamePersonaVisit visit) {
            if (visit.IsArrested || visit.IsKickedOut) return false;

            var chance = visit.GetDataFloat("DisableChance", 0.15f);
            // A failed roll makes the goal unavailable for this check; at the default 0.15, about
            // 85% of checks return false before the base is asked.
            if (!GameRandom.Default.IsTrue(chance)) {
                return false;
            }

            return base.IsAvailableNowFor(visit);
        }

        public override GoalNeed DeterminateNeed(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo objectInfo, int step, int distance) {
            // Objects that are not in their normal state, lack the switch ability, are already
            // disabled or are broken give NONE; all others get a need scaled by distance through
            // OfDistance.
            if (!objectInfo.HasNormalState) {
                return GoalNeed.NONE;
            }
            if (!objectInfo.Type.AbilitySwitchDisabled) {
                return GoalNeed.NONE;
            }
            if (objectInfo.Disabled) {
                return GoalNeed.NONE;
            }
            if (objectInfo.IsBroken) {
                return GoalNeed.NONE;
            }
            return GoalNeed.OfDistance(distance);
        }

        public override bool StartSession(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo stationObjectInfo) {
			visit.Think(new GamePersonaVisitThink(null, RichTexts.Icon("plug-classic") + " " + L18N.T_RandomOfSerial("gm.visit.goal.disable.start"), 15));
            // The object goes off when the session starts rather than when it ends, so it stays
            // disabled for the whole session.
            stationObjectInfo.Disabled = true;
            return base.StartSession(visit, stationObjectInfo);
        }

        public override void EndSession(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo sessionObjectInfo) {
            
			GM.Notify(new GameNotification {
				Message = T("notification.prank.disable.happens", sessionObjectInfo.GetInspectedTitle().Bolded())
            });
            
            Deps.ViolatorManager.OnExists(instance => {
                instance.RegisterCrime(visit, this);
            });
            
            base.EndSession(visit, sessionObjectInfo);
        }

        public override int GetSessionTimeFor(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo objectInfo) {
            return GameRandom.Default.Range(5, 15);
        }

    }

}
