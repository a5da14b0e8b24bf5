/*
 * On each "Tick" trigger, checks every contract that is now in working time and whose visit is not
 * already heading to the work goal. If at least one station work object gives the work goal a
 * positive weight for that visit, it ends the visit's session and clears its target.
 */
using App.Game;
using App.Game.Visit.Goal;
using UnityEngine;

namespace App.Systems
{
    public class GameCoworkerController : MonoBehaviour
    {
        private void Awake()
        {
            // Paired with the Off call in OnDestroy so a destroyed controller stops receiving
            // ticks.
            GameUniverse.Triggers.On("Tick", this.Tick);
        }

        private void OnDestroy()
        {
            GameUniverse.Triggers.Off("Tick", this.Tick);
        }

        private void Tick()
        {
            var spaceStation = Deps.SpaceStation.Get;
            foreach (var contract in Deps.Universe.Get.HumanResources.FindAllContracts())
            {
                if (contract.Spec.IsNowWorkingTime())
                {
                    if (contract.Visit.CurrentTarget?.Goal != Goals.WORK)
                    {
                        var hasWorkObject = false;
                        foreach (var it in spaceStation.AllObjectsForWork)
                        {
                            // One object with weight above zero is enough, so the loop stops at
                            // the first match.
                            if (Goals.WORK != null && Goals.WORK.DeterminateNeed(contract.Visit, it, 0, 0).Weight > 0)
                            {
                                hasWorkObject = true;
                                break;
                            }
                        }

                        // With no usable work object, the visit keeps its current target and
                        // session.
                        if (hasWorkObject)
                        {
                            contract.Visit.EndSession(false, true);
                            contract.Visit.SetTarget(null);
                        }
                    }
                }
            }
        }
    }
}
