/*
 * Shows one serialized story resource with an icon and value, and a tooltip holding its bold title
 * and description. The tooltip is created if absent and anchored bottom-centre in Awake. Start
 * fills the view at once and then refreshes it every second.
 */
using App.DataTypes.Story;
using App.Game;
using Common;
using Common.DI;
using Common.Unity;
using Common.Unity.Attributes;
using Common.View;
using Common.Unity.Components;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Utils = Common.Ext.Utils;

namespace App.View.UX
{
    [UseInjectionOnlyInEditor]
    public partial class GameStationResourceView : AbstractComponent
    {
        [SerializeField] private StoryResource resource;
        [SerializeField][Member("Icon")] private Image uiIcon;
        [SerializeField][Member("Value")] private TMP_Text uiValue;
        private readonly Inject<GameSpaceStation> station;
        private Tooltip tooltip;

        protected override void Awake()
        {
            base.Awake();
            tooltip = Utils.GetComponentOrCreate<Tooltip>(gameObject);
            tooltip.Alignment = SpriteAlignment.BottomCenter;
            tooltip.Text = $"<b>{resource.Title}</b>\n{resource.Description}";
        }
        
        private void Start()
        {
            // The method name is passed as a string, so renaming Render silently stops the
            // repeats; the first repeat comes after 1 s.
            InvokeRepeating("Render", 1f, 1f);
            // Draws immediately rather than leaving the view blank for the first second.
            Render();
        }
    }
}
