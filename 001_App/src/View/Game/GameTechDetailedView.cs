/*
 * Shows one tech from the research tree: its title with research state, description, cost,
 * research time and progress, and panels listing what it unlocks. Data comes from the window
 * template's context in Awake, or from whoever sets it. Update then feeds Data's current state
 * into a set of observable values every frame, and each value was created with one of the Render
 * methods as its callback. Several Render methods call Initialize before touching members, and
 * several end in UpdateTitle so the title suffix follows state changes. Research pays the tech's
 * cost, starts the research and closes the hosting window.
 */
using System;
using System.Linq;
using System.Text;
using App.DataTypes.Flight;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.DataTypes.Trait;
using App.Game;
using App.Game.Command;
using App.Game.Support;
using App.Game.Tech;
using Common.DI;
using Common.GFX;
using Common.Unity;
using Common.Unity.Attributes;
using Common.Unity.Ext;
using Common.Unity.Views;
using Common.UX;
using Common.View;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Common.Types.L18N;

namespace App.View.Game
{
    public class GameTechDetailedView : AbstractComponent
    {
        /// <summary>
        /// Assigned by GameTechTreeView.Render to a callback that clears the tree's selection.
        /// </summary>
        public Action OnUnlock;


        [Member("Title")]
        private TMP_Text uiTitle;
        [Member("Description")]
        private TMP_Text uiDescription;
        /// <summary>
        /// Exactly one of these two buttons is visible while the tech is not unlocked, chosen by
        /// canResearch; once unlocked, both are hidden.
        /// </summary>
        [Member("ResearchButton", Required = true)]
        private Button uiResearchButton;
        [Member("UnavailableResearchButton", Required = true)]
        private RectTransform uiUnavailableResearchButton;
        /// <summary>
        /// Optional, like researchedPane: both are null-checked before use, unlike the Required
        /// members.
        /// </summary>
        [Member("NotResearchedPane")]
        private RectTransform notResearchedPane;
        [Member("ResearchedPane")]
        private RectTransform researchedPane;


        /// <summary>
        /// Shown only while researching; holds the Progress slider and an optional tooltip, which
        /// RenderResearchingPoints fills.
        /// </summary>
        [Member("Researching", Required = true)]
        private RectTransform uiResearching;
        [Member("ResearchingTime", Required = true)]
        private TMP_Text uiResearchingTime;


        /// <summary>
        /// Each unlock list is hidden when its source array is empty, or for elements when no item
        /// results.
        /// </summary>
        [Member("UnlockRacePane", Required = true)]
        private ListView uiUnlockRaces;
        [Member("UnlockElementPane", Required = true)]
        private ListView uiUnlockElements;
        [Member("UnlockBlockPane", Required = true)]
        private ListView uiUnlockBlocks;
        [Member("UnlockObjectPane", Required = true)]
        private ListView uiUnlockObjects;
        [Member("UnlockDocPane", Required = true)]
        private ListView uiUnlockDocs;
        [Member("UnlockFlightSpawnerPane", Required = true)]
        private ListView uiUnlockFlightSpawner;
        [Member("NewProtagonistTraitPane", Required = true)]
        private ListView uiNewProtagonistTraits;

        [Member("UnlockPane", Required = true)]
        private RectTransform uiUnlockPane;
        [Member("CostView", Required = true)]
        private TMP_Text uiCostView;

        /// <summary>
        /// Stays null until Awake finds a GameTech window context or another component sets it;
        /// Update does nothing while it is null.
        /// </summary>
        public GameTech Data { get; set; }

        /// <summary>
        /// Each observable pairs a value with the Render method passed at creation, and Update
        /// pushes Data's state into them.
        /// </summary>
        private ObservableValue<DataTypes.Tech.TechSpec> tech;
        private ObservableValue<bool> unlocked;
        private ObservableValue<bool> canResearch;
        private ObservableValue<bool> canUnlockWithFee;
        private ObservableValue<bool> researching;
        private ObservableValue<int> researchingPoints;
        private ObservableValue<int> complexity;
        private ObservableValue<BehaviourX.GameResources> cost;

        /// <summary>
        /// Passed to CanUnlockWithFee each frame to ask whether the protagonist can pay for the
        /// tech.
        /// </summary>
        private readonly Inject<GameProtagonist> protagonist = new();
        private readonly Inject<GameIcons> icons = new();
        private readonly Inject<GameTech> rootTech = new();

        [Autowired(AutowiredType.ContextLookup)]
        private WindowContentTemplate windowContentTemplate;

        protected override void Awake()
        {
            base.Awake();

            // Uses Unity's bool conversion, so this is true only if the template exists and has
            // not been destroyed. A GameTech context becomes Data, so a window opened with a tech
            // shows that tech.
            if (windowContentTemplate == true)
            {
                if (windowContentTemplate.Context is GameTech gameTech)
                {
                    Data = gameTech;
                }
            }

            tech = ObservableValue<DataTypes.Tech.TechSpec>.Create(null, RenderTechSpec);
            unlocked = ObservableValue<bool>.Create(false, RenderUnlocked);
            canResearch = ObservableValue<bool>.Create(false, RenderCanResearch);
            canUnlockWithFee = ObservableValue<bool>.Create(false, RenderCanUnlockWithFee);
            researching = ObservableValue<bool>.Create(false, RenderResearching);
            researchingPoints = ObservableValue<int>.Create(0, RenderResearchingPoints);
            // The factory overloads take a producer instead of a fixed start value, so complexity
            // and cost are read from Data. With no Data, complexity falls back to 0 and cost falls
            // back to null, which is not rendered: the cost renders once there is Data.
            complexity = ObservableValue<int>.Create(() => Data?.GetComplexity() ?? 0, RenderComplexity);
            cost = ObservableValue<BehaviourX.GameResources>.Create(() => Data?.GetCost(), RenderCost, Data != null);


            // Selecting a station object in the unlock list opens a modal message with its
            // description, title and sprite; items with other values are ignored.
            if (uiUnlockObjects)
            {
                uiUnlockObjects.OnSelected.AddListener((item, _) =>
                {
                    if (item.Value is StoryStationObject storyButtonInfoSpec)
                    {
                        Windows.CreateMessage(storyButtonInfoSpec.Description, storyButtonInfoSpec.Title, image: storyButtonInfoSpec.Sprite).ShowModal();
                    }
                });
            }
        }

        private void Update()
        {
            // Without Data there is nothing to read, so the observables keep their start values.
            if (Data == null) return;
            tech.Set(Data.Spec);
            unlocked.Set(Data.IsUnlocked);
            canResearch.Set(Data.IsCanResearch);
            canUnlockWithFee.Set(Data.CanUnlockWithFee(protagonist.Get));
            researching.Set(Data.IsResearching);
            researchingPoints.Set(Data.ResearchingPoints);
            // complexity and cost get no pushed value; Update makes them re-run their Data
            // producers instead.
            complexity.Update();
            cost.Update();
        }

        /// <summary>
        /// The fee is paid when the research starts; without it in hand nothing starts.
        /// </summary>
        [OnAction("ResearchButton")]
        public void Research()
        {
            // GameCommands.Pay builds a delegate and the trailing () runs it; its bool result
            // gates the research.
            if (!GameCommands.Pay(GameCosts.Of(Data))()) return;
            Data.Research();
            // The window closes only after the research starts; outside a window template the view
            // stays open.
            if (windowContentTemplate) windowContentTemplate.WindowView.Hide();
        }

        private void RenderCost(BehaviourX.GameResources value)
        {
            // Lists the cost's public resources as rich-text links separated by two spaces.
            uiCostView.text = RichTexts.Links(
                value.GetAllPublic(),
                "  ",
                false
            );
        }

        private void RenderComplexity(int value)
        {
            // The slider is looked up by name on each call; if the Researching pane has no
            // Progress child, only the time label changes. Its range runs from 0 to the
            // complexity, so research points map straight onto it.
            if (uiResearching.TryFindDeepChild("Progress", out Slider slider))
            {
                slider.minValue = 0;
                slider.maxValue = value;
            }

            uiResearchingTime.text = T("time.label", RichTexts.Bolded(value));
        }

        private void RenderResearchingPoints(int points)
        {
            if (uiResearching.TryFindDeepChild("Progress", out Slider slider))
            {
                slider.value = points;
                // The percent comes from the raw points over the slider maximum that
                // RenderComplexity set. For example, 30 points with complexity 120 gives (30 /
                // 120) * 100 = 25, and 40 of 120 gives 33.3, which the cast truncates to 33.
                int v = (int)((points / slider.maxValue) * 100f);
                if (uiResearching.TryGetComponent(out Common.Tooltip toolTip) == true)
                {
                    toolTip.Text = $"<b>{v}%</b> ready.";
                }
            }
        }

        private void RenderResearching(bool value)
        {
            // Toggles the progress pane and refreshes the title, which ranks researching ahead of
            // the other states.
            uiResearching.gameObject.SetActive(value);
            UpdateTitle();
        }

        private void RenderCanUnlockWithFee(bool value)
        {
            // Only makes sure the view is initialized; no element depends on the fee flag here.
            Initialize();
        }

        private void RenderCanResearch(bool _canResearch)
        {
            Initialize();
            // canResearch picks which button shows; RenderUnlocked overrides this by hiding both
            // once the tech is unlocked.
            uiResearchButton.gameObject.SetActive(_canResearch);
            uiUnavailableResearchButton.gameObject.SetActive(!_canResearch);
            if (notResearchedPane)
            {
                notResearchedPane.gameObject.SetActive(_canResearch);
            }
            UpdateTitle();
        }

        private void RenderUnlocked(bool _unlocked)
        {
            Initialize();
            // An unlocked tech needs no cost or time, so both are hidden and the researched pane
            // is shown.
            uiCostView.gameObject.SetActive(!_unlocked);
            uiResearchingTime.gameObject.SetActive(!_unlocked);
            if (researchedPane)
            {
                researchedPane.gameObject.SetActive(_unlocked);
            }
            // Hides both buttons whatever canResearch says, so an unlocked tech offers no research
            // action.
            if (_unlocked == true)
            {
                uiResearchButton.gameObject.SetActive(false);
                uiUnavailableResearchButton.gameObject.SetActive(false);
                if (notResearchedPane)
                {
                    notResearchedPane.gameObject.SetActive(false);
                }
            }
            UpdateTitle();
        }

        private void UpdateTitle()
        {
            // Reads Data directly, so Data must be set. The suffix checks researching first, then
            // unlocked, then locked; a tech in none of these states shows only its spec title.
            StringBuilder sb = new StringBuilder(Data.Spec.Title);

            if (Data.IsResearching)
            {
                sb.Append(" - ").Append(T("tech.state.researching.title"));
            }
            else if (Data.IsUnlocked)
            {
                sb.Append(" - ").Append(T("tech.state.researched.title"));
            }
            else if (Data.IsLocked)
            {
                sb.Append(" - ").Append(T("tech.state.not.researched.title"));
            }


            // The same text goes to the local title if present and to the hosting window's title
            // if there is one.
            if (uiTitle == true)
            {
                uiTitle.text = sb.ToString();
            }

            if (windowContentTemplate && windowContentTemplate.WindowView != null)
            {
                windowContentTemplate.WindowView.Title = sb.ToString();
            }
        }


        private void RenderTechSpec(DataTypes.Tech.TechSpec techSpec)
        {
            Initialize();

            // A null spec, the observable's start value, leaves every panel as it was.
            if (techSpec == null)
            {
                return;
            }

            UpdateTitle();

            if (uiDescription)
            {
                uiDescription.text = techSpec.Description;
            }

            // Each race row shows its title and persona icon, with its rich text as the third
            // field.
            uiUnlockRaces.Items = techSpec.UnlockRaces.Select(it => new ListViewItem(it.Title, it.PersonaIcon, it.ToRichText())).ToArray();
            uiUnlockRaces.gameObject.SetActive(techSpec.UnlockRaces.Length > 0);

            var unlockElements = techSpec.UnlockElements.Select(it => new ListViewItem(it.Title, it.Icon, it.Description));
            // A single unlocked element is shown as its own rich text with no separate
            // description; several elements each show a title and a description.
            if (techSpec.UnlockElements.Length == 1)
            {
                unlockElements = techSpec.UnlockElements.Select(it => new ListViewItem(it.ToRichText(), it.Icon, null));
            }
            // A set ValueElement is appended to the element list. Alone, it uses its rich text
            // built from Value; next to other elements, it shows its bold title followed by the
            // value in bold green, plus its description.
            if (techSpec.ValueElement)
            {
                string title = RichTexts.Bolded(techSpec.ValueElement.Title);
                string value = RichTexts.Colored(RichTexts.Bolded(techSpec.Value), Color.green);
                string description = techSpec.ValueElement.Description;
                if (techSpec.UnlockElements.Length == 0)
                {
                    unlockElements = unlockElements.Append(new ListViewItem(techSpec.ValueElement.ToRichText(techSpec.Value), techSpec.ValueElement.Icon, null));
                }
                else
                {
                    unlockElements = unlockElements.Append(new ListViewItem(title + " " + value, techSpec.ValueElement.Icon, description));
                }
            }

            uiUnlockElements.Items = unlockElements.ToArray();
            // Visibility uses the final item count, so a ValueElement on its own keeps the panel
            // visible.
            uiUnlockElements.gameObject.SetActive(uiUnlockElements.Items.Length > 0);

            uiUnlockDocs.Items = techSpec.UnlockDocuments.Select(it => new ListViewItem(it.Title, null, it.Description)
            {
                Value = it
            }).ToArray();
            uiUnlockDocs.gameObject.SetActive(techSpec.UnlockDocuments.Length > 0);

            // Each id is resolved through ContentStore, and ids that resolve to nothing are
            // dropped. The single-item layout is chosen by the number of ids, and the panel shows
            // whenever any id is listed.
            uiUnlockFlightSpawner.Items = techSpec.UnlockFlightSpawners
                .Select(it => Deps.ContentStore.Apply<FlightSpawnerSpec>(instance => instance.Find<FlightSpawnerSpec>(it, true), null))
                .Where(it => it != null).Select(it =>
                    techSpec.UnlockFlightSpawners.Length == 1
                        ? new ListViewItem(it.ToRichText(), null, null)
                        {
                            Value = it,
                        }
                        : new ListViewItem(it.Title, null, it.Description)
                        {
                            Value = it
                        }).ToArray();
            uiUnlockFlightSpawner.gameObject.SetActive(techSpec.UnlockFlightSpawners.Length > 0);

            // Uses the same single-versus-many layout as elements, with the block image as the
            // icon.
            if (techSpec.UnlockBlocks.Length == 1)
            {
                uiUnlockBlocks.Items = techSpec.UnlockBlocks.Select(it => new ListViewItem(it.ToRichText(), it.Image, null)).ToArray();
            }
            else
            {
                uiUnlockBlocks.Items = techSpec.UnlockBlocks.Select(it => new ListViewItem(it.Title, it.Image, it.Description)).ToArray();
            }

            uiUnlockBlocks.gameObject.SetActive(techSpec.UnlockBlocks.Length > 0);

            // Each object spec is kept as the item Value, so the selection listener from Awake can
            // open its message.
            uiUnlockObjects.Items = techSpec.UnlockObjects.Select(it => new ListViewItem(it.Title, it.Sprite, it.Description)
            {
                Value = it
            }).ToArray();
            uiUnlockObjects.gameObject.SetActive(techSpec.UnlockObjects.Length > 0);

            // Traits follow the same pattern; with several traits, the rich text becomes each
            // row's description.
            if (techSpec.NewProtagonistTraits.Length == 1)
            {
                uiNewProtagonistTraits.Items = techSpec.NewProtagonistTraits.Select(it => new ListViewItem(it.ToRichText(), null, null)
                {
                    Value = it
                }).ToArray();
            }
            else
            {
                uiNewProtagonistTraits.Items = techSpec.NewProtagonistTraits.Select(it => new ListViewItem(it.Title, it.Icon, it.ToRichText())
                {
                    Value = it
                }).ToArray();
            }

            uiNewProtagonistTraits.gameObject.SetActive(techSpec.NewProtagonistTraits.Length > 0);

            // Forces layout to be computed now rather than later, so panels resized by the new
            // items get correct sizes; the outer unlock pane is rebuilt last so it sizes around
            // its children.
            LayoutRebuilder.ForceRebuildLayoutImmediate(uiUnlockRaces.GetComponent<RectTransform>());
            LayoutRebuilder.ForceRebuildLayoutImmediate(uiUnlockElements.GetComponent<RectTransform>());
            LayoutRebuilder.ForceRebuildLayoutImmediate(uiUnlockBlocks.GetComponent<RectTransform>());
            LayoutRebuilder.ForceRebuildLayoutImmediate(uiUnlockObjects.GetComponent<RectTransform>());
            LayoutRebuilder.ForceRebuildLayoutImmediate(uiUnlockPane);
        }
    }
}
