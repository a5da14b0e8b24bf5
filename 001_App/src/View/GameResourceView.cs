/*
 * Drives a Slider-based widget for one StoryResource. The parameterless Render sets the parts that
 * come from the resource asset: slider range, icon, label, tooltip icon and tint colours.
 * Render(GameResource, ...) pushes a current value and builds the tooltip text. Awake caches child
 * components and builds an observer through L18N.VersionEffector whose callback re-runs Render;
 * LateUpdate polls that observer every frame. Setting Resource also re-renders. When Context is
 * set, it supplies the slider maximum instead of the asset's Max.
 */
using App.DataTypes.Story;
using Common;
using Common.Ext;
using Common.Types;
using Common.UX;
using Common.Unity.Ext;
using Common.Unity.Views;
using Common.View;
using App.BehaviourX;
using App.GFX;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace App.View
{
    [RequireComponent(typeof(Slider))]
    public class GameResourceView : MonoBehaviour
    {
        [SerializeField] private StoryResource resource;
        [SerializeField] private SpriteRecolor[] coloredParts;
        [SerializeField] private Image[] coloredSecondaryParts;
        private Image uiIcon;
        private TMPro.TMP_Text uiLabel;
        private Slider uiSlider;
        private Tooltip tooltip;
        private ObservableValue<ulong> obsLanguage;
        
        public GameResources Context { get; set; }
        
        public GameResourcesChangeLog ContextChangeLog { get; set; }

        public StoryResource Resource
        {
            get => resource;
            set
            {
                resource = value;
                // If this runs before Awake has cached the slider, Render returns early and Start
                // does the first render instead.
                this.Render();
            }
        }

        private void Awake()
        {
            tooltip = this.GetComponent<Tooltip>();
            uiSlider = this.GetComponent<Slider>();
            
            // Children are looked up by name; a missing "Icon" or "Label" leaves the field null,
            // and Render then skips that part.
            this.transform.TryFindDeepChild("Icon", out uiIcon);
            this.transform.TryFindDeepChild("Label", out uiLabel);

            obsLanguage = L18N.VersionEffector(new ObservableOneValueChange<ulong>((_) =>
            {
                Render();
            }));
        }

        private void Start()
        {
            if (resource)
            {
                Render();
            }
        }

        private void LateUpdate()
        {
            // Polling here is what lets the observer's change callback call Render.
            obsLanguage?.Update();
        }

        private void Render()
        {
            // Both are required: without a resource there is nothing to show, and without the
            // slider there is nothing to configure.
            if (!this.resource || !uiSlider) return;

            uiSlider.minValue = this.resource.Min;
            // Context's per-resource maximum wins; with no Context the asset's own Max is used.
            uiSlider.maxValue = Context?.GetMax(resource) ?? this.resource.Max;

            if (uiIcon)
            {
                uiIcon.sprite = this.resource.ViewUiIcon;
                uiIcon.SetNativeSize();
                // The sprite is assigned first and the icon object is then hidden when the
                // resource has no icon.
                uiIcon.gameObject.SetActive(this.resource.ViewUiIcon != null);
            }

            if (uiLabel)
            {
                uiLabel.text = resource.Title;
            }

            if (tooltip)
            {
                tooltip.Icon = this.resource.ViewUiIcon;
            }

            // An alpha of 0.01 or less counts as "no colour set", and the recolor components are
            // left untouched rather than disabled.
            if (this.resource.ViewColor.a > 0.01f)
            {
                this.coloredParts?.ForEach(recolor =>
                {
                    recolor.ReplaceColorFromHSV = true;

                    recolor.ReplaceHSVColor = this.resource.ViewColor;
                    recolor.enabled = true;
                });
            }

            if (this.resource.ViewSecondaryColor.a > 0.01f)
            {
                this.coloredSecondaryParts?.ForEach(img => { img.color = this.resource.ViewSecondaryColor; });
            }
        }

        /// <summary>
        /// The GameResource must be of this view's resource type, or the call throws. Only context
        /// affects the output here: it adds a " / max" suffix unless the resource's maximum is
        /// infinite.
        /// </summary>
        public void Render(GameResource gameResource, GameResources context = null, GameResourcesChangeLog changeLog = null)
        {
            if (this.resource == gameResource.Type)
            {
                if (this.uiSlider)
                {
                    this.uiSlider.value = gameResource.Value;
                }

                if (this.tooltip)
                {
                    string tooltipText = L18N.T(this.resource.ViewTextFormat, gameResource.Value);

                    if (context != null && !this.resource.MaxInfinity)
                    {
                        // For example, value 30 with a context maximum of 100 gives "30 / 100"
                        // when the format yields plain numbers, and the tooltip then reads
                        // Description + " [<b>30 / 100</b>]".
                        tooltipText += " / " + L18N.T(this.resource.ViewTextFormat, context.GetMax(gameResource.Type));
                    }
                    
                    // The getter closes over tooltipText built now, so the tooltip shows this call's value
                    // until Render runs again.
                    tooltip.TextGetter = () => this.resource.Description + " [<b>" + tooltipText + "</b>]";
                }
            }
            else
            {
                throw new Exception($"Unable render {gameResource.Type.name} as {this.resource.name}");
            }
        }
    }
}
