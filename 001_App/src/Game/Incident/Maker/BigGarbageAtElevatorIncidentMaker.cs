/*
 * Places random garbage objects in the hall of every lift block on the space station, then reports
 * the total garbage to the player. For each LIFT block, a weighted die picks how many objects to
 * add. Each object is chosen from garbageObjects, finished with EndBuild and flagged with
 * RequireDestroy. Its Garbage resource value is added to a running total. A storyteller message
 * and Made(0.05) follow only when that total is positive; otherwise the result is NotMade even if
 * objects were added.
 */
using App.BehaviourX;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using Common;
using Common.Ext;
using Common.Types;
using Common.UX;
using UnityEngine;

namespace App.Game.Incident.Maker
{
    [CreateAssetMenu(fileName = "BigGarbageAtElevatorIncidentMaker", menuName = "Game/IncidentMaker/BigGarbageAtElevatorIncidentMaker")]
    public class BigGarbageAtElevatorIncidentMaker : AbstractIncidentMaker
    {
        [SerializeField] private StoryStationObject[] garbageObjects;
        
        /// <summary>
        /// A fixed 0.05 that matches the score Make reports when it fires.
        /// </summary>
        public override Common.Types.RangeFloatValue PossibleNegativeScore { get; } =
            new Common.Types.RangeFloatValue
            {
                min = 0.05f,
                max = 0.05f
            };
        
        
        public override int AmountPer100Days => 3;
        
        public override IncidentMakerResult Make()
        {
            int count = 0;
            int garbage = 0;
            
            // If the OnExists callback never runs, garbage stays 0 and Make returns NotMade.
            Deps.SpaceStation.OnExists((instance) =>
            {
                // Facet takes (value, weight). The weights 1,2,4,8,4,2,1 total 22, so 8 objects
                // per lift is the most likely roll (8/22) and 1 or 64 the least likely (1/22
                // each).
                var countDice = new GameDice<int>()
                    .Facet(1, 1)
                    .Facet(2, 2)
                    .Facet(4, 4)
                    .Facet(8, 8)
                    .Facet(16, 4)
                    .Facet(32, 2)
                    .Facet(64, 1);
                
                instance.AllBlocks.ForEach((blockInfo) =>
                {
                    if (blockInfo.Type.Kind == StoryStationBlockKind.LIFT)
                    {
                        // The die is rolled separately for each lift block, so two lifts usually
                        // get different amounts.
                        int amount = countDice.Roll();
                        
                        for (int i = 0; i < amount; i++)
                        {
                            // An object is picked at random for every placement, so the same
                            // garbage type can appear more than once in a hall.
                            var objInfo = blockInfo.AddFreeObjectToHall(GameRandom.Default.OneOfEnumerable(garbageObjects));
                            
                            objInfo.EndBuild();
                            objInfo.RequireDestroy(force: true);
                            
                            // Objects without a Garbage resource are still placed but add nothing
                            // to the total.
                            if (objInfo.Resources.TryGet(StoryResource.Garbage, out var resource))
                            {
                                garbage += resource.Value;
                            }
                        }

                        count += amount;
                    }
                });
            });
            
            // The gate uses the summed garbage value, not the number of objects placed.
            if (garbage > 0)
            {
                Deps.Storyteller.GetOrDefault
                    ?.NewIncident(new GameIncident
                    {
                        ShowType = GameIncidentShowType.STORYTELLER_MESSAGE,
                        Title = L18N.T(
                            "gm.incident.big.garbage.at.elevator.tell",
                            RichTexts.Link(new GameResource(StoryResource.Garbage, garbage))
                        )
                    });
                return IncidentMakerResult.Made(0.05f);
            }
            
            return IncidentMakerResult.NotMade();
        }
    }
}
