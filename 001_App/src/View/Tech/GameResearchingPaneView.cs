/*
 * Shows the researching view only while a tech is being researched. The observable value is polled
 * every frame in Update and hands its value to Render, which hides the view when the value is
 * null.
 */
using App.Game;
using App.Game.Tech;
using Common.DI;
using Common.Unity;
using Common.Unity.Views;
using UnityEngine;

namespace App.View.Tech {
    public partial class GameResearchingPaneView : AbstractComponent {
        [SerializeField] private global::App.View.UX.GameResearchingView researchingView;
        private readonly Inject<GameUniverse> universe = null;
        private ObservableValue<GameTech> researchingTech;

        protected override void Awake() {
            base.Awake();
            researchingTech = ObservableValue<GameTech>.Create(FindResearchingTech, Render, true, null);
        }

        private void Update() {
            researchingTech?.Update();
        }

        private void Render(GameTech value) {
            if (researchingView) researchingView.gameObject.SetActive(value != null);
        }
    }
}
