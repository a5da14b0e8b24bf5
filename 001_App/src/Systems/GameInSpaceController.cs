/*
 * Keeps the space view's camera where the player left it. OnBeforeLeave stores the camera position
 * and zoom index, and OnNavigate puts them back when the screen is shown again. Arriving from the
 * "control_point" screen also asks the save manager to try a save.
 */
using UnityEngine;
using UnityEngine.UI;
using App.Game;
using App.View;
using Common.Audio;
using Common.UX;
using Common;
using Common.DI;
using Common.Ext;
using Common.Input;
using Common.Types;
using Common.Unity.Attributes;
using Common.View;
using App.GFX;
using DG.Tweening;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

namespace App.Systems {
    public class GameInSpaceController : AbstractGameScreenController {
        private Inject<GameSpaceStation> spaceStation;
        private Inject<GameUniverse> universe;
        private Inject<CameraMovement> cameraMovement;
        private Inject<CameraZoom> cameraZoom;
        /// <summary>
        /// Both are nullable, so on the first visit, with nothing stored yet, the camera is left as
        /// the scene sets it.
        /// </summary>
        private Vector2? cameraPosition;
        private int? cameraZoomIndex;

        public override void OnBeforeLeave(NavigatorScreen next) {
            base.OnBeforeLeave(next);
            if (cameraMovement) {
                cameraPosition = cameraMovement.Get.CameraPosition;
            }
            
            if (cameraZoom) {
                cameraZoomIndex = cameraZoom.Get.ZoomIndex;
            }
        }

        protected override void ToExit() {
            
        }

        public override void OnNavigate(NavigatorScreen previous) {
            base.OnNavigate(previous);

            if (cameraZoomIndex != null) {
                cameraZoom.Get.ZoomTo(cameraZoomIndex.Value);
            }

            if (cameraPosition != null) {
                cameraMovement.Get.CameraPosition = cameraPosition.Value;
            }
            
            // The save only happens on the way back from "control_point", not on every arrival.
            Deps.SaveManager.OnExists(instance => {
                if (previous.Name == "control_point") {
                    instance.TryToSave();
                }
            });
        }
    }
}
