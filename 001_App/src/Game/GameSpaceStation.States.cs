/*
 * Declares the station's state enums and, for a station object, decides whether an owner's visit
 * leaves the object free and builds the multi-line rich-text summary shown when the object is
 * inspected. ToRichText gathers lines into a list in a fixed order: title, description, interests,
 * modificator scope, owners, resources, levels, passives, session effects, traits, fees, session
 * time, production, work hours, worker behaviour and behaviour texts. It then joins the non-empty
 * lines with newlines. Each section is added only when its data is present, so most objects show
 * just a subset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.BehaviourX;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.DataTypes.Support;
using App.DB.Data;
using App.DB.Support;
using App.Game.AI;
using App.Game.Station;
using App.Game.Support;
using App.Game.World.System;
using Common.Ext;
using Common.Types;
using Common.UX;
using UnityEngine;
using static Common.Types.L18N;

namespace App.Game
{
    public partial class GameSpaceStation
    {
        public enum StationObjectInfoState
        {
            NORMAL, NEW, BUILDING, NEW_DESTROY, DESTROYING, DESTROYED
        }

        public enum StationBlockLiftState
        {
            IDLE,       // Все выходят и заходят - лифт стоит
            FILLING,    // Еще заполняется
            MOVING,       // Лифт стартовал - поехал на другой этаж
            EMPTY
        }

        public enum StationBlockState
        {
            BUILDING, WORKING, DISABLED, DESTRUCTED, UPGRADING, REQUIRE_DESTRUCTED
        }

        public enum StationBlockJoinToDirection
        {
            TOP, BOTTOM, LEFT, RIGHT
        }

        public partial class StationObjectInfo : IInspectable, IWithHudPositions, IGridValue, ILoadableData<GameSpaceStationData.StationObjectData>, ICameraMoveable, IGameWorldEntityHolder, IStationInterestPointOwner
        {
            /// <summary>
            /// Decides whether an owner's visit counts as free. An explicitly free visit always
            /// does. For SEAT_NEAR objects, an active session anywhere outside this object's block
            /// makes it not free. For other kinds, an active session on a different object makes it
            /// free. Every remaining case is free only once the visit state is DONE.
            /// </summary>
            private bool IsOwnerFree(GamePersonaVisit visit)
            {
                if (visit.IsFree) return true;

                if (Type.InteractKind == StoryStationObject.InteractKindVariant.SEAT_NEAR)
                {
                    if (visit.Session.Activated)
                    {
                        // Because of the null-conditional, an active session with no object gives
                        // a null block here, so it returns false unless this object's Block is
                        // itself null.
                        if (!ReferenceEquals(visit.Session.Object?.Block, Block)) return false;
                    }
                }
                else
                {
                    // A visitor who is busy in an active session at another object does not hold
                    // this one, so it reports free at once.
                    if (visit.Session.Activated && !ReferenceEquals(visit.Session.Object, this)) return true;
                }

                // Covers inactive sessions, SEAT_NEAR sessions in the same block, and sessions on
                // this very object.
                return visit.State == GamePersonaVisitState.DONE;
            }

            /// <summary>
            /// Builds the inspector text as a list of lines. Later sections often add a single
            /// space as a spacer line, which survives the final filter that drops only null or
            /// empty entries.
            /// </summary>
            public string ToRichText()
            {
                var result = new List<string>();
                // The suspended marker with its lock icon is appended to the title only when the
                // object is Disabled.
                result.Add(
                    RichTexts.Bolded(GetInspectedTitle()) +
                    (!Disabled ? "" : $@" [{RichTexts.Icon("lock-locked")} {RichTexts.Colored(RichTexts.Bolded(T("gm.suspended.label")), Color.yellow)}]")
                );
                // The description is passed through WordWrapped with 60 as its width so it fits
                // the inspector panel.
                result.Add(
                    RichTexts.Colored(
                        GetInspectedDescription().WordWrapped(60),
                        Common.UX.Colors.LightGray));

                // A null result from Format means there is nothing to report, so the whole
                // interests section, including the boost suffix, is skipped.
                var interestsList = GameInterests.Format(GameInterests.Of(this, true));
                if (interestsList != null)
                {
                    // Turns the interest factor into a signed percentage. For example, a factor of
                    // 1.15 gives 15 and is shown as "+15", 0.9 gives -10, and exactly 1 gives 0.
                    var boostFactor = Mathf.RoundToInt((GameInterests.FactorOf(this) - 1f) * 100f);
                    var suffix = "";
                    // Since boostFactor is an int, this test only passes for a nonzero value, so
                    // no suffix appears when there is no boost.
                    if (boostFactor < -2.0E-07 || 2.0E-07 < boostFactor)
                    {
                        suffix =
                            $" {T("gm.label.interest.boost.what.label", $"{RichTexts.Bolded((boostFactor > 0 ? "+" : "") + boostFactor.ToString())}", $"{RichTexts.Icon(StoryResource.Beauty.ViewUiIcon)} {RichTexts.Bolded(Block.GetLevel(StoryResource.Beauty).Title)}")}";
                    }

                    result.Add(
                        $"{RichTexts.Icon("visitor-person")} {T("gm.label.interest.what.label", interestsList)}{suffix}");
                    
                    result.Add(" ");
                }

                // For modificator objects, the category and object restriction lines are added
                // only when their arrays are non-null and non-empty.
                if (Type.SessionSpec.Modificator)
                {
                    result.Add(RichTexts.Colored(T("station.object.modificator"), Color.cyan) +
                               "\n  " +
                               RichTexts.Colored(T("station.object.modificator.desc"), Common.UX.Colors.LightGray));
                    if (Type.SessionSpec.ModificatorOnlyCategories != null &&
                        Type.SessionSpec.ModificatorOnlyCategories.Length > 0)
                    {
                        result.Add(
                            $"{T("station.object.affects.only.objects.from.categories")}: {string.Join(", ", Type.SessionSpec.ModificatorOnlyCategories.Select(it => RichTexts.Bolded(it.Title)))}");
                    }

                    if (Type.SessionSpec.ModificatorOnlyObjects != null &&
                        Type.SessionSpec.ModificatorOnlyObjects.Length > 0)
                    {
                        result.Add(
                            $"{T("station.object.affects.only.objects")}: {string.Join(", ", Type.SessionSpec.ModificatorOnlyObjects.Select(it => RichTexts.Bolded(it.Title)))}");
                    }
                }

                if (_owners.Count > 0)
                {
                    result.Add(
                        T("station.object.owners.label", _owners.Select(it => RichTexts.Icon(it.Race.Icon) + it.FullName).JoinToString(", ")));
                }

                // Lists public resources that are not level-type, by name only and without values.
                var resources = Resources.Filtered(it => !it.IsAsLevel).GetAllPublic();
                if (resources.Count > 0)
                {
                    result.Add($"{T("station.object.resources")}:");
                    result.Add("  " + RichTexts.Links(resources, "  ", seeValue: false));
                }

                // Level-type resources are shown on a scale, each labelled with its type title in
                // light gray. Any link that is not a GameResource gets an empty label.
                var levelResources = Resources.Filtered(it => it.Type.IsAsLevel).GetAllPublic();
                if (levelResources.Count > 0)
                {
                    var what = RichTexts.Links(levelResources, "  ", isScale: true, linkClassify: (linkable) =>
                    {
                        if (!(linkable is GameResource resource)) return "";
                        return RichTexts.Colored(resource.Type.Title, Common.UX.Colors.LightGray);
                    });
                    result.Add($"{T("game.levels.what.label", what)}");
                }

                var passiveResources = Resources.Filtered(it => it.Type.Passive).GetAllPublic();
                if (passiveResources.Count > 0)
                {
                    var what = RichTexts.Links(passiveResources, "  ", isScale: true, linkClassify: (linkable) =>
                    {
                        if (!(linkable is GameResource resource)) return "";
                        return RichTexts.Colored(resource.Type.Title, Common.UX.Colors.LightGray);
                    });
                    result.Add($"{T("game.passives.what.label", what)}");
                    result.Add(" ");
                }

                // The session costs are computed here but used only in the fee section further
                // down, which does not depend on the effects being present.
                var sessionEffects = GetSessionResourceEffects();
                var sessionCosts = GameCosts.OfSession(this);
                if (sessionEffects.IsNotEmpty())
                {
                    result.Add(" ");
                    if (Type.SessionSpec.Modificator)
                    {
                        // For modificators, up to two effects follow the label on the same line.
                        // With three or more, the label ends at the colon and the full list goes
                        // on the next line.
                        result.Add(
                            $"{T("station.object.modificator.give.visitors.label")}:" +
                            (sessionEffects.Count <= 2
                                ? $" {RichTexts.Links(sessionEffects, seeValue: false)}"
                                : ""));
                        if (sessionEffects.Count > 2)
                        {
                            result.Add(RichTexts.Links(sessionEffects, seeValue: false));
                        }
                    }
                    else
                    {
                        result.Add(T("station.object.every.usage.visitors.get.label") + ":");
                        result.Add("  " + RichTexts.Links(sessionEffects));
                    }

                    // What a session consumes from the object is shown only inside this block, so
                    // it never appears when there are no visitor effects.
                    var sessionObjectEffects = GetSessionObjectEffects();
                    if (sessionObjectEffects.IsNotEmpty())
                    {
                        result.Add($"{T("station.object.and.consume.label")}:");
                        result.Add("  " + RichTexts.Links(sessionObjectEffects));
                    }
                }

                if (Type.SessionSpec.Traits.Length > 0)
                {
                    result.Add(" ");
                    result.Add(T("influences.visitors.traits.label"));
                    foreach (var it in Type.SessionSpec.Traits)
                    {
                        switch (it.Operation)
                        {
                            // The guarded case must come before the plain ADD case. A zero or
                            // negative LifeTime selects the permanent wording, and Chance is
                            // scaled to a percentage, so 0.25 shows as 25. Operations not matched
                            // here add no line.
                            case StoryStationObjectSessionTraitOperation.ADD when it.LifeTime <= 0:
                                result.Add($"  {T("adds.visitors.trait.what.forever.label", RichTexts.Bolded(RichTexts.Link(it.Trait)), it.Chance * 100f)}");
                                break;
                            case StoryStationObjectSessionTraitOperation.ADD:
                                result.Add($"  {T("adds.visitors.trait.what.label", RichTexts.Bolded(RichTexts.Link(it.Trait)), it.Chance * 100f, it.LifeTime)}");
                                break;
                            case StoryStationObjectSessionTraitOperation.REMOVE:
                                result.Add($"  {T("removes.visitors.trait.what.label", RichTexts.Bolded(RichTexts.Link(it.Trait)), it.Chance * 100f)}");
                                break;
                        }
                    }
                    
                    result.Add(" ");
                }

                if (sessionCosts.IsNotEmpty())
                {
                    if (Type.SessionSpec.Modificator)
                    {
                        result.Add(T("station.object.modificator.fee.label") + ":" +
                                   (sessionCosts.Count <= 2
                                       ? $" {RichTexts.Links(sessionCosts, seeValue: false)}"
                                       : ""));
                        if (sessionCosts.Count > 2)
                        {
                            result.Add(RichTexts.Links(sessionCosts, seeValue: false));
                        }
                    }
                    else
                    {
                        result.Add(T("fee.for.usage.label", RichTexts.Links(sessionCosts, seeValue: false)));
                    }
                }

                // A session time of zero skips this section.
                var sessionTime = GetSessionTime();
                if (sessionTime != 0)
                {
                    if (Type.SessionSpec.Modificator)
                    {
                        // The signed form makes the modificator's change explicit: 5 shows as "+5"
                        // and -3 shows as "-3".
                        result.Add(
                            T("station.object.modificator.session.time.label",
                                RichTexts.Bolded(sessionTime > 0 ? $"+{sessionTime}" : $"{sessionTime}")));
                    }
                    else if (Type.SessionSpec.Enabled)
                    {
                        // A non-modificator object shows its session time only when its session
                        // spec is enabled.
                        result.Add(
                            T("usage.session.time.label",
                                RichTexts.Bolded(sessionTime)));
                    }
                }

                // Merges the ordinary and protagonist production effects, then splits them by sign
                // and leaves out hidden types. An effect with a zero value appears in neither
                // list.
                var productionEffects = GetProductionEffects().Plus(GetProductionProtagonistEffects());
                var productionProduced = productionEffects.Filtered(resource =>
                    resource.Value > 0 && !resource.Type.ViewHidden);
                var productionConsumed = productionEffects.Filtered(resource =>
                    resource.Value < 0 && !resource.Type.ViewHidden);

                if (productionProduced.IsNotEmpty() || productionConsumed.IsNotEmpty())
                {
                    result.Add(" ");
                    // The header with the production interval is written once, only when at least
                    // one produced or consumed line follows.
                    result.Add(T("time.every.min.label", RichTexts.Bolded(GetProductionTime().ToString())) + ":");
                }

                if (productionProduced.IsNotEmpty())
                {
                    result.Add("  " + T("produces.what.label", RichTexts.Links(productionProduced, seeValue: false)));
                }

                if (productionConsumed.IsNotEmpty())
                {
                    result.Add("  " + T("consumes.what.label", RichTexts.Links(productionConsumed, seeValue: false)));
                }


                if (Type.WorkSpec.Enabled)
                {
                    result.Add(" ");
                    var workType = Type.WorkSpec.Type;
                    // Hours are padded to two digits, so a start hour of 9 with an end hour of 18
                    // gives "09:00-18:00".
                    var breakTime = $"{workType.BreakStartHour:00}:00-{workType.BreakEndHour:00}:00";
                    var workTime = $"{workType.StartHour:00}:00-{workType.EndHour:00}:00";
                    result.Add(T("job.for.label", RichTexts.Icon(workType.Icon) + RichTexts.Bolded(workType.Title)));
                    result.Add("  " + T("work.time.label", RichTexts.Colored(workTime, Color.yellow)));
                    result.Add("  " + T("break.time.label", RichTexts.Colored(breakTime, Color.yellow)));
                }

                if (Owners.Count > 0)
                {
                    // Only the first worker visit is considered. The loop breaks on it whether or
                    // not the controller returns text, and a null text adds nothing.
                    foreach (var visit in Owners)
                    {
                        if (visit.IsWorker)
                        {
                            var s = WorkerStationVisitController.GetDroneBehaviourRichText(visit);
                            if (s == null) break;

                            result.Add(" ");
                            result.Add(s);
                            break;
                        }
                    }
                }

                if (Type.Behaviours != null)
                {
                    // Each behaviour's text is requested with a null argument, and blank or
                    // whitespace-only results are skipped along with their spacer.
                    foreach (var behaviour in Type.Behaviours)
                    {
                        var richText = behaviour.ToRichText(null);
                        if (!string.IsNullOrWhiteSpace(richText))
                        {
                            result.Add(" ");
                            result.Add(richText);
                        }
                    }
                }
                

                // Null and empty entries are dropped here, while the single-space spacer lines are
                // kept and become visual blank lines.
                return String.Join("\n", result.Where(it => !string.IsNullOrEmpty(it)));
            }
        }
    }

}
