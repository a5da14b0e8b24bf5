/*
 * Part of the partial persona-visit stat view. This part closes the view on cancel input and keeps
 * the FollowToggle showing whether a follow target is set.
 */
namespace App.View
{
    using App.DataTypes.Trait;
    using App.Game;
    using Common.DI;
    using Common.Unity.Ext;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    public partial class StationPersonaStatView : MonoBehaviour
    {
        private readonly Inject<global::Game.GameFaker> gameFaker;
        private readonly Inject<StationObjectStatView> stationObjectStatView;
        private readonly Inject<CameraMovement> cameraMovement;
        private GamePersonaVisit visit;

        private void Update()
        {
            if (Common.Input.UniInput.IsCancelDown())
            {
                Uninspect();
            }
        }

        /// <summary>
        /// A non-null target turns the toggle on and null turns it off. Setting isOn also raises
        /// the toggle's onValueChanged listeners.
        /// </summary>
        private void ChangeFollow(Transform obj)
        {
            if (transform.TryFindDeepChild("FollowToggle", out Toggle toggle))
            {
                toggle.isOn = obj != null;
            }
        }
    }
}
