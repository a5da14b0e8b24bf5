/*
 * Builds the player's game commands as GameCommand or GameCommandWithResult<bool> objects, each
 * wrapping a lambda that does the work when the command is invoked, as TalkWith does with
 * Arrest(...)() and TryToInspect(...)(). TryToInspect and SetDroneBehaviour check some conditions
 * while the command is being built, not when it runs. Several commands open radio dialogues built
 * as trees of GameRadioSignalScript nodes, where each option either opens a nested script or runs
 * a CustomAction that usually disconnects first. Resources are spent through the protagonist from
 * Deps, dialogues go through Deps.Radio, and the computer screen is reached through Navigator and
 * Dependency.
 */
using System.Linq;
using App.BehaviourX;
using App.DataTypes.Story;
using App.DataTypes.Trait;
using App.DataTypes.Work;
using App.Game.AI;
using App.Game.Incident;
using App.Game.Incident.TryingInspection;
using App.Game.Radio;
using App.Game.Visit;
using App.Game.Work;
using App.Game.World;
using App.Game.World.Component;
using App.Systems;
using App.View;
using App.View.UX;
using Common;
using Common.DI;
using Common.Ext;
using Common.Types;
using Common.UX;
using TMPro;

namespace App.Game.Command
{
    /// <summary>
    /// Stateless factory: each method builds a fresh command and shares nothing with the others
    /// except what it reads from Deps, Dependency and the singletons it calls.
    /// </summary>
    public static class GameCommands
    {
        /// <summary>
        /// The result is true only when an arrest was carried out; callers such as TalkWith use it
        /// to decide whether to close the dialogue or show a failure.
        /// </summary>
        public static GameCommandWithResult<bool> Arrest(GamePersonaVisit visit, bool moveToIsolator)
        {
            return new GameCommandWithResult<bool>(() =>
            {
                // Workers (drones or staff) are never arrested; the command reports false and
                // leaves the visit untouched.
                if (visit.IsWorker)
                {
                    return false;
                }

                // With moveToIsolator the visit is moved to an isolator and Arrest() is not
                // called; a null return from MoveToIsolator counts as failure, so the command
                // returns false.
                if (moveToIsolator)
                {
                    if (visit.MoveToIsolator() == null)
                    {
                        return false;
                    }
                }
                else
                {
                    visit.Arrest();
                }

                return true;
            });
        }

        /// <summary>
        /// The three GoTo commands differ only in the program key passed to LaunchProgram after
        /// navigating to the "computer" screen.
        /// </summary>
        public static GameCommand GoToFlightBoard()
        {
            return new GameCommand(() =>
            {
                // The launch is deferred to the navigation callback. OnExists runs it only if a
                // GameInComputerController is registered at that point, so nothing is launched if
                // the controller is absent.
                Navigator.Current.Navigate(
                    "computer",
                    () => Dependency.OnExists<GameInComputerController>(instance =>
                    {
                        instance.LaunchProgram("flights");
                    })
                );
            });
        }

        /// <summary>
        /// Same as GoToFlightBoard, but opens the "guestbook" program.
        /// </summary>
        public static GameCommand GoToGuestbook()
        {
            return new GameCommand(() =>
            {
                Navigator.Current.Navigate(
                    "computer",
                    () => Dependency.OnExists<GameInComputerController>(instance =>
                    {
                        instance.LaunchProgram("guestbook");
                    })
                );
            });
        }

        /// <summary>
        /// Same as GoToFlightBoard, but opens the "shop" program.
        /// </summary>
        public static GameCommand GoToShop()
        {
            return new GameCommand(() =>
            {
                Navigator.Current.Navigate(
                    "computer",
                    () => Dependency.OnExists<GameInComputerController>(instance =>
                    {
                        instance.LaunchProgram("shop");
                    })
                );
            });
        }

        /// <summary>
        /// Returns true when the cost was paid or nothing had to be paid. It returns false when
        /// there is no protagonist or when the protagonist's resources fall short.
        /// </summary>
        public static GameCommandWithResult<bool> Pay(GameResources cost)
        {
            return new GameCommandWithResult<bool>(() =>
            {
                // A null or empty cost succeeds at once without needing a protagonist, so free
                // actions also work before one exists.
                if (cost == null || cost.IsEmpty())
                {
                    return true;
                }

                if (!Deps.Protagonist.Exists)
                {
                    return false;
                }

                var protagonist = Deps.Protagonist.Get;

                // Has is checked before Spend, so a failed payment leaves the resources untouched
                // and only shows the shortfall window.
                if (!protagonist.Resources.Has(cost))
                {
                    // NotEnough(cost) gives the window the shortfall to display, not the full
                    // cost.
                    GameWindows.ShowNotEnoughResources(protagonist.Resources.NotEnough(cost));
                    return false;
                }

                protagonist.Spend(cost);
                return true;
            });
        }

        /// <summary>
        /// The IsWorker check runs while the command is built, so a visit that is not a worker gets
        /// a command that does nothing, even if it becomes a worker before the command is invoked.
        /// </summary>
        public static GameCommand SetDroneBehaviour(GamePersonaVisit visit, WorkerStationVisitController.NavigationBehavior behavior)
        {
            if (!visit.IsWorker)
            {
                return new GameCommand(() =>
                {
                    // do nothing
                });
            }

            return new GameCommand(() =>
            {
                // The three navigation traits are looked up by name each time the command runs.
                var floorTrait = PersonaTrait.ByName("DroneFloorNavigated");
                var nearBlocksTrait = PersonaTrait.ByName("DroneNearBlocksNavigated");
                var blockTrait = PersonaTrait.ByName("DroneBlockNavigated");
                // All three traits are removed before one is added, so the visit never keeps a
                // stale navigation trait next to the new one. A behavior value not listed in the
                // switch leaves the visit with none of them.
                visit.Nature.RemoveTrait( floorTrait );
                visit.Nature.RemoveTrait( nearBlocksTrait );
                visit.Nature.RemoveTrait( blockTrait );
                switch (behavior)
                {
                    case WorkerStationVisitController.NavigationBehavior.HOME_FLOOR:
                        visit.Nature.AddTrait( floorTrait, visit, 0);
                        break;
                    case WorkerStationVisitController.NavigationBehavior.HOME_NEAR_BLOCKS:
                        visit.Nature.AddTrait( nearBlocksTrait, visit, 0);
                        break;
                    case WorkerStationVisitController.NavigationBehavior.HOME_BLOCK:
                        visit.Nature.AddTrait( blockTrait, visit, 0);
                        break;
                }
            });
        }

        /// <summary>
        /// Charges the bribe at once, then sends the Inspector's radio call, which announces a
        /// larger penalty that is charged only when the player confirms.
        /// </summary>
        public static GameCommandWithResult<bool> InspectorBribePenalty(GameResources bribe)
        {
            return new GameCommandWithResult<bool>(() =>
            {
                // As in Pay, a null or empty bribe succeeds without touching the protagonist or
                // sending a radio call.
                if (bribe == null || bribe.IsEmpty())
                {
                    return true;
                }

                if (!Deps.Protagonist.Exists)
                {
                    return false;
                }
                var protagonist = Deps.Protagonist.Get;
                // Unlike Pay, there is no Has check here, and the bribe is spent before the
                // counter, penalty and radio call are set up.
                protagonist.Spend(bribe);

                // The counter is keyed by the string passed here; each run of this command adds
                // one to it.
                var counter = new GameUniverseCounter("GameCommands@InspectorBribePenalty");
                counter.Value += 1;

                // The penalty starts from the bribe's values and is multiplied by one entry from
                // the list. Example: a bribe of 10 with 5 picked gives a penalty of 50. The value
                // 5 appears three times in the list and 4 twice.
                var penalty = new GameResources(bribe);
                penalty.Mul(GameRandom.Default.OneOf(6, 5, 5, 5, 4, 4, 3));

                // If Deps.Radio is missing, no call is sent and the penalty is never charged, yet
                // the command still returns true. If the Universe is missing, the signal's Visit
                // is null.
                Deps.Radio.GetOrDefault?.SendSignal(new GameRadioSignal
                {
                    Visit = Deps.Universe.GetOrDefault?.GetOrCreateCharacterVisit("Inspector"),
                    AutoAnswer = true,
                    Script = new GameRadioSignalScript
                    {
                        Messages = new[]
                        {
                            L18N.T_RandomOfSerial("gm.radio.inspector.bribe.penalty", 1,
                                RichTexts.Links(bribe, doubleSpace: true)
                            ),
                            L18N.T_RandomOfSerial("gm.radio.inspector.bribe.result.penalty", 1,
                                RichTexts.Links(penalty, doubleSpace: true)
                            ),
                            L18N.T_RandomOfSerial("gm.radio.inspector.bribe.done.penalty")
                        },
                        Options = new[]
                        {
                            GameRadioOptions.OkayAndDisconnect(
                                context =>
                                {
                                    // The penalty is charged only here, inside the Okay option's
                                    // callback, through the protagonist and penalty captured when
                                    // the command ran.
                                    protagonist.Spend(penalty);
                                    // A flashing focus message shows the inverted penalty as
                                    // feedback for the charge made on the line above.
                                    GameWorld.Get().CreateEntity(
                                        new GameFocusMessage
                                        {
                                            Text = RichTexts.Links(penalty.Inverted(), "  ", true, doubleSpace: true),
                                            Flashing = true
                                        }
                                    );
                                }
                            )
                        }
                    },
                });

                // True means the bribe was spent and the call was queued. It says nothing about
                // whether the penalty was paid.
                return true;
            });
        }

        /// <summary>
        /// The locker and IsAbleToInspect are checked while the command is built, not when it is
        /// invoked. If either fails, the returned command just reports false.
        /// </summary>
        public static GameCommandWithResult<bool> TryToInspect(GamePersonaVisit visit)
        {
            // The locker is keyed by the string passed here; when Enter returns false, no
            // inspection command is produced for this call.
            var locker = new GameUniverseLocker("GameCommands@TryToInspect", false);
            if (!locker.Enter())
            {
                return new GameCommandWithResult<bool>(() => false);
            }

            if (!visit.IsAbleToInspect())
            {
                return new GameCommandWithResult<bool>(() => false);
            }

            return new GameCommandWithResult<bool>(() =>
            {
                // The incident makers are tried in random order. The first one whose Make returns
                // true takes over, the inspection is abandoned and the command returns false.
                foreach (var maker in GameTryingInspectionIncidentMakers.All.Randomized())
                {
                    if (maker.Make(visit))
                    {
                        return false;
                    }
                }

                // Inspect runs only when no incident maker fired, and only this path returns true.
                visit.Inspect();
                return true;
            });
        }

        /// <summary>
        /// A hired co-worker calls to say they are leaving. The dialogue lets the player accept,
        /// raise their salary, or spend Report on corporate influence. Each outcome's random
        /// success is rolled once when the command runs.
        /// </summary>
        public static GameCommandWithResult<bool> DismissalAtWill(GamePersonaVisit visit)
        {
            return new GameCommandWithResult<bool>(() =>
            {
                // Free visits and visits without a work contract get no call, and the command
                // returns false.
                if (visit.IsFree)
                {
                    return false;
                }

                if (!visit.HasWorkContract)
                {
                    return false;
                }

                // Both values feed the influence cost below. Without a Universe, dayLeft falls
                // back to 0.
                var dayOnStation = visit.DayOnStation;
                var dayLeft = Deps.Universe.GetOrDefault?.DayLeft ?? 0;

                // The rolled value is used as a percentage further down. It is shown to the player
                // and divided by 100 when the salary is scaled.
                var increasePercent = new GameDice<int>()
                    .Facet(5, 1)
                    .Facet(6, 2)
                    .Facet(7, 3)
                    .Facet(8, 4)
                    .Facet(9, 5)
                    .Facet(10, 4)
                    .Facet(15, 3)
                    .Facet(20, 2)
                    .Facet(25, 1)
                    .Facet(30, 1)
                    .Facet(40, 1)
                    .Facet(50, 1)
                    .Roll();

                // The offered raise is computed up front so the dialogue can show it. Example:
                // salary 200 with a roll of 10 gives 200 * 1.1 = 220.
                var increase = new GameResources(visit.WorkContract.Salary);
                increase.Mul(1 + increasePercent / 100f);
                // The three outcomes are rolled once, before any dialogue is shown, so the text a
                // node displays always matches what its action will do.
                var isReturnOnNothing = GameRandom.Default.IsTrue(0.2f);
                var isIncreaseNotWorking = GameRandom.Default.IsTrue(0.2f);
                var isCorporateInfluenceNotWorking = GameRandom.Default.IsTrue(0.1f);

                // This option object is built once and used in two places: as a top-level answer,
                // and as the fallback offered when the salary increase fails.
                var improvements = new GameRadioSignalScriptOption
                {
                    Text = L18N.T("gm.radio.dismissal.at.will.corporate.influence"),
                    Cost = GameResources.Of(
                        StoryResource.Report, 25 + (dayOnStation * 10) + (dayLeft * 4)
                    ),
                    Script = new GameRadioSignalScript
                    {
                        Messages = new[]
                        {
                            L18N.T_RandomOfSerial(isCorporateInfluenceNotWorking ?
                                "gm.radio.dismissal.at.will.corporate.influence.phrase.failed" :
                                "gm.radio.dismissal.at.will.corporate.influence.phrase"
                            ),
                        },
                        Options = new[]
                        {
                            new GameRadioSignalScriptOption
                            {
                                // The option disconnects before checking the failure flag, so a
                                // failed influence attempt simply ends the call.
                                Text = L18N.T("radio.button.ok"),
                                CustomAction = context =>
                                {
                                    context.Disconnect();
                                    if (isCorporateInfluenceNotWorking)
                                    {
                                        return;
                                    }
                                    // On success the co-worker is returned, and Patience is raised
                                    // by the amount GetNotEnoughValue reports. The change is
                                    // logged under "corporate.influence".
                                    visit.Return();
                                    visit.Resources.Inc(
                                        StoryResource.Patience,
                                        visit.Resources.GetNotEnoughValue(StoryResource.Patience),
                                        new GameResourceChangeLogRequest(visit.ResourcesChangeLog, "corporate.influence")
                                    );
                                    // The focus message names the co-worker's job title and full
                                    // name so the player knows who returned.
                                    GameWorld.Get().CreateEntity(
                                        new GameFocusMessage
                                        {
                                            Text = L18N.T(
                                                "gm.someone.returns-to.station.msg",
                                                RichTexts.Bolded(visit.WorkContract.Spec.Title) + " " + visit.FullName
                                            ),
                                        }
                                    );
                                }
                            },
                        }
                    },
                };

                // IsActual ties the call to the visit staying employed; it stops being true once
                // the visit becomes free. AdditionalCallTryCount is set to 1.
                Deps.Radio.GetOrDefault?.SendSignal(new GameRadioSignal
                {
                    Visit = visit,
                    Code = "DismissalAtWill",
                    IncomeName = L18N.T("gm.co-worker.label"),
                    AdditionalCallTryCount = 1,
                    IsActual = () => !visit.IsFree,
                    Script = new GameRadioSignalScript
                    {
                        Messages = new[]
                        {
                            L18N.T_RandomOfSerial("gm.radio.dismissal.at.will.hello", 1, RichTexts.Bolded(visit.FullName), RichTexts.Bolded(visit.WorkContract.Spec.Title)),
                            L18N.T_RandomOfSerial("gm.radio.dismissal.at.will.what", 1, RichTexts.Links(visit.WorkContract.Salary, doubleSpace: true /* for br */)),
                        },
                        Options = new[]
                        {
                            new GameRadioSignalScriptOption
                            {
                                // Saying yes normally lets the co-worker go without further
                                // action. Only when isReturnOnNothing was rolled does the
                                // co-worker stay anyway.
                                Text = L18N.T("gm.radio.dismissal.at.will.yes"),
                                Script = new GameRadioSignalScript
                                {
                                    Messages = new[]
                                    {
                                        isReturnOnNothing ?
                                            L18N.T_RandomOfSerial("gm.radio.dismissal.at.will.return.on.nothing") :
                                            L18N.T_RandomOfSerial("gm.radio.dismissal.at.will.yes.phrase"),
                                    },
                                    Options = new[]
                                    {
                                        new GameRadioSignalScriptOption
                                        {
                                            // With isReturnOnNothing the visit is returned and
                                            // announced. Otherwise this option only disconnects.
                                            Text = L18N.T("radio.button.ok"),
                                            CustomAction = context =>
                                            {
                                                context.Disconnect();

                                                // Only when isReturnOnNothing was rolled is the
                                                // visit returned and announced, with no cost and no
                                                // change to Patience or salary.
                                                if (isReturnOnNothing)
                                                {
                                                    visit.Return();
                                                    GameWorld.Get().CreateEntity(
                                                        new GameFocusMessage
                                                        {
                                                            Text = L18N.T(
                                                                "gm.someone.returns-to.station.msg",
                                                                RichTexts.Bolded(visit.WorkContract.Spec.Title) + " " + visit.FullName
                                                            ),
                                                        }
                                                    );
                                                }
                                            }
                                        },
                                    }
                                },
                            },
                            new GameRadioSignalScriptOption
                            {
                                Text = L18N.T("gm.radio.dismissal.at.will.increase.salary"),
                                Script = new GameRadioSignalScript
                                {
                                    Messages = new[]
                                    {
                                        L18N.T_RandomOfSerial(isIncreaseNotWorking ?
                                            "gm.radio.dismissal.at.will.increase.salary.phrase.failed" :
                                            "gm.radio.dismissal.at.will.increase.salary.phrase",
                                            1,
                                            RichTexts.Bolded(increasePercent),
                                            RichTexts.Links(increase, doubleSpace: true /* for br */)
                                        ),
                                    },
                                    Options = new[]
                                    {
                                        new GameRadioSignalScriptOption
                                        {
                                            // The increase-salary confirmation, like the others,
                                            // disconnects first. If the increase fails, nothing
                                            // else happens.
                                            Text = L18N.T("radio.button.ok"),
                                            CustomAction = context =>
                                            {
                                                context.Disconnect();
                                                if (isIncreaseNotWorking)
                                                {
                                                    return;
                                                }

                                                // Return runs before the trait, Patience and salary
                                                // changes, so all of them apply to the visit as it
                                                // stays on the station.
                                                visit.Return();

                                                // The "Salary Increased" trait is only added if the
                                                // lookup finds it. Its duration is one list entry
                                                // times 60; for example 48 gives 2880.
                                                var statusTrait = PersonaTrait.ByName("Salary Increased");
                                                if (statusTrait)
                                                {
                                                    visit.Nature.AddTrait(
                                                        statusTrait,
                                                        visit,
                                                        GameRandom.Default.OneOf(24, 48, 48, 48, 72, 72) * 60
                                                    );
                                                }

                                                // As in the influence branch, Patience is raised by
                                                // the GetNotEnoughValue amount, logged here as
                                                // "increased.salary".
                                                visit.Resources.Inc(
                                                    StoryResource.Patience,
                                                    visit.Resources.GetNotEnoughValue(StoryResource.Patience),
                                                    new GameResourceChangeLogRequest(visit.ResourcesChangeLog, "increased.salary")
                                                );
                                                // Salary is replaced by a new GameResources built
                                                // from it before Mul, so the multiplication acts on
                                                // the newly assigned object. It uses the same factor
                                                // as the increase shown earlier, so the new salary
                                                // equals the offered amount.
                                                visit.WorkContract.Salary = new GameResources(visit.WorkContract.Salary);
                                                visit.WorkContract.Salary.Mul(1 + increasePercent / 100f);

                                                GameWorld.Get().CreateEntity(
                                                    new GameFocusMessage
                                                    {
                                                        Text = L18N.T(
                                                            "gm.someone.returns-to.station.msg",
                                                            RichTexts.Bolded(visit.WorkContract.Spec.Title) + " " + visit.FullName
                                                        ),
                                                    }
                                                );
                                            }
                                        },
                                        !isIncreaseNotWorking ? new GameRadioSignalScriptOption
                                        {
                                            Text = L18N.T("gm.radio.dismissal.at.will.increase.salary.no"),
                                            Script = new GameRadioSignalScript
                                            {
                                                Messages = new[]
                                                {
                                                    L18N.T_RandomOfSerial("gm.radio.dismissal.at.will.increase.salary.no.phrase")
                                                },
                                                Options = new[]
                                                {
                                                    GameRadioOptions.OkayAndDisconnect()
                                                }
                                            }
                                        } : null,
                                        isIncreaseNotWorking ? improvements : null
                                    }
                                },
                            },
                            improvements
                        }
                    },
                });

                // True only means the call was set up. Every effect happens later in the dialogue
                // callbacks.
                return true;
            });
        }

        /// <summary>
        /// Builds the whole talk dialogue for a visit as linked script nodes, queues it on the
        /// radio, and asks the controller for the next signal. The order of the assignments to
        /// mainScript matters.
        /// </summary>
        public static GameCommandWithResult<bool> TalkWith(GamePersonaVisit visit)
        {
            return new GameCommandWithResult<bool>(() =>
            {
                // mainScript starts empty so every "back" option below can point to it before its
                // real Options and Messages are assigned near the end.
                var mainScript = new GameRadioSignalScript();

                // mainScript.Options first holds the list of hire offers. contractScript reads
                // this list while it is being built, and the field is then overwritten with the
                // main menu. Without a Universe the whole chain yields null.
                mainScript.Options = Deps.Universe.GetOrDefault?.HumanResources
                    .GetUnlockedWorks()
                    .Select(spec =>
                    {
                        // One contract is offered per unlocked work spec. Specs for which
                        // CreateContract returns null are dropped by the Where that follows.
                        return Deps.Universe.GetOrDefault?.HumanResources.CreateContract(visit, spec);
                    })
                    .Where(contract => contract != null)
                    .Select(contract => new GameRadioSignalScriptOption
                    {
                        Text = contract.Spec.Title,
                        Cost = contract.Salary,
                        IsDecoratedCost = true,
                        Script = new GameRadioSignalScript
                        {
                            Messages = new[]
                            {
                                L18N.T_RandomOfSerial("gm.visitor.talk.work.contract.hired.done.phrase")
                                    + " "
                                    + L18N.T_RandomOfSerial("gm.visitor.talk.work.contract.hired.done.what", 1,
                                        RichTexts.Links(contract.Salary, doubleSpace: true)
                                    ),
                            },
                            Options = new[]
                            {
                                new GameRadioSignalScriptOption
                                {
                                    // Confirming disconnects, hires through HumanResources, and
                                    // shows a flashing message with the visit's name and job
                                    // title, set to AutoDone(3).
                                    Text = L18N.T("gm.visitor.talk.work.contract.hired.yes"),
                                    CustomAction = context =>
                                    {
                                        context.Disconnect();
                                        Deps.Universe.GetOrDefault?.HumanResources?.Hire(contract);
                                        FocusMessage.Create()
                                            .WithFlashingText(
                                                L18N.T(
                                                    "gm.visitor.was.hired.what.msg",
                                                    RichTexts.Bolded(visit.FullName), contract.Spec.Title
                                                )
                                            )
                                            .AutoDone(3)
                                            .Show();
                                    }
                                }
                            }}
                    })
                    .Prepend(new GameRadioSignalScriptOption
                    {
                        Text = L18N.T("gm.visitor.talk.option.work.contract.no"),
                        Script = mainScript
                    })
                    .ToArray();

                // The firing branch reads Deps.StoryUniverse.Get without a null check. It is built
                // even when the visit has no contract, but it is only reachable from
                // contractScript when one exists.
                GameRadioSignalScriptOption fireScriptOption = new()
                {
                    Text = L18N.T("gm.visitor.talk.option.work.contract.fire"),
                    Script = new GameRadioSignalScript
                    {
                        Messages = new[]
                        {
                            L18N.T_RandomOfSerial("gm.visitor.talk.work.contract.fire.phrase")
                        },
                        Options = Deps.StoryUniverse.Get.WorkGameplay.FireOptions
                            .Select(spec => new GameRadioSignalScriptOption
                            {
                                Text = spec.Title,
                                Cost = spec.Cost,
                                CustomAction = context =>
                                {
                                    context.Disconnect();
                                    // The session is ended only when it is activated and the
                                    // visit's current goal is WORK. Otherwise Fire is called
                                    // directly.
                                    if (visit.Session.Activated)
                                    {
                                        if (visit.CurrentTarget?.Goal == Visit.Goal.Goals.WORK)
                                        {
                                            // Ends at once (nothing waits), with bestow in the end.
                                            visit.EndSession(withoutEffects: false);
                                        }
                                    }

                                    // Fire is given visit.WorkContract through Deps.Universe.Get,
                                    // which has no null check, unlike the GetOrDefault calls used
                                    // elsewhere.
                                    Deps.Universe.Get.HumanResources.Fire(visit.WorkContract);
                                    FocusMessage.Create()
                                        .WithFlashingText(
                                            L18N.T(
                                                "gm.someone.has.been.fired.what.msg",
                                                RichTexts.Bolded(visit.FullName)
                                            )
                                        )
                                        .AutoDone(3)
                                        .Show();

                                }
                            })
                            .Prepend(new GameRadioSignalScriptOption
                            {
                                Text = L18N.T("gm.visitor.talk.option.work.contract.fire.no"),
                                Script = mainScript
                            })
                            .ToArray()
                    }
                };

                // Without a contract this node lists the hire offers captured above. With one, it
                // offers a way back or the firing branch.
                var contractScript = new GameRadioSignalScript
                {
                    Messages = new[]
                    {
                        visit.WorkContract == null ?
                            L18N.T_RandomOfSerial("gm.visitor.talk.work.contract.phrase") :
                            L18N.T_RandomOfSerial("gm.visitor.talk.work.contract.hired.phrase")
                    },
                    Options = visit.WorkContract == null ? mainScript.Options : new[]
                    {
                        new GameRadioSignalScriptOption
                        {
                            Text = L18N.T("gm.visitor.talk.option.work.contract.fire.no"),
                            Script = mainScript
                        },
                        fireScriptOption
                    }
                };

                // This option appears on the main menu only when the visit can be hired or already
                // has a contract.
                GameRadioSignalScriptOption workContractScriptOption = new()
                {
                    Icon = "hammer-classic",
                    Text = L18N.T("gm.visitor.talk.option.work.contract"),
                    Script = contractScript
                };

                // Kick-out options come from Deps.Story.GetOrDefault without a null-conditional.
                // Each one shows its cost and, when picked, disconnects, kicks the visit out and
                // announces it.
                GameRadioSignalScriptOption kickOutScriptOption = new()
                {
                    Icon = "foot-kicks",
                    Text = L18N.T("gm.visitor.talk.option.kick.out"),
                    Script = new GameRadioSignalScript
                    {
                        Messages = new[]
                        {
                            L18N.T_RandomOfSerial("gm.visitor.talk.kick.out.phrase")
                        },
                        Options = Deps.Story.GetOrDefault.KickOutVisitOptions
                            .Select(option => new GameRadioSignalScriptOption
                            {
                                Text = option.Title,
                                Cost = option.Cost,
                                CustomAction = context =>
                                {
                                    context.Disconnect();
                                    visit.KickOut();
                                    FocusMessage
                                        .Create()
                                        .WithFlashingText(
                                            L18N.T(
                                                "gm.kicked.out.who.msg",
                                                RichTexts.Bolded(visit.FullName)
                                            )
                                        )
                                        .AutoDone(3)
                                        .Show();
                                }
                            })
                            .Prepend(new GameRadioSignalScriptOption
                            {
                                Text = L18N.T("gm.visitor.talk.option.kick.out.no"),
                                Script = mainScript
                            })
                            .ToArray()
                    },
                };

                // Arrest asks for confirmation first. Backing out shows a phrase whose OK button
                // returns to mainScript.
                GameRadioSignalScriptOption arrestScriptOption = new()
                {
                    Icon = "handcuffs",
                    Text = L18N.T("gm.visitor.talk.option.arrest"),
                    Script = new GameRadioSignalScript
                    {
                        Messages = new[]
                        {
                            L18N.T_RandomOfSerial("gm.visitor.talk.arrest.phrase")
                        },
                        Options = new[]
                        {
                            new GameRadioSignalScriptOption
                            {
                                Icon = "swords-crossed",
                                Text = L18N.T("gm.visitor.talk.option.arrest.yes"),
                                CustomAction = context =>
                                {
                                    // Arrest with an isolator is built and run at once. On success
                                    // the call closes; on failure it stays open and a failure
                                    // window explains why, for example when the visit is a worker
                                    // or no isolator move happened.
                                    if (GameCommands.Arrest(visit, moveToIsolator: true)())
                                    {
                                        context.Disconnect();
                                        return;
                                    }
                                    GameWindows.ShowFailedAction(
                                        L18N.T("gm.visitor.talk.option.arrest.failed.msg")
                                    );
                                }
                            },
                            new GameRadioSignalScriptOption
                            {
                                Text = L18N.T("gm.visitor.talk.option.arrest.no"),
                                Script = new GameRadioSignalScript
                                {
                                    Messages = new []
                                    {
                                        L18N.T_RandomOfSerial("gm.visitor.talk.option.arrest.no.phrase")
                                    },
                                    Options = new[]{
                                        new GameRadioSignalScriptOption
                                        {
                                            Text = L18N.T("radio.button.ok"),
                                            Script = mainScript
                                        }
                                    }
                                }
                            }
                        }
                    },
                };

                // The docs check is offered only when visit.IsCanToInspect is true. The "no"
                // answer goes back to mainScript.
                GameRadioSignalScriptOption checkDocsScriptOption = new()
                {
                    Icon = "papers-your-welcome",
                    Text = L18N.T("gm.visitor.talk.option.check.docs"),
                    Script = new GameRadioSignalScript
                    {
                        Messages = new[]
                        {
                            L18N.T_RandomOfSerial("gm.visitor.talk.check.docs.phrase")
                        },
                        Options = new[]
                        {
                            new GameRadioSignalScriptOption
                            {
                                Text = L18N.T("gm.visitor.talk.option.check.docs.yes"),
                                CustomAction = context =>
                                {
                                    context.Disconnect();
                                    // The call is disconnected before the inspection runs.
                                    // TryToInspect checks its locker and IsAbleToInspect while
                                    // being built, so here those checks run together with the
                                    // inspection, and the boolean result is discarded.
                                    GameCommands.TryToInspect(visit)();
                                }
                            },
                            new GameRadioSignalScriptOption
                            {
                                Text = L18N.T("gm.visitor.talk.option.check.docs.no"),
                                Script = mainScript
                            }
                        }
                    }
                };

                // interrogationStep is created without options so the answer options can loop back
                // to it. Its Options are filled in afterwards.
                var interrogationStep = new GameRadioSignalScript
                {
                    Messages = new[]
                    {
                        L18N.T_RandomOfSerial("gm.visitor.talk.interrogation.phrase")
                    }
                };
                // One shared set of follow-ups serves every answer: ask again, go back to the main
                // menu, or leave.
                var interrogationAnswerOptions = new[]{
                    new GameRadioSignalScriptOption
                    {
                        Text = L18N.T("gm.visitor.talk.option.interrogation.retry"),
                        Script = interrogationStep,
                    },
                    new GameRadioSignalScriptOption
                    {
                        Text = L18N.T("gm.visitor.talk.option.interrogation.return"),
                        Script = mainScript,
                    },
                    new GameRadioSignalScriptOption
                    {
                        Icon = "no-no-sign",
                        Text = L18N.T("gm.visitor.talk.option.leave"),
                        CustomAction = context => context.Disconnect()
                    }
                };
                // Options are assigned after interrogationAnswerOptions exists, closing the loop
                // between questions and answers.
                interrogationStep.Options = new[]{
                    new GameRadioSignalScriptOption
                    {
                        // Each question opens a node whose single message is the answer, followed
                        // by the shared follow-ups.
                        Text = L18N.T("gm.visitor.talk.option.interrogation.your.full.name"),
                        Script = new GameRadioSignalScript
                        {
                            Messages = new[] { visit.FullName },
                            Options = interrogationAnswerOptions
                        }
                    },
                    new GameRadioSignalScriptOption
                    {
                        Text = L18N.T("gm.visitor.talk.option.interrogation.you.are.from"),
                        Script = new GameRadioSignalScript
                        {
                            Messages =  new[]
                            {
                                Deps.Faker.GetOrDefault?.FromPlanet(global::Game.GameFakerValueKind.ORIGINAL, visit.Result)?.Title
                            },
                            Options = interrogationAnswerOptions
                        }
                    },
                    new GameRadioSignalScriptOption
                    {
                        Text = L18N.T("gm.visitor.talk.option.interrogation.your.dob"),
                        Script = new GameRadioSignalScript
                        {
                            Messages = new[]
                            {
                                Deps.Faker.GetOrDefault?.DateOfBirth(global::Game.GameFakerValueKind.ORIGINAL, visit.Result).ToString("yyyy-MM-dd"),
                            },
                            Options = interrogationAnswerOptions
                        }
                    },
                    new GameRadioSignalScriptOption
                    {
                        Text = L18N.T("gm.visitor.talk.option.interrogation.retry"),
                        Script = interrogationStep,
                    }
                };

                // Interrogation is the one menu entry that is always present, apart from Leave.
                var interrogationScriptOption = new GameRadioSignalScriptOption
                {
                    Icon = "magnifier-classic",
                    Text = L18N.T("gm.visitor.talk.option.interrogation"),
                    Script = interrogationStep
                };

                // This overwrites the hire list stored earlier. Conditional entries become null
                // and are filtered out, so the menu keeps this order with Leave always last.
                mainScript.Options = new GameRadioSignalScriptOption?[]
                {
                    visit.IsCanToInspect ? checkDocsScriptOption : null,
                    (visit.IsCanBeHired || visit.WorkContract != null) ? workContractScriptOption : null,
                    interrogationScriptOption,
                    visit.IsCanBeKicked ? kickOutScriptOption : null,
                    visit.IsCanBeArrested ? arrestScriptOption : null,
                    new GameRadioSignalScriptOption
                    {
                        Icon = "no-no-sign",
                        Text = L18N.T("gm.visitor.talk.option.leave"),
                        CustomAction = context => context.Disconnect()
                    }
                }.Where(it => it != null).ToArray();

                // Messages are picked at random from a generic key and a race-specific key built
                // from visit.Race.Name.
                mainScript.Messages = new []
                {
                    L18N.T_RandomOfSerials(new[]
                    {
                        "gm.visitor.talk.continue",
                        $"gm.visitor.{visit.Race.Name}.talk.continue"
                    })
                };

                // The opening node shows a greeting but reuses the main menu's options array, so
                // the first screen offers the same choices as mainScript.
                var signal = new GameRadioSignal
                {
                    Visit = visit,
                    AutoFastAnswer = true,
                    SendMailRecord = false,
                    Script = new GameRadioSignalScript
                    {
                        Messages = new []
                        {
                            L18N.T_RandomOfSerials(new[]
                            {
                                "gm.visitor.talk.hello",
                                $"gm.visitor.{visit.Race.Name}.talk.hello"
                            })
                        },
                        Options = mainScript.Options,
                    },
                };

                // Without a radio in Deps no dialogue is sent, but the command still returns true.
                Deps.Radio.GetOrDefault?.SendSignal(signal);

                // ExtractNextSignal is called right after sending, and only if a
                // GameRadioController can be resolved.
                if (Dependency.TryGet(out GameRadioController radioController))
                {
                    radioController.ExtractNextSignal();
                }
                return true;
            });
        }
    }
}
