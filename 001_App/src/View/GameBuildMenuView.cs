/*
 * Drives the station build menu. It lists categories, label filters and buildable entries: blocks
 * the universe has opened and station objects the inventory holds. A pick in the menu becomes the
 * space station's build state. Render rebuilds the lists from scratch each time and is re-entered
 * from the category and label handlers, with flags that skip rebuilding the list just clicked.
 * Inventory changes trigger a full re-render through an observed content version polled in Update.
 * Show takes a universe pause and registers Hide as the "build-object" cancel action; Hide
 * releases the pause, reverses the child tweens and deactivates the object once the longest tween
 * has finished.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.Game;
using App.Game.Inventory;
using App.Systems;
using Common.DI;
using Common.Ext;
using Common.Types;
using Common.Unity;
using Common.Unity.Views;
using Common.View;
using Common.UX;
using Common.Unity.Attributes;


namespace App.View
{
    [UseInjectionOnlyInEditor]
    public class GameBuildMenuView : AbstractComponent
    {
        public Common.Audio.SFX ShowSound;
        public Common.Audio.SFX HideSound;

        [SerializeField] [Member("BlocksPane.Items")]
        private ListView blockList;
        [SerializeField] [Member("BlocksPane")] private HorizontalLayoutGroup blocksPane;
        [SerializeField] [Member("BlocksPane.Labels")]
        private ListView labelList;
        [SerializeField] [Member("CategoryPane.Items")]
        private ListView categoryList;
        [SerializeField] [Member("BrokenPane")]
        private RectTransform brokenPane;
        [SerializeField] private StoryStationBlockCategory[] categories;

        [SerializeField] [Member(null)] private Button deliveryButton;

        private readonly InjectHolder<GameUniverse> universe = Deps.Universe;
        private readonly InjectHolder<GameSpaceStation> spaceStation = Deps.SpaceStation;
        private Inject<StoryBlockStatView> storyBlockStatView;

        /// <summary>
        /// Both selections survive across renders; a null selectedLabel means the "all" filter, and
        /// a null selectedCategory means no visible category had content.
        /// </summary>
        private StoryStationBlockCategory selectedCategory;
        private StoryStationLabel selectedLabel;

        /// <summary>
        /// Fires Render with default flags whenever the inventory's ContentVersion changes, so all
        /// three lists rebuild.
        /// </summary>
        private ObservableValue<uint> inventoryVersion;
        private ObservableValue<bool> deliveryAvailable;

        /// <summary>
        /// Holds the unpause callback from Show; Hide invokes and clears it, so a second Hide
        /// releases nothing.
        /// </summary>
        private System.Action unpauseAction;

        protected override void Awake()
        {
            base.Awake();

            inventoryVersion = ObservableValue<uint>.Create(
                () => Deps.Inventory.Apply(it => it.ContentVersion),
                value =>
                {
                    Render();
                });

            // The delivery button is optional; without it deliveryAvailable stays null and
            // Update's null-conditional skips it, otherwise the button is activated or deactivated
            // to follow the shop's IsAvailable.
            if (deliveryButton)
            {
                deliveryAvailable = ObservableValue<bool>.Create(
                    () => Deps.InventoryShop.Apply(it => it.IsAvailable),
                    Effectors.EffectorOfActive(deliveryButton.gameObject),
                    true);
            }
        }

        /// <summary>
        /// The observables only detect changes when polled, so re-renders happen here at most once
        /// per frame, and only while this component is enabled and active.
        /// </summary>
        private void Update()
        {
            inventoryVersion?.Update();
            deliveryAvailable?.Update();
        }


        [OnAction("DeliveryButton")]
        private void OpenShop()
        {
            // The shop program is launched in the navigation callback, and only if a
            // GameInComputerController is registered at that point; otherwise navigation happens
            // and nothing is launched.
            Navigator.Current.Navigate("computer", () =>
            {
                if (Dependency.TryGet<GameInComputerController>(out var holder))
                {
                    holder.LaunchProgram("shop");
                }
            });
        }

        /// <summary>
        /// withoutCategories skips rebuilding the category list and withoutTags skips the label
        /// list; the block list and broken pane are refreshed on every call.
        /// </summary>
        public void Render(bool withoutCategories = false, bool withoutTags = false)
        {
            Initialize();

            // With no universe the lists keep whatever they showed from the previous render.
            if (!universe.Exists) return;

            // Objects sort by their category's ordering when they have a category, falling back to
            // their own Sort value.
            var objects = universe.Get.StoryUniverse.StationObjects
                .Where(it => it)
                .Where(it => Deps.Inventory.Get.Has(it))
                .OrderBy(it => it.Category ? it.Category.GetSortingOrderOf(it, it.Sort) : it.Sort).ToList();

            var blocks = universe.Get.StoryUniverse.StationBlocks
                .Where(block => block)
                .Where(block => !block.Disabled)
                .Where(block => block.Category)
                .Where(block => universe.Get.IsOpened(block))
                .OrderBy(block => block.Sort).ToList();

            // Keeps the serialized order of the categories array and drops categories with no
            // opened block and no owned object; a category missing from the array never appears
            // even if entries reference it.
            var categoriesV = categories.Where(category =>
                blocks.Any(it => it.Category == category) ||
                objects.Any(it => it.Category == category)).ToList();

            // An earlier choice survives as long as its category still has content; otherwise the
            // first visible category is taken, or null if none is visible.
            if (selectedCategory == null || !categoriesV.Contains(selectedCategory))
            {
                selectedCategory = categoriesV.FirstOrDefault(category =>
                    blocks.Any(it => it.Category == category) ||
                    objects.Any(it => it.Category == category));
            }

            if (categoryList && !withoutCategories)
            {
                // Render runs repeatedly, so handlers are removed before being re-added; otherwise
                // each render would stack another copy.
                categoryList.OnSelected.RemoveAllListeners();
                categoryList.OnRenderItem.RemoveAllListeners();
                categoryList.OnRenderItem.AddListener((item, tr) =>
                {
                    if (item.Value is StoryStationBlockCategory category &&
                        tr.TryGetComponent<HighlightElement>(out var element))
                    {
                        // For example a category asset named "Power" gets the highlight code
                        // "BuildCategory-Power".
                        element.Code = $"BuildCategory-{category.name}";
                    }
                });
                categoryList.Items = categoriesV.Select((it) => new ListViewItem(it.Title, it.Icon, it.Description)
                {
                    Value = it
                }).ToArray();
                // OnSelected was emptied above and is only re-populated afterwards, so any
                // selection event raised here reaches no handler from this view.
                categoryList.SelectByValue(selectedCategory);
                categoryList.OnSelected.AddListener((item, tr) =>
                {
                    if (item.Value is StoryStationBlockCategory category)
                    {
                        // Switching category drops the current build state and label filter, then
                        // re-renders without rebuilding the category list the user just clicked.
                        spaceStation.Get.BuildState = null;
                        selectedCategory = category;
                        selectedLabel = null;
                        GM.Trigger("SelectBuildCategory", category);
                        GM.Trigger($"SelectBuildCategory-{category.name}", category);
                        Render(true);
                        Deps.HighlightDirector.OnExists(instance => instance.Highlight());
                    }
                });
            }

            if (labelList && !withoutTags)
            {
                labelList.OnSelected.RemoveAllListeners();

                // labelsList keeps each label once, labelCounter counts objects per label and
                // countClosed counts the owned objects in the selected category.
                var labelsList = new List<StoryStationLabel>();
                var labelCounter = new Dictionary<StoryStationLabel, int>();
                var countClosed = 0;

                foreach (var obj in objects)
                {
                    if (obj.Category != selectedCategory) continue;
                    countClosed++;
                    if (obj.Labels != null)
                    {
                        foreach (var label in obj.Labels)
                        {
                            if (!labelsList.Contains(label))
                            {
                                labelsList.Add(label);
                            }

                            // The first sighting stores 0 and the increment makes it 1.
                            labelCounter.TryAdd(label, 0);
                            labelCounter[label]++;
                        }
                    }
                }

                // Label filters show when at least two labels each cover two or more objects, or
                // when at least two labels exist among ten or more objects. Example: labels A on 3
                // objects and B on 1, with 5 objects, fails both tests; the same labels over 10
                // objects pass the second.
                var available = (labelCounter.Count >= 2 && labelCounter.Values.All(it => it >= 2)) ||
                                (labelsList.Count >= 2 && countClosed >= 10);
                labelList.gameObject.SetActive(available);

                var paddings = blocksPane.padding;
                // The wider left padding makes room for the label column only while it is visible.
                paddings.left = available ? 73 : 3;
                blocksPane.padding = paddings;

                // The prepended "all" item has a null Value, which the handler below maps back to
                // no filter; real labels sort by SortingOrder, then Title.
                labelList.Items = labelsList
                    .OrderBy(label => label.SortingOrder)
                    .ThenBy(label => label.Title)
                    .Select(label => new ListViewItem(label.Title)
                    {
                        Value = label
                    })
                    .Prepend(new ListViewItem(L18N.T("station.label.all"))).ToArray();

                labelList.OnSelected.AddListener((item, tr) =>
                {
                    if (item.Value == null)
                    {
                        selectedLabel = null;
                    }
                    else if (item.Value is StoryStationLabel label)
                    {
                        selectedLabel = label;
                    }
                    spaceStation.Get.BuildState = null;
                    // Only the block list is rebuilt, leaving the category and label lists as they
                    // are.
                    Render(true, true);
                    Deps.HighlightDirector.OnExists(instance => instance.Highlight());
                });
            }

            if (blockList)
            {
                blockList.OnSelected.RemoveAllListeners();
                blockList.OnRenderItem.RemoveAllListeners();
                blockList.OnRenderItem.AddListener((item, tr) =>
                {
                    if (item.Value is StoryStationObject obj && tr.TryGetComponent<HighlightElement>(out var element1))
                    {
                        element1.Code = $"BuildObject-{obj.name}";
                    }

                    if (item.Value is StoryStationBlock block && tr.TryGetComponent<HighlightElement>(out var element2))
                    {
                        element2.Code = $"BuildBlock-{block.name}";
                    }
                });
                // Blocks of the category come first, then owned objects; the label filter applies
                // only to objects, never to blocks.
                blockList.Items = (blocks
                        .Where(block => block.Category == selectedCategory)
                        .Select(block => new ListViewItem(block)))
                    .Concat(objects
                        .Where(it => it.Category == selectedCategory)
                        .Where(it => selectedLabel == null || (it.Labels != null && it.Labels.Contains(selectedLabel)))
                        .Select(it => new ListViewItem(it))).ToArray();
                // Ownership and opened state are checked again at pick time; if they no longer
                // hold, the build state is cleared instead of set.
                blockList.OnSelected.AddListener((arg0, child) =>
                {
                    if (arg0.Value is StoryStationBlock block)
                    {
                        if (universe.Get.IsOpened(block))
                        {
                            spaceStation.Get.BuildState = new GameSpaceStationBuildState(block);
                            GM.Trigger("SelectBuildBlock", arg0.Value);
                            GM.Trigger($"SelectBuildBlock-{block.name}", arg0.Value);
                        }
                        else
                        {
                            spaceStation.Get.BuildState = null;
                        }
                    }
                    else if (arg0.Value is StoryStationObject obj)
                    {
                        if (Deps.Inventory.Get.Has(obj))
                        {
                            spaceStation.Get.BuildState = new GameSpaceStationBuildState(obj);
                            GM.Trigger("SelectBuildObject", arg0.Value);
                            GM.Trigger($"SelectBuildObject-{obj.name}", arg0.Value);
                        }
                        else
                        {
                            spaceStation.Get.BuildState = null;
                        }
                    }

                    // Recorded for any pick, including ones that cleared the build state.
                    SelectableHolder.InspectedSelectedObject = arg0.Value;
                });
            }

            if (brokenPane)
            {
                // The pane shows while the universe reports the "Building" element as broken.
                brokenPane.gameObject.SetActive(Deps.Universe.Apply(it => it.IsBrokenElement("Building")));
            }
        }

        public void Show()
        {
            // If building is not opened, the menu is forced inactive and a failure message is
            // shown instead.
            if (!GameUniverse.Find().IsOpenedElement("Building"))
            {
                gameObject.SetActive(false);
                GameWindows.ShowFailedAction("Building is not available at now.", "Building");
                return;
            }

            // The pause is taken only when a universe exists; its unpause callback is kept for
            // Hide.
            Deps.Universe.OnExists(instance => unpauseAction = instance.PauseAndUnpauseAction("GameBuildMenuView", 0f));

            // Any pending "move-object" cancel action is invoked and popped first, then Hide
            // becomes the cancel action for this menu.
            GameController.InvokeAndPopCancelAction("move-object");
            GameController.PushCancelAction("build-object", Hide);

            // Rendering before activation makes the first visible frame show current lists.
            Render();
            gameObject.SetActive(true);

            if (ShowSound)
            {
                ShowSound.PlayOnce();
            }

            GetComponentsInChildren<DOTweenAnimation>().ForEach(it =>
            {
                // Tweens on children still inactive after activation, such as a hidden label list,
                // are not restarted.
                if (it.gameObject.activeInHierarchy)
                {
                    it.DORestart();
                    it.DOPlay();
                }
            });

            Deps.HighlightDirector.OnExists(instance => instance.Highlight());

            GM.Trigger("BuildMenu", null);
        }

        [OnAction("CloseBtn")]
        public void Hide()
        {
            // The cancel action is popped first so a later cancel does not call Hide again.
            GameController.PopCancelAction("build-object");
            spaceStation.Get.BuildState = null;

            float timeout = 0;

            if (HideSound)
            {
                HideSound.PlayOnce();
            }

            // timeout becomes the longest duration plus delay among active child tweens; for
            // example tweens of 0.3 s with 0.1 s delay and 0.5 s with none give 0.5 s.
            GetComponentsInChildren<DOTweenAnimation>().ForEach(it =>
            {
                if (timeout < it.duration + it.delay)
                {
                    timeout = it.duration + it.delay;
                }

                it.DOPlayBackwards();
            });

            if (storyBlockStatView.Exists)
            {
                storyBlockStatView.Get.Close(false);
            }

            // Deactivation waits for the reversed tweens, so the "NoBuildMenu" trigger fires after
            // the animation rather than immediately.
            GM.AfterSeconds(timeout, () =>
            {
                gameObject.SetActive(false);
                Deps.HighlightDirector.OnExists(instance => instance.Highlight());
                GM.Trigger("NoBuildMenu", null);
            });

            // The game is unpaused immediately, while the closing animation still plays.
            unpauseAction?.Invoke();
            unpauseAction = null;
            SelectableHolder.InspectedSelectedObject = null;
        }

        public void Toggle()
        {
            if (gameObject.activeSelf)
            {
                Hide();
            }
            else
            {
                Show();
                // Unselect runs even when Show refused to open the menu.
                if (Common.DI.Dependency.TryGet<InteractiveObject2DSystem>(out var holder))
                {
                    holder.Unselect();
                }
            }
        }
    }
}
