/*
 * Builds the research lab screen: a menu of the root tech's visible children plus a galactic radar
 * entry, a tree view for the chosen branch, and a detailed window for a single tech. Update waits
 * until a GameTech is registered in Dependency, renders it once, and afterwards re-renders only
 * when a different root appears. Choosing a menu entry switches between the tree and the radar
 * view. Select opens the "Tech" window template with the chosen tech as its context.
 */
using System.Linq;
using App.DataTypes;
using App.DataTypes.Tech;
using App.Game;
using App.Game.Tech;
using Common;
using Common.DI;
using Common.GFX;
using Common.Unity;
using Common.Unity.Views;
using Common.UX;
using Common.View;
using UnityEngine;
using static Common.Types.L18N;

namespace App.View.Game
{
    public class GameTechTreeView : AbstractComponent
    {
        [SerializeField]
        private Transform galacticRadarView;

        [SerializeField]
        private TMPro.TMP_Text uiSelectedTechTitle;

        [Common.Unity.Attributes.Autowired]
        private UnityEngine.UI.ScrollRect uiScrollRect;

        [Common.Unity.Attributes.Member("TechTree", Required = true)]
        private RectTransform uiTree;
        [Common.Unity.Attributes.Member("TechTree.Tree", Required = true)]
        private TreeView uiTreeView;

        [Common.Unity.Attributes.Member("TechMenu", Required = true)]
        private ListView uiMenu;

        [Common.Unity.Attributes.Member("Tech", Required = true)]
        private GameTechDetailedView uiDetailedView;

        private ObservableValue<GameTech> viewTech;

        public GameTech SelectedTech { get => selectedTech;}

        private GameTech selectedTech;


        private void Update()
        {
            if (!Dependency.TryGet<GameTech>(out GameTech tech))
            {
                return;
            }
            if (viewTech == null)
            {
                // The first root found is rendered at once; later frames re-render only through
                // IfNewValue.
                viewTech = new ObservableValue<GameTech>(tech);
                Render(tech);
            }
            else
            {
                viewTech?.IfNewValue(tech, Render);
            }
        }

        private void Render(GameTech rootTech)
        {
            Initialize();
            Select(null);

            if (uiTreeView)
            {

                // Hidden children are left out. The radar entry is tagged with the string "radar",
                // so the listener can tell it apart from techs.
                uiMenu.Items = rootTech.Children.Where(it=>!it.Spec.Hidden).Select(it => new ListViewItem(
                    it.GetNodeText(),
                    it.GetNodeImage(),
                    it.GetNodeExtraText()
                )
                {
                    Value = it
                })
                    .Append(new ListViewItem(T("tech.galactic.radar"), IconPacks.Get("eye-in-magnifying-glass")) { Value = "radar" }).ToArray();

                // Render can run again for a new root, so old listeners are removed to keep one
                // handler per selection.
                uiMenu.OnSelected.RemoveAllListeners();
                uiMenu.OnSelected.AddListener((item, tr) =>
                {
                    if (item.Value is GameTech tech)
                    {
                        uiTree.gameObject.SetActive(true);
                        uiTreeView.gameObject.SetActive(true);
                        galacticRadarView.gameObject.SetActive(false);
                        uiTreeView.Draw(tech);
                        if (uiScrollRect)
                        {
                            // Scrolls to the horizontal center and the bottom, then sets the
                            // position again after a frame so it also holds once the freshly drawn
                            // tree is laid out.
                            uiScrollRect.normalizedPosition = new Vector2(0.5f, 0);
                            GM.AfterFrame(() => uiScrollRect.normalizedPosition = new Vector2(0.5f, 0));
                        }
                        Deps.HighlightDirector.OnExists(instance=>instance.Highlight());
                        // Reports the sub-screen named "Lab-" plus the branch's spec name to the
                        // trigger manager.
                        Deps.TriggerManager.OnExists(instance=>instance.NavigateToSubScreen($"Lab-{((GameTech) item.Value).Spec.name}"));
                    }
                    else
                    {
                        uiTree.gameObject.SetActive(false);
                        uiTreeView.gameObject.SetActive(false);
                        galacticRadarView.gameObject.SetActive(true);
                        Deps.HighlightDirector.OnExists(instance=>instance.Highlight());
                    }
                });

                // Opens the first child's branch at start, so the root must have at least one
                // child.
                uiMenu.SelectByValue(rootTech.Children[0]);
                
            }

            uiDetailedView.OnUnlock = () => Select(null);
        }

        public void Select(GameTech gameTech)
        {
            Initialize();
            selectedTech = gameTech;
            if (gameTech != null)
            {
                // The window receives the tech as its context, which GameTechDetailedView reads in
                // Awake; any result from the window clears the selection.
                Windows.ShowByTemplate("Tech", gameTech).OnResult(o => { selectedTech = null; });
            }

            uiMenu.gameObject.SetActive(true);
            uiTreeView.gameObject.SetActive(true);
        }
        
    }
}
