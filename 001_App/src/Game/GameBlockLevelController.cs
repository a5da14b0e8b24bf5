/*
 * On every "Tick", checks each station block except root, gateway and lift blocks for its level of
 * one story resource. For each option whose Level equals that level index, each visiting persona
 * that passes the option's chance and is not already escaping ends its session and gets the
 * option's effects. It may also think the option's phrase, and it is sent on the
 * escape-from-leveled-block goal. The controller also hooks idle walking so that blocks at or
 * above idleExcludeMinLevel are skipped. Awake and OnDestroy attach and detach both handlers.
 */
using System;
using App.DataTypes;
using App.DataTypes.Story;
using App.Game.Visit;
using App.Game.Visit.Goal;
using App.Game.Visit.Support;
using App.Game.World.System;
using Common;
using Common.Ext;
using Common.Types;
using UnityEngine;

namespace App.Game {
    [Obsolete("Use GameBlockLevelInfluenceSystem instead")]
    public class GameBlockLevelController : MonoBehaviour {
        /// <summary>
        /// A block is left out of idle walks once its level index reaches this value, so with the
        /// default 999 that takes level 999.
        /// </summary>
        [SerializeField] private int idleExcludeMinLevel = 999;
        [SerializeField] private StoryResource resource;
        [SerializeField] private GameBlockLevelSystemOption[] options;
        
        private void Awake() {
            GameUniverse.Triggers.On("Tick", this.Tick);

            // This is a static event, so OnDestroy has to remove the handler or a destroyed
            // controller would still be called.
            IdleWalkStationObjectGoal.ExcludeFilter += ExcludeFilterForIdleWalk;
        }

        private void OnDestroy() {
            IdleWalkStationObjectGoal.ExcludeFilter -= ExcludeFilterForIdleWalk;
            
            GameUniverse.Triggers.Off("Tick", this.Tick);
        }

        private bool ExcludeFilterForIdleWalk(GamePersonaVisit visit, GameSpaceStation.StationBlockInfo blockInfo) {
            if (!resource) return false;

            // With idleExcludeMinLevel 3, a block at level index 3 or 4 is excluded and one at
            // index 2 is not.
            if (blockInfo.GetLevel(resource).Index >= idleExcludeMinLevel) return true;
            
            return false;
        }
        
        private void Tick() {
            if (!resource) return;
            
            if (options == null || options.Length == 0) return;

            App.Deps.SpaceStation.OnExists(spaceStation => {
                foreach (var block in spaceStation.AllBlocks) {
                    // These structural block kinds never send visitors away.
                    switch (block.Type.Kind) {
                        case StoryStationBlockKind.ROOT:
                        case StoryStationBlockKind.GATEWAY:
                        case StoryStationBlockKind.LIFT:

                            continue;
                    }

                    var nowLevel = block.GetLevel(resource);
                    var notifyCount = 0;
                    // The counter is per block and shared by all options. A pattern size of 4
                    // allows 20 phrases per tick, and later visitors still escape but think
                    // nothing.
                    var notifyMaxCount = block.Variant.Pattern.Size * 5;
                    
                    options.ForEach(option => {
                        if (option.Level != nowLevel.Index) return;
                        
                        foreach (var persona in block.FindVisits()) {
                            if (!persona.Race.Species.Data.IsVisitor) continue;
                            if (!GameRandom.Default.IsTrue(option.Chance)) continue;

                            // Visitors already on an escape goal are skipped, so they aren't ended
                            // and re-targeted on every tick.
                            if (persona.CurrentTarget?.Goal is EscapeFromBlockStationGoal) continue;
                            
                            persona.EndSession(true, true);

                            if (option.Effects.IsNotEmpty()) {
                                // A resource named "Noise" at level index 2 gives
                                // "effect.by.block.level.of.noise.on.2".
                                var effectId = "effect.by.block.level.of." + resource.Name.ToLower() + ".on." + nowLevel.Index;

                                persona.PutResources(option.Effects, effectId, block.Uid);
                            }

                            if (!string.IsNullOrEmpty(option.Phrase) && notifyCount < notifyMaxCount) {
                                notifyCount++;

                                persona.Think(
                                    new GamePersonaVisitThink(
                                        resource.ViewUiIcon,
                                        L18N.T_RandomOfSerial(option.Phrase),
                                        timeInSeconds: 15
                                    )
                                );
                            }
                            
                            persona.ApplyTarget(
                                Goals.ESCAPE_FROM_LEVELED_BLOCK.GetOverridedTargetAtSelect(
                                    persona,
                                    new GamePersonaTarget(persona, Goals.ESCAPE_FROM_LEVELED_BLOCK) {
                                        Argument = resource.Name
                                    }
                                )
                            );
                        }
                    });
                }
            });
        }
    }
}
