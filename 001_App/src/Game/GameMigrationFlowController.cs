/*
 * Watches two universe triggers and reacts to each, subscribing in Awake and unsubscribing in
 * OnDestroy. When a visit ends because patience ran out, it adds one to today's lost-over-patience
 * count. It then applies the visitor's patience-over trait effects to the protagonist. If the
 * visitor holds a work contract, it dismisses them. When a flight is flushed with an inventory, it
 * shows one staggered focus message per item and then asks the storyteller to tell for the hour.
 * GameMigrationStats is the plain set of per-day counters that the first handler writes to.
 */
using System;
using App.Game.Command;
using App.Game.Context;
using App.Game.Flight;
using App.Game.Notification;
using App.Game.Tech;
using App.View.UX;
using Common;
using Common.DI;
using Common.Types;
using Common.UX;
using Common.View;
using UnityEngine;

namespace App.Game
{
    public class GameMigrationFlowController : MonoBehaviour
    {
        void OnDestroy()
        {
            // Off has to receive the same method groups that Awake passed to On, or the handlers
            // stay attached to the static trigger list after this object is gone.
            GameUniverse.Triggers.Off("FlushFlight", FlushFlight);
            GameUniverse.Triggers.Off("VisitOver", VisitOver);
        }

        void Awake()
        {
            GameUniverse.Triggers.On("FlushFlight", FlushFlight);
            GameUniverse.Triggers.On("VisitOver", VisitOver);
        }

        void VisitOver(string s, object argument)
        {
            if (argument is GamePersonaVisit visit)
            {
                if (visit.OverReason == GameVisitOverReason.PATIENCE_OVER)
                {
                    Deps.Universe.OnExists((GameUniverse instance) => { instance.Migration.TodayStats.LostOverPatienceVisitCount++; });

                    // Starts empty; ApplyEffects fills it with the visitor's patience-over
                    // effects, and the protagonist then earns the whole set at once.
                    var overEffects = new BehaviourX.GameResources();
                    Deps.Protagonist.OnExists((GameProtagonist instance) =>
                    {
                        visit.Nature.ApplyEffects(overEffects, DataTypes.Trait.PersonaTraitEffectKind.PATIENCE_OVER_EFFECT);
                        instance.Earn(overEffects);
                    });

                    // The dismissal runs inside the Radio callback, and the radio instance itself
                    // is not used.
                    Deps.Radio.OnExists((instance) =>
                    {
                        if (visit.HasWorkContract)
                        {
                            GameCommands.DismissalAtWill(visit).Invoke();
                        }
                    });
                }
            }
        }

        void FlushFlight(string s, object argument)
        {
            if (argument is GameFlight flight)
            {
                if (flight.Inventory != null)
                {
                    var totalSleepTime = 0f;
                    foreach (var invantoryItem in flight.Inventory)
                    {
                        // The += runs inside the argument, so each item gets its own growing
                        // delay: with three items the messages appear at 0.2, 0.4 and 0.6 seconds.
                        GM.AfterSeconds(totalSleepTime += 0.2f, () =>
                        {
                            FocusMessage.Create()
                                        .WithText("+ " + invantoryItem.GetInventoryTitle() + " " + L18N.T("game.pcs.what.label", RichTexts.Colored(RichTexts.Bolded(invantoryItem.Count), Color.yellow)))
                                        .AutoDone(3f)
                                        .Show();
                        });
                    }

                    // Runs straight away rather than after the staggered messages, and only when
                    // the flight carried a non-null inventory.
                    Deps.Storyteller.OnExists(instance =>
                    {
                        instance.TellForHour();
                    });
                }
            }
        }
    }

    /// <summary>
    /// Counters for one migration day; the only one written in this document is
    /// LostOverPatienceVisitCount, by VisitOver above.
    /// </summary>
    public class GameMigrationStats
    {
        public int Day;
        public int VisitCount;
        public int NewVisitCount;
        public int AcceptedVisitCount;
        public int RejectedVisitCount;
        public int SleepingVisitCount;

        public int LostVisitCount;
        public int LostVisitWithoutRequiredResourcesCount;

        public int LostOverPatienceVisitCount;
    }
}
