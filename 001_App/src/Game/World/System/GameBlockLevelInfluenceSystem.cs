/*
 * Makes visitors react to the level of a configured resource in the block they are in, and keeps
 * idle walkers out of high-level blocks. Each tick it visits every block except gateways, lifts
 * and roots and reads the block's level for the resource. For every option whose level matches,
 * each visitor in the block is rolled against the option's chance. On a hit the visitor ends its
 * session, gets the option's resource effects, may think a capped phrase, and is then given the
 * escape goal. A static filter on IdleWalkStationObjectGoal is added in Initialize and removed in
 * OnDestroyInstance.
 */
using System.Collections.Generic;
using App.BehaviourX;
using App.DataTypes.Story;
using App.Game.Visit.Goal;
using App.Game.Visit.Support;
using Common;
using Common.DI;
using Common.Types;
using Common.Unity;
using UnityEngine;

namespace App.Game.World.System
{
    /// <summary>
    /// One reaction to one level index: a per-visitor chance, an optional phrase key and optional
    /// resource effects.
    /// </summary>
    [global::System.Serializable]
    public class GameBlockLevelSystemOption
    {
        [SerializeField] private int level = 0;

        /// <summary>
        /// Passed to IsTrue once per visitor per tick while the visitor stays in a matching block.
        /// </summary>
        [SerializeField] private float chance = 0.5f;
        [SerializeField] private string phrase;
        [SerializeField] private GameResources effects;

        public int Level => this.level;
        public float Chance => this.chance;
        public string Phrase => this.phrase;
        public GameResources Effects => this.effects;
    }
    
    [CreateAssetMenu(fileName = "GameBlockLevelInfluenceSystem", menuName = "GameWorld/System/GameBlockLevelInfluenceSystem")]
    public class GameBlockLevelInfluenceSystem : GameWorldSystem
    {
        [SerializeField] private StoryResource resource;
        [SerializeField] private GameBlockLevelSystemOption[] options;
        /// <summary>
        /// Blocks whose level index for the resource is at or above this value are excluded from
        /// idle walks.
        /// </summary>
        [SerializeField] private int idleExcludeMinLevel = 999;

        public override GameWorldSystemKind TickKind => GameWorldSystemKind.GAME_BACKGROUND_LOW_PRIORITY;

        protected override void Initialize()
        {
            base.Initialize();
            // The filter is a static event, so it must be removed in OnDestroyInstance, or the
            // handler stays attached after this system is gone.
            IdleWalkStationObjectGoal.ExcludeFilter += this.ExcludeFilterForIdleWalk;
        }

        public override void OnDestroyInstance()
        {
            base.OnDestroyInstance();
            IdleWalkStationObjectGoal.ExcludeFilter -= this.ExcludeFilterForIdleWalk;
        }

        private bool ExcludeFilterForIdleWalk(GamePersonaVisit visit, GameSpaceStation.StationBlockInfo blockInfo)
        {
            // With no resource configured, no block is excluded.
            if (this.resource == null) return false;
            
            if (blockInfo.GetLevel(this.resource).Index >= this.idleExcludeMinLevel)
                return true;

            return false;
        }

        /// <summary>
        /// Buffer reused for every block and cleared before each fill, so it does not grow per
        /// tick.
        /// </summary>
        private readonly List<GamePersonaVisit> visits = new List<GamePersonaVisit>(150);
        protected override void Tick(GameWorld gameWorld)
        {
            // Nothing is done until a resource and at least one option are configured.
            if (this.resource == null || this.options == null || this.options.Length == 0)
                return;
            
            Deps.SpaceStation.OnExists(spaceStation =>
            {
                foreach (var blockInfo in spaceStation.AllBlocks)
                {
                    var blockKind = blockInfo.Type.Kind;
                    if (blockKind is StoryStationBlockKind.GATEWAY or StoryStationBlockKind.LIFT or StoryStationBlockKind.ROOT)
                        continue;
                    
                    var level = blockInfo.GetLevel(this.resource);
                    var effected = 0;
                    // Caps the phrases per block per tick at five times the pattern size; a size
                    // of 3 allows 15.
                    var maxEffected = blockInfo.Variant.Pattern.Size * 5;
                    
                    this.visits.Clear();
                    blockInfo.ExtractVisits(this.visits);
                    
                    for (var optionIndex = 0; optionIndex < this.options.Length; optionIndex++)
                    {
                        var option = this.options[optionIndex];
                        // Options whose level matches all apply, each with its own roll.
                        if (option.Level != level.Index)
                            continue;
                        
                        foreach (var visit in this.visits)
                        {
                            if (visit.IsVisitor && GameRandom.Default.IsTrue(option.Chance))
                            {
                                // Visitors already escaping a block are skipped so they are not
                                // given a new escape target.
                                if (visit.CurrentTarget?.Goal is EscapeFromBlockStationGoal)
                                    continue;
                                
                                Dispatcher.Invoke(() =>
                                {
                                    visit.EndSession(true, true);
                                });
                                if (option.Effects.IsNotEmpty())
                                {
                                    // For example, a resource named "Noise" at level 2 gives
                                    // "effect.by.block.level.of.noise.on.2", tagged with the
                                    // block's Uid.
                                    var optionName = "effect.by.block.level.of." + this.resource.Name.ToLower() + ".on." + level.Index;
                                    visit.PutResources(option.Effects, optionName, blockInfo.Uid);
                                }

                                if (string.IsNullOrEmpty(option.Phrase) == false)
                                {
                                    // Only phrases count toward the cap; effects and escape goals
                                    // are applied to every hit.
                                    if (effected < maxEffected)
                                    {
                                        effected += 1;
                                        visit.Think(new GamePersonaVisitThink(this.resource.ViewUiIcon, L18N.T_RandomOfSerial(option.Phrase, 1)));
                                    }
                                }

                                Dispatcher.InvokeAsync(() =>
                                {
                                    visit.ApplyTarget(Goals.ESCAPE_FROM_LEVELED_BLOCK.GetOverridedTargetAtSelect(visit, new GamePersonaTarget(visit, Goals.ESCAPE_FROM_LEVELED_BLOCK)
                                    {
                                        Argument = this.resource.Name
                                    }));
                                });
                            }
                        }
                    }
                }
            });
        }
    }
}
