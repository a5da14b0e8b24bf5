/*
 * A station block that also reacts to a click on its private-room listener by navigating the
 * scene's Navigator to "home".
 */
namespace App.View.Space {
    using UnityEngine;
    using Common;
    using Common.DI;
    using Common.Unity.Attributes;
    using Common.Unity.Components;
    using Systems;

    [UseInjectionOnlyInEditor]
    public class SpaceStationRootBlockView : SpaceStationBlockView {
        [SerializeField, Member("PrivateRoom")] private MouseListener privateRoomListener;
        
        protected override void Awake() {
            // Keeps the base class's Awake setup before adding the click handler.
            base.Awake();

            if(this.privateRoomListener) {
                this.privateRoomListener.WhenClick.AddListener(() => SingletonPerScene<Navigator>.Current.Navigate("home"));
            }
        }
    }
}
