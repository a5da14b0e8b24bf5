/*
 * Displays one game resource as an icon, a title, a formatted value and a background bar filled by
 * value over maximum, with an optional rich tooltip. Callers set Data and, optionally, Context and
 * ContextChangeLog. Awake wraps the resource type, value and maximum in observables that Update
 * polls each frame, and each one renders only its own part. A localization change forces the type
 * and the value to re-render, so translated titles and formats are rewritten.
 */
using App.BehaviourX;
using Common;
using Common.Unity;
using Common.Unity.Attributes;
using Common.Unity.Views;
using Common.UX;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using Common.Ext;
using App.DataTypes.Story;
using Common.Types;
using UnityEngine.Serialization;

namespace App.View.Resource
{
    public class GameResourceIndicatorView : AbstractComponent
    {
        /// <summary>
        /// When set, supplies the maximum for each resource type, overriding the type's own Max.
        /// </summary>
        public GameResources Context { get; set; }
        /// <summary>
        /// Source of recent changes listed at the bottom of the tooltip; null hides that section.
        /// </summary>
        public GameResourcesChangeLog ContextChangeLog { get; set; }
        public GameResource Data { get; set; }
        private ObservableValue<int> value;
        private ObservableValue<int> maxValue;
        private ObservableValue<StoryResource> resource;

        [Member("Icon")]
        private Image uiIcon;

        [Member("Label")]
        private TMP_Text uiLabel;

        [Member("Value")]
        private TMP_Text uiValue;

        [Member("BackgroundValue")]
        private Image uiBackgroundValue;

        [Autowired(AutowiredType.Editor)]
        private Tooltip tooltip;

        [SerializeField]
        private bool showValuesInTooltip = false;

        public bool ShowValuesInTooltip { get => showValuesInTooltip; set => showValuesInTooltip = value; }

        private ObservableValue<ulong> obsL18N;

        protected override void Awake()
        {
            base.Awake();

            resource = ObservableValue<StoryResource>.Create(() =>
            {
                return Data?.Type;
            }, RenderResource);

            value = ObservableValue<int>.Create(() =>
            {
                return Data?.Value ?? 0;
            }, RenderValue);

            maxValue = ObservableValue<int>.Create(() =>
            {
                if (Data == null || Data.Type == null)
                {
                    // Returning 1 when there is no data keeps the fill division away from zero.
                    return 1;
                }

                return Context?.GetMax(Data.Type) ?? Data.Type.Max;
            }, RenderMaxValue);

            obsL18N = L18N.VersionEffector((ulong ver) =>
            {
                resource.ForceUpdate();
                value.ForceUpdate();
            });
        }

        private void Update()
        {
            // The type updates before the value, so RenderValue formats with the current
            // resource's text format. The value updates before the maximum, so RenderMaxValue
            // divides the current value.
            resource?.Update();
            value?.Update();
            maxValue?.Update();

            obsL18N?.Update();
        }

        private void RenderResource(StoryResource storyResource)
        {
            if (uiLabel)
            {
                uiLabel.text = storyResource == null ? "" : storyResource.Title;
            }
            if (uiIcon)
            {
                uiIcon.sprite = storyResource == null ? null : storyResource.ViewUiIcon;
                uiIcon.SetNativeSize();
            }
            if (uiBackgroundValue)
            {
                // Tints the bar at 40% opacity, using green when no resource type is known.
                uiBackgroundValue.color = (storyResource == null ? Color.green : storyResource.ViewColor).WithAlpha(0.4f);
            }

            if (tooltip && storyResource != null)
            {
                // Built lazily each time the tooltip shows, so it uses Data, Context and the
                // change log as they are at that moment.
                tooltip.TextGetter = () =>
                {
                    var text = RichTexts.Icon(storyResource.ViewUiIcon) + " <b>" + storyResource.Title + "</b>";
                    if (ShowValuesInTooltip)
                    {
                        text += "\n";
                        // Resources without a maximum show only the value; all others show value /
                        // max.
                        if (storyResource.MaxInfinity)
                        {
                            text += RichTexts.Bolded(Data.ToString());
                        }
                        else
                        {
                            // This path falls back to the type's own Max when no Context is set,
                            // like the maxValue getter.
                            text += RichTexts.Bolded(Data.ToString()) + " / " + storyResource.FormatValue(Context?.GetMax(Data.Type) ?? Data.Type.Max);
                        }
                    }
                    // Appends the description, wrapped with a width of 50 and colored light gray.
                    text += "\n" + RichTexts.Colored(storyResource.Description.WordWrapped(50), Colors.LightGray);

                    if (ContextChangeLog != null && ContextChangeLog.HasChanges(storyResource))
                    {
                        var changes = ContextChangeLog.GetChanges(storyResource).GroupByName();
                        text += "\n\n" + changes.ToRichText();
                    }

                    return text;
                };
            }
        }

        private void RenderMaxValue(int max)
        {
            if (uiBackgroundValue != null && value != null)
            {
                // For a value of 30 and a maximum of 120, the bar is filled to 0.25.
                uiBackgroundValue.fillAmount = (float)value.Value / (float)max;
            }
        }

        private void RenderValue(int val, int oldvalue)
        {
            if (uiValue != null)
            {
                // Falls back to the plain number when no resource type is set.
                uiValue.text = resource.Value != null ? L18N.T(resource.Value.ViewTextFormat, val) : val.ToString();
            }
            // maxValue is created after value in Awake, so it can still be null here.
            if (uiBackgroundValue != null && maxValue != null)
            {
                uiBackgroundValue.fillAmount = (float)val / (float)maxValue.Value;
            }
        }
    }
}
