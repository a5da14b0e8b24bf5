/*
 * Penalty report panel that holds references to its UI parts and an injected cabin controller,
 * with no behaviour of its own. Each part is marked with Member: three use no argument, while the
 * rest name a path such as "Penalty.Value" for the value text under the Penalty element.
 */
namespace App.View
{
    using App.DataTypes;
    using App.DataTypes.Story;
    using App.Game;
    using App.Systems;
    using Common.DI;
    using Common.Types;
    using Common.Unity;
    using Common.Unity.Attributes;
    using Common.Unity.Ext;
    using Common.UX;
    using UnityEngine;
    using UnityEngine.UI;

    public class TablePenaltyReportView : AbstractComponent
    {
        [Member]
        private RectTransform rejectNoReason;
        [Member]
        private RectTransform acceptWithErrors;
        [Member]
        private RectTransform forbiddenRace;
        [Member("Preview.Source")]
        private Image previewSource;
        [Member("Penalty")]
        private RectTransform penalty;
        [Member("Penalty.Value")]
        private TMPro.TMP_Text penaltyValue;
        [Member("Reason")]
        private RectTransform reason;
        [Member("Reason.Value")]
        private TMPro.TMP_Text reasonValue;

        private readonly Inject<GameInCabinController> cabinController;

    }
}
