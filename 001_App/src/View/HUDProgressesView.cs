/*
 * A HUD holding any number of progress rows keyed by a string code, each cloned from a hidden
 * template under the template's parent. GetOrCreate creates a row on first use of a code and
 * caches it, so every public method except Remove can create a row. New rows start hidden, with
 * their slider and sprite progress also hidden. The setters update a row's bar, icon or tooltip,
 * and the progress setters also show the row. Remove destroys one row; Clear empties the cache and
 * removes child rows while keeping the template.
 */
using Common;
using Common.Ext;
using System;
using System.Collections.Generic;
using Common.Types;
using Common.UX;
using Common.Unity.Ext;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace App.View
{
    /// <summary>
    /// Holds one row's component references. Show and Hide track the last state they applied so
    /// repeated calls skip SetActive.
    /// </summary>
    class HUDProgressesViewPart
    {
        public Slider slider;
        public Image image;
        public RectTransform rectTransform;
        public UISpriteProgress spriteProgress;
        
        public Tooltip tooltip;

        /// <summary>
        /// A null value means no state has been applied yet, so the first Show or Hide always acts.
        /// After that the cached state is trusted even if the object was toggled elsewhere.
        /// </summary>
        private bool? shown;

        public void Show()
        {
            if (shown != true)
            {
                shown = true;
                if (!rectTransform.gameObject.activeSelf)
                {
                    rectTransform.gameObject.SetActive(true);
                }
            }
        }

        public void Hide()
        {
            if (shown != false)
            {
                shown = false;
                if (rectTransform.gameObject.activeSelf)
                {
                    rectTransform.gameObject.SetActive(false);
                }
            }
        }

        public void Destroy()
        {
            // DestroyImmediate removes the row object at once instead of at the end of the frame.
            UnityEngine.Object.DestroyImmediate(this.rectTransform.gameObject);
        }
    }
    
    public class HUDProgressesView : HUDView
    {
        [SerializeField] protected RectTransform uiProgressTemplate;

        private readonly IDictionary<string, HUDProgressesViewPart> cache = new Dictionary<string, HUDProgressesViewPart>();

        /// <summary>
        /// The template is deactivated so it never appears as a row, and the clones made from it
        /// start inactive.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            var go = uiProgressTemplate.gameObject;
            if (go.activeSelf)
            {
                go.SetActive(false);
            }
        }

        private HUDProgressesViewPart GetOrCreate(string code)
        {
            if (cache.TryGetValue(code, out var found))
            {
                return found;
            }

            if (this.uiProgressTemplate == null)
            {
                throw new Exception("uiProgressTemplate is null");
            }

            // The clone is placed under the template's own parent so it lays out alongside the
            // other rows. It is named after the code with dots replaced, so "res.wood" becomes
            // "res_wood".
            var go = Instantiate(this.uiProgressTemplate, this.uiProgressTemplate.parent);
            go.name = code.Replace(".", "_");
            if (go.gameObject.activeSelf)
            {
                go.gameObject.SetActive(false);
            }

            // The slider and sprite progress stay hidden until a progress setter decides they are
            // in range.
            var slider = go.GetComponentInChildren<Slider>();
            if (slider != null && slider.gameObject.activeSelf)
            {
                slider.gameObject.SetActive(false);
            }

            var spriteProgress = go.GetComponentInChildren<UISpriteProgress>();
            if (spriteProgress != null)
            {
                spriteProgress.gameObject.SetActive(false);
            }

            // The icon is found by the child name "Image"; if it is missing, image stays null and
            // SetIcon has no effect.
            go.transform.TryFindDeepChild("Image", out Image img);
            cache[code] = new HUDProgressesViewPart
            {
                rectTransform = go,
                slider = slider,
                spriteProgress = spriteProgress,
                tooltip = go.GetComponentInChildren<Tooltip>(),
                image = img
            };
            return cache[code];
        }

        public void Show(string code)
        {
            GetOrCreate(code).Show();
        }

        public void Hide(string code)
        {
            // Hiding an unknown code still creates its row, which is then hidden.
            GetOrCreate(code).Hide();
        }


        public void Remove(string code)
        {
            // Unlike Show and Hide, an unknown code is ignored here and no row is created.
            if (cache.TryGetValue(code, out var found))
            {
                found.Destroy();
                cache.Remove(code);
            }
        }

        public HUDProgressesView SetProgressValue(string code, int value)
        {
            var item = GetOrCreate(code);

            var slider = item.slider;

            if (slider)
            {
                slider.value = value;
            
                // The check uses the raw value rather than the slider's clamped value. With a
                // range of 0–100 and a value of 120, the bar is hidden while the row itself is
                // still shown below.
                var inVisual = value >= slider.minValue && value <= slider.maxValue;

                if (slider.gameObject.activeSelf != inVisual)
                { 
                    slider.gameObject.SetActive(inVisual);
                }
            }
            else
            {
                // Sprite progress is used only when the row has no slider.
                var uiSpriteProgress = item.spriteProgress;
                if (uiSpriteProgress)
                {
                    uiSpriteProgress.Value = value;
                    var inVisual = value >= uiSpriteProgress.Min && value <= uiSpriteProgress.Max;
                    if (uiSpriteProgress.gameObject.activeSelf != inVisual)
                    {
                        uiSpriteProgress.gameObject.SetActive(inVisual);
                    }
                }
            }
            item.Show();
            
            return this;
        }       
        
        public HUDProgressesView SetIcon(string code, Sprite icon)
        {
            var item = GetOrCreate(code);
            
            // Nothing happens when the sprite is unchanged; a null icon hides the image object.
            if (item.image && item.image.sprite != icon)
            {
                item.image.sprite = icon;
                item.image.SetNativeSize();
                var vis = icon != null;
                if (item.image.gameObject.activeSelf != vis)
                { 
                    item.image.gameObject.SetActive(vis);
                }
            }
            return this;
        }

        public HUDProgressesView SetTooltip(string code, string tooltip)
        {
            var item = GetOrCreate(code);
            if (item.tooltip)
            {
                item.tooltip.Text = tooltip;
            }
            return this;
        }

        public HUDProgressesView SetTooltip(string code, Func<string> tooltipGetter)
        {
            var item = GetOrCreate(code);
            if (item.tooltip)
            {
                item.tooltip.TextGetter = tooltipGetter;
            }
            return this;
        }

        public HUDProgressesView SetProgress(string code, int value, int min = 0, int max = 100)
        {
            var item = GetOrCreate(code);
            var shouldBeVisible = value >= min && value <= max;
            if (item.slider)
            {
                var go = item.slider.gameObject;
                if (go.activeSelf != shouldBeVisible)
                {
                    go.SetActive(shouldBeVisible);
                }

                // The range is assigned before the value so the slider clamps the value against
                // the new bounds.
                item.slider.maxValue = max;
                item.slider.minValue = min;
                item.slider.value = value;

                if (!go.activeSelf)
                {
                    go.SetActive(true);
                }
            }
            else if (item.spriteProgress)
            {
                var go = item.spriteProgress.gameObject;
                if (go.activeSelf != shouldBeVisible)
                {
                    go.SetActive(shouldBeVisible);
                }

                // SetAll takes the value and range in one call.
                item.spriteProgress.SetAll(value, min, max);

                if (!go.activeSelf)
                {
                    go.SetActive(true);
                }
            }

            item.Show();

            return this;
        }

        /// <summary>
        /// Only the bar is hidden; the row, with its icon and tooltip, stays visible.
        /// </summary>
        public void HideProgress(string code)
        {
            var item = GetOrCreate(code);
            
            if (item.slider && item.slider.gameObject.activeSelf)
            {
                item.slider.gameObject.SetActive(false);
            }

            if (item.spriteProgress && item.spriteProgress.gameObject.activeSelf)
            {
                item.spriteProgress.gameObject.SetActive(false);
            }
        }

        public HUDProgressesView Clear()
        {
            // The cache is emptied first, so later calls build new rows instead of reusing
            // destroyed ones.
            cache.Clear();
            // The predicate excludes the template's transform, so the template survives to clone
            // later rows.
            this.Transform.Clear((tr) => this.uiProgressTemplate.transform != tr);
            return this;
        }

        public static HUDProgressesView Create()
        {
            var prefab = Deps.ViewConfiguration.Get.HUDProgressesPrefab;
            if (prefab != null)
            {
                var newObj = Instantiate(prefab, new Vector3(0, 0, 0),
                    Quaternion.identity);
                if (newObj.gameObject.activeSelf)
                {
                    newObj.gameObject.SetActive(false);
                }

                // Unlike HUDProgressView.Create, a prefab without the component throws instead of
                // having one added. A missing prefab returns null.
                var ret = newObj.GetComponent<HUDProgressesView>();
                if (ret == null)
                {
                    throw new Exception($"HUD prefab '{prefab.name}' hasn't HUDProgressesView component");
                }

                return ret;
            }

            return null;
        }
    }
}
