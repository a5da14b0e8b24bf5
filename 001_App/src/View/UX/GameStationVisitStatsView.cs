/*
 * Refreshes visit statistics once at Start and then every second. Each refresh goes through
 * RenderSafe, so an exception in Render is handled by Execution.RunSafe. The optional button opens
 * the VisitAudit window template with no context. A tooltip component is ensured in Awake for the
 * rendering to fill.
 */
using App.BehaviourX;
using App.DataTypes.Story;
using App.Game;
using Common;
using Common.DI;
using Common.Ext;
using Common.Unity;
using Common.Unity.Attributes;
using Common.Unity.Ext;
using TMPro;
using Common.Unity.Components;
using Common.Unity.Views;
using UnityEngine;
using UnityEngine.UI;
using Utils = Common.Ext.Utils;

namespace App.View.UX
{
    [UseInjectionOnlyInEditor]
    public partial class GameStationVisitStatsView : AbstractComponent
    {
        [SerializeField][Member("Value")] private TMP_Text uiValue;
        [SerializeField][Autowired(AutowiredType.Self | AutowiredType.Weak)] private Button uiButton;

        private Tooltip tooltip;
        private readonly Inject<GameUniverseMigration> migration;
        private readonly Inject<GameUniverseMigrationFlow> migrationFlow;
        private readonly Inject<GameSpaceStation> station;

        protected override void Awake()
        {
            base.Awake();
            tooltip = Common.Ext.Utils.GetComponentOrCreate<Tooltip>(gameObject);
        }

        private void Start()
        {
            // nameof keeps the repeated call tied to the method if it is renamed.
            InvokeRepeating(nameof(RenderSafe), 1f, 1f);
            if (uiButton)
            {
                // SetSingleListener is called instead of AddListener for the button.
                uiButton.onClick.SetSingleListener(() => GameWindows.ShowByTemplate("VisitAudit", null));
            }

            // Draws immediately rather than waiting a second for the first repeat.
            RenderSafe();
        }

        private void RenderSafe()
        {
            Execution.RunSafe(Render);
        }
    }
}
