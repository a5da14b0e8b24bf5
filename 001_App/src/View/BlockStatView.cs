/*
 * Drives an inspector panel for one station block: it fills labels, panes and buttons from the
 * inspected StationBlockInfo and lets the player recolor, rename, destroy it or cancel its
 * destruction. Awake wires the color list. Its items come from StoryUniverse, picking one writes
 * the block's Color, and inspectColor pushes the block's current color back into the list
 * selection on each LateUpdate. TryInspect drops blocks that are already DESTRUCTED before the
 * base class sees them. InspectImpl redraws each bound part and replaces the button click
 * handlers, so clicks act on the block shown most recently.
 */
using System;
using System.Linq;
using App.BehaviourX;
using App.DataTypes;
using App.DataTypes.Story;
using App.Game;
using static App.Game.GameSpaceStation;
using Common;
using Common.DI;
using Common.Types;
using Common.UX;
using Common.Unity.Attributes;
using Common.Unity.Views;
using UnityEngine;
using UnityEngine.UI;

namespace App.View
{
    public class BlockStatView : AbstractStatView<StationBlockInfo>
    {
        private readonly Inject<CameraMovement> cameraMovement;
        
        [Member("Position")]
        private TMPro.TMP_Text uiPosition;

        [Member("ColorPane.Colors")] 
        private ListView uiColors;

        [Member("VisitorsPane.VisitorsView")]
        private TMPro.TMP_Text uiVisitorsView;
        
        [Member("LevelsPane")]
        private RectTransform levelsPane;
        
        [Member("LevelsPane.LevelsView")]
        private TMPro.TMP_Text levelsView;
        
        [Member("EarnedTodayPane")]
        private RectTransform earnedTodayPane;
        
        [Member("EarnedTodayPane.EarnedTodayView")]
        private TMPro.TMP_Text earnedTodayView;

        [Member("ProducedTodayPane")]
        private RectTransform producedTodayPane;
        
        [Member("ProducedTodayPane.EarnedTodayView")]
        private TMPro.TMP_Text producedTodayView;
        
        [Member("RulePane")]
        private RectTransform rulePane;
        
        [Member("RulePane.RuleView")]
        private TMPro.TMP_Text ruleView;
        
        [Member("RenameButton")]
        private Button renameButton;

        [Member] 
        private Button destroyButton;
        
        [Member]
        private Button moveButton;
        
        [Member]
        private Button cancelDestroyButton;

        /// <summary>
        /// Built in Awake from a getter that reads lastInspected's Color and a callback that
        /// selects that color in uiColors. LateUpdate calls Update on it so the list follows color
        /// changes made elsewhere.
        /// </summary>
        private ObservableValue<StoryStationBlockColor> inspectColor;
        
        protected override void Awake()
        {
            base.Awake();

            uiColors.OnRenderItem.AddListener(RenderColorItem);
            // The items are set inside this callback, so the list stays empty until a
            // StoryUniverse instance exists. Each ListViewItem wraps one StoryStationBlockColor,
            // which the render and select handlers read back from item.Value.
            Dependency.OnExists<StoryUniverse>(instance =>
            {
                this.uiColors.Items = instance.StationBlockColors.Select<StoryStationBlockColor, ListViewItem>(color => new ListViewItem(color))
                    .ToArray();
            });
            uiColors.OnSelected.AddListener(SelectColorItem);
            
            // The null-conditional makes the getter yield null instead of throwing when nothing is
            // inspected.
            inspectColor = ObservableValue<StoryStationBlockColor>.Create(() => lastInspected?.Color, value =>
            {
                this.uiColors.SelectByValue(value);
            });
        }

        protected override string GetDescription(StationBlockInfo inspectable)
        {
            // Yields null for a null block.
            return inspectable?.ToRichText();
        }

        public override void TryInspect(object inspectable)
        {
            // The as cast yields null for other types, and those still reach the base class. Only
            // a DESTRUCTED block returns early, which leaves the previous inspection on screen.
            var station = inspectable as StationBlockInfo;
            if (station != null && station.State == StationBlockState.DESTRUCTED)
            {
                return;
            }
            
            base.TryInspect(inspectable);
        }

        private void LateUpdate()
        {
            // Skips the color check while nothing is inspected. The ?. covers the case where Awake
            // has not yet created inspectColor.
            if (lastInspected != null)
            {
                inspectColor?.Update();
            }
        }

        private void SelectColorItem(ListViewItem item, Transform tr)
        {
            // Ignores items that hold no color and selections made while no block is inspected.
            if (!(item.Value is StoryStationBlockColor value) || lastInspected == null)
            {
                return;
            }

            // The next LateUpdate reads this same color back through inspectColor, so the
            // selection stays where the player put it.
            lastInspected.Color = value;
        }

        private void RenderColorItem(ListViewItem item, Transform tr)
        {
            if (!(item.Value is StoryStationBlockColor value))
            {
                return;
            }
            
            // Each component is optional, so a list item template may carry only an Image, only a
            // Tooltip, both or neither.
            if (tr.TryGetComponent(out Image image))
            {
                image.color = value.PreviewColor;
            }

            if (tr.TryGetComponent(out Tooltip tooltip))
            {
                tooltip.Text = value.Title;
            }
        }
        
        protected override void InspectImpl(StationBlockInfo inspectable, bool firstClicked)
        {
            // A Unity object that is unassigned or destroyed tests false, so any section whose
            // field is not bound is skipped. For example, Position (3, 5) renders as "<b>3</b> x
            // <b>5</b>".
            if (uiPosition)
            {
                uiPosition.text = $"<b>{inspectable.Position.x}</b> x <b>{inspectable.Position.y}</b>";
            }
            
            if (renameButton)
            {
                renameButton.gameObject.SetActive(inspectable.IsCanBeRenamed);
                // Clearing first stops repeated InspectImpl calls from stacking handlers that
                // capture blocks inspected earlier.
                renameButton.onClick.RemoveAllListeners();
                renameButton.onClick.AddListener(() =>
                {
                    var old = inspectable.Title;
                    var placeholder = L18N.T("gm.new.visit.name.title");
                    GameWindows.InputText(old, null, L18N.T("gm.new.visit.name.label"), placeholder, L18N.T("gm.new.visit.name.desc"), 
                        newName =>
                    {
                        // The typed name goes into CustomName. Title supplies only the starting
                        // text.
                        inspectable.CustomName = newName;
                    });
                });
            }

            if (uiVisitorsView)
            {
                // Counts visitor visits per race, and the counts become strings for
                // RichTexts.Links. For example, two visits by one race and one by another give
                // {raceA: "2", raceB: "1"}. With no visitors the empty label is shown.
                var visitors = inspectable.FindVisits().Where(visit => visit.IsVisitor)
                                                       .GroupBy(visit => visit.Race)
                                                       .ToDictionary(x => x.Key, y => y.Count().ToString());
                uiVisitorsView.text = RichTexts.Links(visitors, emptyOr: L18N.T("empty.label"));
            }

            if (levelsPane)
            {
                GameResources levelResources = inspectable.GetLevelResources();
                // The pane is hidden when the block has no level resources.
                levelsPane.gameObject.SetActive(levelResources.IsNotEmpty());
                levelsView.text = RichTexts.Links(levelResources, "  ", false, "---");
            }
            
            // Read once, and the tooltip getters below capture this local rather than reading
            // inspectable.TodayStats again.
            var todayStats = inspectable.TodayStats;
            if (earnedTodayPane)
            {
                earnedTodayPane.gameObject.SetActive(todayStats.Earned.IsNotEmpty());
                if (earnedTodayPane.TryGetComponent(out Tooltip tip))
                {
                    // The text is built only when the tooltip asks for it. Unlike the inline view,
                    // it uses "---" as the empty fallback.
                    tip.TextGetter = () => L18N.T("stats.all.days.what.label", RichTexts.Links(todayStats.Earned, "  ", false, "---"));
                }
            }
            if (earnedTodayView)
            {
                earnedTodayView.text = RichTexts.Links(todayStats.Earned, "  ", false, "");
            }

            if (producedTodayPane)
            {
                producedTodayPane.gameObject.SetActive(todayStats.Produced.IsNotEmpty());
                if (producedTodayPane.TryGetComponent(out Tooltip tip))
                {
                    tip.TextGetter = () => L18N.T("stats.all.days.what.label", RichTexts.Links(todayStats.Produced, "  ", false, "---"));
                }
            }
            if (producedTodayView)
            {
                producedTodayView.text = RichTexts.Links(todayStats.Produced, "  ", false, "");
            }

            if (destroyButton)
            {
                // The destroy button shows only for WORKING blocks and the cancel button only for
                // REQUIRE_DESTRUCTED ones, so the two are never visible together.
                destroyButton.gameObject.SetActive(inspectable.State == StationBlockState.WORKING);
                destroyButton.onClick.RemoveAllListeners();
                destroyButton.onClick.AddListener(() =>
                {
                    // IsAbleToDestroy is checked at click time, not when the panel is drawn.
                    // RequireDestroy runs only if the player confirms.
                    if (inspectable.IsAbleToDestroy)
                    {
                        GameWindows.ConfirmToDestroy(inspectable.Title, inspectable.RequireDestroy);
                    }
                    else
                    {
                        GameWindows.ShowFailedAction(L18N.T("station.block.destruct.not.possible.of.adj.rooms.msg"));
                    }
                });
            }
            
            if (cancelDestroyButton)
            {
                cancelDestroyButton.gameObject.SetActive(inspectable.State == StationBlockState.REQUIRE_DESTRUCTED);
                cancelDestroyButton.onClick.RemoveAllListeners();
                // Binds this block's CancelDestroy, replacing the handler for any block shown
                // before.
                cancelDestroyButton.onClick.AddListener(inspectable.CancelDestroy);
            }
            
            if (rulePane)
            {
                var onlyRaces = inspectable.OnlyRaces;
                var forbiddenRaces = inspectable.ForbiddenRaces;
                var onlyResources = inspectable.OnlyResources;
                var forbiddenResources = inspectable.ForbiddenResources;

                // The pane shows if any of the four rule sets is non-empty, and hides otherwise.
                if (onlyRaces.Count > 0 || forbiddenRaces.Count > 0 || onlyResources.IsNotEmpty() || forbiddenResources.IsNotEmpty())
                {
                    rulePane.gameObject.SetActive(true);
                    if (ruleView)
                    {
                        // The text is reset, then one line is appended per non-empty rule, each
                        // ending in "\n". For example, only-races plus forbidden-resources produce
                        // two lines.
                        ruleView.text = "";
                        if (onlyRaces.Count > 0)
                        {
                            ruleView.text += L18N.T("only.for.what.label", RichTexts.Icons(onlyRaces, " ", "")) + "\n";
                        }

                        if (forbiddenRaces.Count > 0)
                        {
                            ruleView.text += L18N.T("forbidden.for.what.label", RichTexts.Icons(forbiddenRaces, " ", "")) + "\n";
                        }

                        if (onlyResources.IsNotEmpty())
                        {
                            ruleView.text += L18N.T("only.with.what.label", RichTexts.Icons(onlyResources, " ", "")) + "\n";
                        }

                        if (forbiddenResources.IsNotEmpty())
                        {
                            ruleView.text += L18N.T("forbidden.with.what.label", RichTexts.Icons(forbiddenResources, " ", "")) + "\n";
                        }
                    }
                }
                else
                {
                    rulePane.gameObject.SetActive(false);
                }
            }
        }
    }
}
