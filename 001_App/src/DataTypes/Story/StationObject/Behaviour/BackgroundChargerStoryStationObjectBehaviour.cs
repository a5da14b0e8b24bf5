/*
 * Station object behaviour that moves one resource out of its own object into other objects of the
 * same block on ticks whose minute is divisible by everyMinutes. Each eligible sibling receives
 * the increase its own resources allow for chargeAmount, and only while the charger's Has check
 * passes for that amount. Both sides are notified of the transfer. ToRichText builds the localized
 * description of the interval and the charged amount.
 */
using System;
using App.BehaviourX;
using App.Game;
using static App.Game.GameSpaceStation;
using Common.Types;
using Common.UX;
using UnityEngine;

namespace App.DataTypes.Story.StationObject.Behaviour {
    /// <summary>
    /// A background charger for other station objects 
    /// Charger charges other Station objects using device it has itself by periodic tic
    /// </summary>
    [CreateAssetMenu(fileName = "BackgroundChargerStoryStationObjectBehaviour", 
        menuName = "Story/Station Object Behaviour/BackgroundChargerStoryStationObjectBehaviour", order = 23)]
    public class BackgroundChargerStoryStationObjectBehaviour : AbstractStoryStationObjectBehaviour {
        [SerializeField] StoryResource resource;
        [SerializeField] int everyMinutes = 10;
        [SerializeField] int chargeAmount = 1;

        public override void Tick(StationObjectInfo objectInfo) {
            if (objectInfo.Disabled) {
                return;
            }

            if (objectInfo.IsBroken) {
                return;
            }
            
            // Runs on every tick whose current minute is a multiple of everyMinutes; with 10 that
            // is minutes 0, 10, 20 and so on. everyMinutes must be nonzero, as integer modulo by
            // zero throws.
            if (GameDate.Now.Minute % everyMinutes == 0) {
                int producedSum = 0;
                
                foreach (StationObjectInfo sibling in objectInfo.Block.Objects) {
                    // Skips the charger itself, objects of the charger's own type, and any sibling
                    // that is disabled, broken or not in its normal state.
                    if (sibling.HasNormalState && !sibling.Disabled && !sibling.IsBroken && sibling != objectInfo && sibling.Type != objectInfo.Type) {
                        if (sibling.Resources.TryGet(resource, out GameResource chargingResource)) {
                            // The increase is decided by the sibling's own resource rules for
                            // chargeAmount and may be zero, in which case nothing moves.
                            int inc = chargingResource.GetIncChange(chargeAmount, sibling.Resources);
                            // Siblings that store or produce the resource are left alone, and the
                            // amount is deducted from the charger before it is added to the
                            // sibling.
                            if (inc > 0 && !sibling.IsStorageFor(resource) && !sibling.IsProducerFor(resource) && objectInfo.Resources.Has(resource, inc)) {
                                objectInfo.Resources.Inc(resource, -inc);
                                sibling.Resources.Inc(resource, inc);
                                sibling.View.Notify(new GameResource(resource, inc));
                                producedSum += inc;
                            }
                        }
                    }
                }

                // The charger shows one combined negative notification, so two siblings charged 1
                // each produce a single -2.
                if (producedSum>0) {
                    objectInfo.View.Notify(new GameResource(resource, -producedSum));
                }
            }
        }

        public override string ToRichText(StationObjectInfo context = null) {
            RichTextBuilder resultBuilder = new RichTextBuilder();

            resultBuilder.AppendBolded(L18N.T("gm.background.charger.behaviour.title"));
            
            resultBuilder.AppendLine().Append(L18N.T("time.every.min.label", RichTexts.Bolded(everyMinutes)));
            resultBuilder.AppendLine().Append($"  {L18N.T("gm.background.charger.behaviour.what.label", RichTexts.Link(new GameResource(resource, chargeAmount)))}");
            
            return resultBuilder.ToString();
        }
    }
}
