/*
 * Shows an animated short summary of one flight and gives its full rich text to two tooltips.
 * Setting Flight re-renders at once. A null flight deactivates the object; otherwise the info text
 * is cleared and typed out over one second.
 */
using App.BehaviourX;
using App.DataTypes;
using App.Game;
using App.Game.Flight;
using Common;
using Common.Types;
using Common.UX;
using Common.Unity;
using Common.Unity.Attributes;
using Common.Unity.Ext;
using Common.Unity.Views;
using UnityEngine;
using DG.Tweening;

namespace App.View.FlightBoard
{
    using Common.DI;
    using Common.View;

    [UseInjectionOnlyInEditor]
    public class FlightInfoView : AbstractComponent
    {
        [SerializeField]
        [Member("Info.Text")]
        private TMPro.TMP_Text infoText = null;

        [SerializeField]
        [Member("Info.Text")]
        private Tooltip infoTextTooltip = null;

        [SerializeField]
        [Member("CameraPane")]
        private Tooltip cameraPaneTooltip = null;

        private GameFlight flight;
        public GameFlight Flight
        {
            get => flight;
            set
            {
                flight = value;
                Render();
            }
        }

        private void Render()
        {
            gameObject.gameObject.SetActive(flight != null);

            if (flight != null)
            {
                // Clearing first makes the tween type the text in from empty on every assignment.
                infoText.text = "";
                infoText
                    .DOText(flight.ToShortRichText(), 1f)
                    .SetEase(Ease.Linear);

                // The getters read the flight field when a tooltip is shown, so they follow later
                // Flight assignments.
                if (infoTextTooltip) infoTextTooltip.TextGetter = () => flight.ToRichText();
                if (cameraPaneTooltip) cameraPaneTooltip.TextGetter = () => flight.ToRichText();
            }
        }
    }
}
