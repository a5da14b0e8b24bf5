/*
 * Shows one document field value on a table view, as text, a sprite or a generated photo,
 * depending on which component the view carries and what the value is. Apply hides the object for
 * a null value; otherwise it shows it, writes the value and then rebuilds the layout when a
 * RectTransform is present. A field marked comparable also keeps a ComparableArea with a
 * BoxCollider2D sized to the field. That area is built on Awake and rebuilt whenever the scene's
 * ComparableSystem raises OnActivate. Start and OnDestroy add and remove that listener only if the
 * system exists.
 */
using System;
using App.Game;
using System.Linq;
using Common;
using App.Systems;
using Common.Ext;
using Common.Types;
using Common.Unity;
using Common.Unity.Ext;
using Common.UX;
using static Game.GameFaker;
using App.DataTypes;
using App.DataTypes.Story;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Vector2 = UnityEngine.Vector2;
using Object = UnityEngine.Object;
using App.GFX;

namespace App.BehaviourX.Table
{
    public class DocumentFieldRenderer : MonoBehaviour
    {
        [SerializeField] private StoryDocumentField storyDocumentField;
        [SerializeField] private Material spriteMaterial;
        [SerializeField] private Vector2 offset;
        [SerializeField] private bool comparable;
        [SerializeField] private string comparableGroup;
        [SerializeField] private bool reverse;
        [SerializeField] private string format;
        [SerializeField] private ComparableArea comparableArea;
        [SerializeField] private GameObject _view;
        public StoryDocumentField StoryDocumentField => storyDocumentField;
        /// <summary>
        /// Falls back to this component's own GameObject when no view is assigned; Unity's
        /// overloaded bool also treats a destroyed view as missing.
        /// </summary>
        private GameObject View => !_view ? gameObject : _view;

        private void Awake()
        {
            UpdateComparable();
        }

        private void Start()
        {
            if (SingletonPerScene<ComparableSystem>.Exists)
            {
                SingletonPerScene<ComparableSystem>.Current.OnActivate.AddListener(UpdateComparable);
            }
        }

        private void OnDestroy()
        {
            if (SingletonPerScene<ComparableSystem>.Exists)
            {
                SingletonPerScene<ComparableSystem>.Current.OnActivate.RemoveListener(UpdateComparable);
            }
        }

        /// <summary>
        /// A null value gives an empty string. A FakeFirstLastName with reverse set returns early
        /// as "Last First", so it skips both the format template and the alien icon.
        /// </summary>
        private string ToString(PersonaDocumentValue value)
        {
            if (value.Value == null)
            {
                return "";
            }

            var result = value.Value.ToString().T();
            // For a date with a format, the format string itself is reversed char by char when
            // reverse is set, e.g. "dd.MM" becomes "MM.dd".
            if (format != string.Empty && value.Value is GameDate date)
            {
                result = date.ToString(reverse ? ReverseString(format) : format);
            }
            else
            {
                if (reverse)
                {
                    if (value.Value is FakeFirstLastName fakeFirstLastName)
                    {
                        return $"{fakeFirstLastName.Last} {fakeFirstLastName.First}";
                    }

                    result = ReverseString(result);
                }

                // The format is used as a template only when it holds both braces and the
                // translated value is not blank; otherwise the plain text stands.
                if (!string.IsNullOrWhiteSpace(result) && format != string.Empty &&
                    format.Contains("{") && format.Contains("}"))
                {
                    result = format.T(result);
                }
            }

            // AlienRace values get their icon as rich text in front of the already formatted text.
            if(value.Value is AlienRace alien)
            {
                result = RichTexts.Icon(alien.Icon) + " " + result;
            }
            
            return result;
        }

        private void UpdateComparable()
        {
            if (comparable)
            {
                // The area is created under the view's parent, so it sits beside the view rather
                // than inside it.
                if (!comparableArea)
                {
                    var go = new GameObject($"[comparable area for '{gameObject.name}']");
                    go.transform.parent = View.transform.parent;
                    go.transform.localPosition = Vector3.zero;
                    go.AddComponent<BoxCollider2D>();
                    comparableArea = go.GetComponentOrCreate<ComparableArea>();
                    comparableArea.Group = comparableGroup;
                }

                // The collider starts at unit size and keeps it if this object has neither a
                // RectTransform nor a BoxCollider2D.
                var cmp = comparableArea.gameObject.GetComponentOrCreate<BoxCollider2D>();
                cmp.size = Vector2.one;
                comparableArea.transform.MoveTo((Vector2) transform.position);
                
                if (TryGetComponent<RectTransform>(out var rt))
                {
                    // The RectTransform size is converted with PixelToRelative and padded by 0.35
                    // on each axis.
                    cmp.size = rt.sizeDelta.PixelToRelative() + new Vector2(0.35f, 0.35f);
                }
                else
                {
                    if (TryGetComponent<BoxCollider2D>(out var col))
                    {
                        cmp.size = col.size;
                        cmp.offset = col.offset;
                        // This object's collider is turned off after its size and offset are
                        // copied, leaving the area's collider as the active one.
                        col.enabled = false;
                    }
                }

                // Reassigned on every refresh so the area always carries the current field.
                comparableArea.StoryDocumentField = storyDocumentField;
            }
            else
            {
                if (comparableArea)
                {
                    // The area is removed at once, and the reference is cleared so a later refresh
                    // with comparable set builds a new one.
                    DestroyImmediate(comparableArea.gameObject);
                    comparableArea = null;
                }
            }
        }

        /// <summary>
        /// Only the first matching case runs: text, then GuiGalaxyCode, then SpriteRenderer, then a
        /// PersonaResult photo.
        /// </summary>
        public void Apply(PersonaDocumentValue value)
        {
            if (value.Value == null)
            {
                Hide();
                return;
            }

            Show();
            try
            {
                if (View.TryGetComponent<TextMeshProUGUI>(out var txt))
                {
                    txt.text = ToString(value);
                }
                else if (View.TryGetComponent<GuiGalaxyCode>(out var galaxyBtn))
                {
                    galaxyBtn.Text = ToString(value);
                }
                else if (View.TryGetComponent<SpriteRenderer>(out var sr))
                {
                    // A value that is not a Sprite clears the sprite; any SpriteRecolor then
                    // renders again.
                    sr.sprite = value.Value is Sprite one ? one : null;
                    if (sr.TryGetComponent<SpriteRecolor>(out var sparo))
                    {
                        sparo.Render(true);
                    }
                }
                else if (value.Value is PersonaResult personaResult)
                {
                    // Earlier photo children are removed first, so repeated calls do not stack
                    // photos.
                    View.transform.FindDeepChildAll("[photo]",false).ForEach(one => Destroy(one.gameObject));
                    
                    var go = new GameObject("[photo]");
                    go.transform.parent = View.transform;
                    // The photo starts at this transform's position plus offset, then is shifted
                    // back by the race's PhotoPoint position when the config defines one.
                    go.transform.MoveTo((Vector2) transform.position, offset);
                    var order = personaResult.Race.Constructor.Conf.PhotoPoint;
                    if (order != null)
                    {
                        go.transform.MoveTo((Vector2) (go.transform.position - order.position));
                    }
                    var renderer = go.AddComponent<SpriteRenderer>();
                    renderer.sharedMaterial = spriteMaterial;
                    renderer.sprite = personaResult.SelfPhoto.Get;
                    if(renderer.gameObject.activeInHierarchy)
                    {
                        renderer.sprite = personaResult.SelfPhoto.Get;
                    }
                    // The photo shows only inside a SpriteMask and is drawn on the face sorting
                    // layer.
                    renderer.maskInteraction = SpriteMaskInteraction.VisibleInsideMask;
                    renderer.sortingLayerName = "ExtendedTable.Face";
                }

                // Applied to every SpriteRenderer under the view, including a photo made just
                // above.
                if (spriteMaterial)
                {
                    View.gameObject.GetComponentsInChildren<SpriteRenderer>()
                        .ForEach(one => one.sharedMaterial = spriteMaterial);
                }
            }
            finally
            {
                // Runs in finally so the layout is rebuilt even when one of the branches above
                // throws.
                if (TryGetComponent<RectTransform>(out var rTran))
                {
                    LayoutRebuilder.ForceRebuildLayoutImmediate(rTran);
                }
            }
        }

        /// <summary>
        /// Deactivates this GameObject, not the separate view.
        /// </summary>
        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Reverses the UTF-16 chars of s, e.g. "abc" becomes "cba".
        /// </summary>
        internal static string ReverseString(string s)
        {
            var chars = s.ToCharArray();
            Array.Reverse(chars);
            return new string(chars);
        }
    }
}
