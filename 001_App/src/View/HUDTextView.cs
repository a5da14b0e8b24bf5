/*
 * Pooled floating HUD labels. Create takes an instance of the configured prefab from a static pool
 * shared by every label, resets it, and returns the component so callers can chain text, icon,
 * background style, position and animation calls; Show and Debug are such chains. A label goes
 * back to the same pool, keyed by the prefab, either after a delay through AutoDestroy or at once
 * through Dispose. The pool is cleared when play mode starts and when a label is destroyed outside
 * the editor.
 */
using App.BehaviourX;
using App.Game;
using Common;
using Common.Ext;
using Common.Types;
using Common.Unity;
using Common.Unity.Ext;
using TMPro;
using UnityEngine;

namespace App.View
{
    public class HUDTextView : HUDView
    {
        /// <summary>
        /// Static, so one pool serves all labels, with entries keyed by the prefab from view
        /// configuration.
        /// </summary>
        private static readonly GamePrefabObjectPools viewPools = new GamePrefabObjectPools(true);

        [SerializeField] private TextMeshProUGUI uiText;

        private string Text
        {
            get => uiText ? uiText.text : "";
            // Hides the text object whenever the value is null or empty, so an empty label leaves
            // no active text object behind.
            set
            {
                uiText.text = value;
                uiText.gameObject.SetActive(!string.IsNullOrEmpty(value));
            }
        }

        /// <summary>
        /// SubsystemRegistration runs when play mode starts even if domain reload is disabled, so
        /// the static pool does not carry objects over from an earlier session.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ReloadDomain()
        {
            viewPools.Clear();
        }

        public override HUDView WithoutBackground()
        {
            if (uiText)
            {
                // The outline is six times the reciprocal of VectorExtension.PixelPerUnit thick,
                // and the font size is 9; WithBackground instead uses no outline and size 6.
                uiText.outlineWidth = 1f / VectorExtension.PixelPerUnit * 6;
                uiText.outlineColor = Color.black;
                uiText.color = Color.white;
                uiText.fontSize = 9f;
                
                uiText.font = L18N.GetCurrentFont();
                // The outline material pairs with the outline width set above, while
                // WithBackground uses the plain font material.
                uiText.fontSharedMaterial = L18N.GetCurrentFontOutlineMaterial();   
            }

            return base.WithoutBackground();
        }

        public override HUDView WithBackground()
        {
            if (uiText)
            {
                uiText.outlineWidth = 0f;
                uiText.outlineColor = new Color(0, 0, 0, 0);
                uiText.color = Color.white;
                uiText.fontSize = 6;
                
                uiText.font = L18N.GetCurrentFont();
                uiText.fontSharedMaterial = L18N.GetCurrentFontMaterial();
            }

            return base.WithBackground();
        }

        public override HUDView AutoDestroy(float delay = 1.75f)
        {
            // Release waits delay seconds, so the default of 1.75 s sets how long a label from
            // Show stays on screen.
            GM.AfterSeconds(delay, () => Execution.RunSafe(() =>
                {
                    var key = Deps.ViewConfiguration.Get.HudTextPrefab;
                    var actor = gameObject;

                    // Animations are stopped before the object is deactivated and returned, so
                    // tweens started on this label end before it goes back to the pool.
                    KillAnimations();
                    actor.SetActive(false);

                    viewPools.Release(key, actor);
                }
            ));
            return this;
        }

        private void OnDestroy()
        {
            // Outside the editor, destroying a pooled label is treated as unexpected: the warning
            // includes its text, and the whole shared pool is cleared.
            if (!Application.isEditor)
            {
                UnityEngine.Debug.LogWarning($"HUDTextView(text={Text}) was destroyed that should not be happened, pool will be cleared.");
                viewPools.Clear();
            }
        }

        public override HUDView Dispose()
        {
            // Unlike AutoDestroy, this returns the label at once, after hiding it and moving it
            // under the shared cache container. The name marks it as disposed in the hierarchy.
            Hide();
            SetParent(hudCacheContainer);

            Execution.RunSafe(() =>
            {
                var key = Deps.ViewConfiguration.Get.HudTextPrefab;
                var actor = gameObject;
                
                actor.SetActive(false);
                KillAnimations();

                actor.name = "HUDText [Disposed]";
                viewPools.Release(key, actor);
            });
            return this;
        }
        

        public HUDTextView WithText(string text, params object[] args)
        {
            // If args is null, text is used as is, and null text stays null. Otherwise
            // string.Format runs. Because params with no arguments passes an empty array rather
            // than null, WithText("x") is formatted too, so braces in text must form a valid
            // format string.
            Text = args == null ? text : text == null ? null : string.Format(text, args);
            if (uiText) uiText.gameObject.SetActive(!string.IsNullOrEmpty(Text));
            return this;
        }

        public static HUDView Show(Vector3 position, string text, Sprite icon)
        {
            return Create("Show")
                .WithText(text)
                .AutoDestroy()
                .WithIcon(icon)
                .WithoutBackground()
                .ShowAt(position)
                .SlideUp();
        }

        public static HUDTextView Create(string tag)
        {
            var viewPrefab = Deps.ViewConfiguration.Get.HudTextPrefab;
            // Returns null when no prefab is configured, and Show and Debug chain on the result
            // directly.
            if (viewPrefab == null) return null;

            if (tag == null) tag = "Unknown";

            // The first callback keeps the object across scene loads, names it as a preload with
            // the tag and makes sure the component exists. The second names it with the tag,
            // resets text, parent, background style, fade and icon, and deactivates it, so each
            // label starts from the same state.
            return viewPools.Instantiate(
                viewPrefab,
                o =>
                {
                    DontDestroyOnLoad(o);
                    o.name = $"HUDText Preload [{tag}]";
                    o.GetComponentOrCreate<HUDTextView>();
                },
                o =>
                {
                    o.name = $"HUDText [{tag}]";

                    if (o.TryGetComponent(out HUDTextView view))
                    {
                        view.WithText(null)
                            .SetParent(HUDView.hudCacheContainer)
                            .WithBackground()
                            .FadeReset()
                            .WithIcon((Sprite)null);
                    }

                    o.gameObject.SetActive(false);
                }
            ).GetComponentOrCreate<HUDTextView>();
        }

        public static void Debug(string message, params object[] args)
        {
            Create("Debug")
                .WithText(message, args)
                .AutoDestroy()
                .SlideUp()
                .ShowAtCamera();
        }

        private HUDTextView From(Sprite icon, string text = null)
        {
            // Does nothing when both icon and text are empty, which leaves earlier content and
            // sorting layer in place.
            if (icon || !string.IsNullOrEmpty(text))
            {
                WithText(text);
                WithIcon(icon);
                SortingLayer("UI.Station");
            }

            return this;
        }

        public HUDTextView From(GameResource resource, bool invert = false)
        {
            // Null or zero-valued resources are skipped. With invert, the resource is inverted
            // before its link icon and signed string are read.
            if (resource != null && resource.Value != 0)
            {
                if (invert) resource = resource.Invert();
                From(resource.GetLinkIcon(), resource.ToStringWithSign());
            }
            
            return this;
        }

        public HUDTextView FromAll(GameResources resources, bool invert = false)
        {
            // Resources are shown in turn on this same label, each replacing the previous text and
            // icon. The first appears at once and the rest follow at 0.5 s steps through
            // coroutines, so three resources appear at 0, 0.5 and 1.0 s.
            var timeBegin = 0f;

            foreach (var it in resources)
            {
                // The small threshold treats the first item, at time 0, as immediate.
                if (timeBegin <= 0.001f)
                {
                    From(it, invert);    
                }
                else
                {
                    StartCoroutine(Utils.SetTimeout(
                        () => From(it, invert),
                        timeBegin
                    ));
                }

                timeBegin += (0.5f);
            }

            return this;
        }
    }
}
