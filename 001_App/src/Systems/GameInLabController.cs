/*
 * Runs the lab screen. Its tools show only while its story element is opened and not broken, and a
 * broken pane shows otherwise. The tech menu's selection chooses between the tech tree and the
 * galactic radar. The back action first clears a selected tech and leaves the screen only on a
 * later press.
 */
using App.DataTypes.Story;
using App.Game;
using App.View.Game;
using Common.DI;
using Common.Unity.Attributes;
using Common.UX;
using UnityEngine;

namespace App.Systems
{
    public class GameInLabController : AbstractGameScreenController
    {
        [SerializeField] private GameTechTreeView techTreeView;
        [SerializeField] private StoryElement storyElement;
        [Member("BrokenPane")] private Transform brokenPane;
        [Member("TechTree")] private Transform techTree;
        [Member("GalacticRadar")] private Transform galacticRadar;
        [Member("TechMenu")] private Transform techMenu;
        private readonly Inject<GameUniverse> universe;
        private int oldSpeed;

        public override bool NextDayLocked => true;
        public override bool UniversePaused => true;

        public override void OnNavigate(NavigatorScreen previous)
        {
            base.OnNavigate(previous);
            // With no story element assigned, arrival leaves every pane as it was.
            if (storyElement)
            {
                // Falls back to false when no universe is bound, which shows the broken pane.
                if (Deps.Universe.Apply((GameUniverse it) => it.IsOpenedElement(storyElement) && !it.IsBrokenElement(storyElement), false))
                {
                    // Any selection other than "radar", including none, shows the tech tree.
                    techTree.gameObject.SetActive(techMenu.GetComponent<ListView>()?.SelectedItem?.Value != "radar");
                    galacticRadar.gameObject.SetActive(techMenu.GetComponent<ListView>()?.SelectedItem?.Value == "radar");
                    techMenu.gameObject.SetActive(true);
                    if (brokenPane)
                    {
                        brokenPane.gameObject.SetActive(false);
                    }
                }
                else
                {
                    techTree.gameObject.SetActive(false);
                    techMenu.gameObject.SetActive(false);
                    galacticRadar.gameObject.SetActive(false);
                    if (brokenPane)
                    {
                        brokenPane.gameObject.SetActive(true);
                    }
                }
            }
        }

        public void ShowRadar()
        {
            // This only selects the menu item; OnNavigate reads that selection to decide which
            // pane to show.
            techMenu.GetComponent<ListView>().SelectByValue("radar", true);
        }

        [OnAction("BackButton")]
        protected override void ToExit()
        {
            Initialize();
            // Back with a tech selected only deselects it; the next back returns to the previous
            // screen, or to "home".
            if (techTreeView?.SelectedTech != null)
            {
                techTreeView.Select(null);
            }
            else
            {
                Navigator.Current.NavigatePrevious("home");
            }
        }
    }
}
