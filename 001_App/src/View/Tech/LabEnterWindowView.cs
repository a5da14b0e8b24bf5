/*
 * Window with lab entry choices. Each button sends the scene's Navigator to a named destination
 * and then hides the window.
 */
using App.Game;
using App.Systems;
using Common;
using Common.DI;
using Common.Unity;
using Common.Unity.Attributes;
using Common.View;
using UnityEngine;
using UnityEngine.UI;

namespace App.View.Tech {
    public class LabEnterWindowView : AbstractComponent {
        [Autowired] private WindowContentTemplate template;
        private readonly Inject<GameUniverse> universe = null;
        [Member("ConstructorButton")] private Button constructorButton;

        [OnAction("ResearchButton")]
        public void Research() {
            // Navigation is started before the window hides, and both buttons follow this order.
            SingletonPerScene<Navigator>.Current.Navigate("lab");
            template.WindowView.Hide();
        }

        [OnAction("SpaceStationButton")]
        public void SpaceStation() {
            SingletonPerScene<Navigator>.Current.Navigate("space_station");
            template.WindowView.Hide();
        }
    }
}
