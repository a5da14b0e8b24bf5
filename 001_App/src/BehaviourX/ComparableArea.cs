/*
 * Lets a game object be marked for comparison in the current ComparableSystem, highlighted by a
 * sprite mask and a line border while it is selected. Awake gives the area a default id, and Apply
 * later replaces it with a group-prefixed id and sets the value and story document. Start builds
 * the mask and border, then copies the system's activation state. While enabled, the area listens
 * to the system's activate, deactivate, clear and mark events. When activated, a click runs
 * Compare, which sizes the mask and passes a ComparableTarget to the system, and the system's mark
 * event then drives UpdateUI to show or hide the highlight.
 */
using App.DataTypes.Story;
using App.Game;
using App.Systems;
using App.View;
using Common.GFX;
using Common.Types;
using Common.Unity.Components;
using Common.Unity.Ext;
using Common.UX;
using UnityEngine;
using UnityEngine.EventSystems;

namespace App.BehaviourX
{
    /// <summary>
    /// Each instance compares either one story document field or, when checkDocuments is set, a
    /// whole array of documents.
    /// </summary>
    public class ComparableArea : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] bool checkDocuments;
        [SerializeField] StoryDocumentField storyDocumentField;
        [SerializeField] StoryDocument[] storyDocuments;
        [SerializeField] string displayValue;
        [SerializeField] PersonaDocumentValue value;
        [SerializeField] string group;

        string _uid;
        StoryDocument _storyDocument;

        MouseListener mouseListener;
        LineBorder lineBorder;

        public StoryDocumentField StoryDocumentField
        {
            get => storyDocumentField;
            set => storyDocumentField = value;
        }

        public string Group
        {
            get => group;
            set => group = value;
        }

        public bool CheckDocuments
        {
            get => checkDocuments;
            set => checkDocuments = value;
        }

        public StoryDocument[] StoryDocuments
        {
            get => storyDocuments;
            set
            {
                storyDocuments = value;
                // checkDocuments turns on only for a non-null, non-empty array, so assigning null
                // or an empty array sends Compare back to the single-field target.
                checkDocuments = value is {Length: > 0};
            }
        }

        /// <summary>
        /// False when no system is current; otherwise the system is asked about _uid, so a
        /// selection made before Apply changed the id no longer matches.
        /// </summary>
        public bool Selected =>
            ComparableSystem.Current && ComparableSystem.Current.IsCompare(_uid);

        SpriteMask spriteMask;
        bool activated;

        void Awake()
        {
            // Default id; the instance ID keeps ids of different objects apart until Apply
            // prefixes a group.
            _uid = $"field_{gameObject.GetInstanceID()}";

            // Without a Collider2D no MouseListener exists, and the null checks in Activate and
            // Deactivate skip it.
            if (GetComponent<Collider2D>() != null)
            {
                mouseListener = gameObject.AddComponent<MouseListener>();
            }
        }

        void Start()
        {
            // With no value, or a value whose Value is null, and no document check, a value is
            // built from displayValue, keeping the old ValueKind if a value object exists and 0
            // otherwise.
            if (value is not {Value: { }})
            {
                if (!checkDocuments)
                {
                    this.value = new PersonaDocumentValue(displayValue, value?.ValueKind ?? 0);
                }
            }

            // The mask sits on its own root object rather than a child, which is why OnDestroy
            // destroys it separately; its range covers UI sorting orders -9999 to 9999.
            var maskGameObject = new GameObject($"[mask of '{gameObject.name}']");
            spriteMask = maskGameObject.AddComponent<SpriteMask>();
            spriteMask.sprite = Deps.ViewConfiguration.Get.Square4X4Sprite;
            spriteMask.isCustomRangeActive = true;
            spriteMask.backSortingLayerID = SortingLayer.NameToID("UI");
            spriteMask.backSortingOrder = -9999;
            spriteMask.frontSortingLayerID = SortingLayer.NameToID("UI");
            spriteMask.backSortingLayerID = SortingLayer.NameToID("UI");
            spriteMask.frontSortingOrder = 9999;
            // Hidden until UpdateUI finds this area selected.
            spriteMask.enabled = false;
            // A LineBorder already on the object is used as it is; only one added here gets the
            // sorting and material from the view configuration.
            if (!TryGetComponent(out lineBorder))
            {
                lineBorder = gameObject.AddComponent<LineBorder>();
                lineBorder.SortingOrder = Deps.ViewConfiguration.Get.ComparableAreaSortingOrder;
                lineBorder.SortingLayerName = Deps.ViewConfiguration.Get.ComparableAreaSortingLayer;
                lineBorder.Material = Deps.ViewConfiguration.Get.ComparableAreaMaterial;
            }

            // OnEnable has already subscribed to later changes, so this only catches up with
            // whatever state the system was in before Start.
            if (ComparableSystem.Current.Activated)
            {
                Activate();
            }
            else
            {
                Deactivate();
            }
        }

        void OnDestroy()
        {
            // The mask object is destroyed here only while it is active in the hierarchy.
            if (spriteMask && spriteMask.gameObject.activeInHierarchy)
            {
                Destroy(spriteMask.gameObject);
                spriteMask = null;
            }
        }

        void UpdateMaskSize()
        {
            var maskTransform = spriteMask.transform;
            // A Collider2D wins over a RectTransform: the mask takes the collider's world bounds
            // and sits at the transform plus the collider offset. With neither component, the mask
            // keeps its previous transform.
            if (TryGetComponent<Collider2D>(out var collider2D))
            {
                maskTransform.localScale = collider2D.bounds.size * 1f;
                maskTransform.position = transform.position + (Vector3)collider2D.offset;
            }
            else if (TryGetComponent<RectTransform>(out var rectTransform))
            {
                // The rect's pixel size is converted with PixelToRelative before it is used as the
                // mask scale.
                var canvasScale = rectTransform.rect.size.PixelToRelative();
                maskTransform.localScale = canvasScale * 1f;
                maskTransform.position = transform.position;
            }
        }

        void OnEnable()
        {
            // Each listener added here is removed in OnDisable, so a disabled area ignores system
            // events.
            ComparableSystem.Current.OnActivate.AddListener(Activate);
            ComparableSystem.Current.OnDeactivate.AddListener(Deactivate);
            ComparableSystem.Current.OnClear.AddListener(Clear);
            ComparableSystem.Current.OnMarkToCompare.AddListener(UpdateUI);
        }

        void UpdateUI()
        {
            // Acts only when mask visibility and selection disagree, so repeated mark events for
            // other areas do not redraw this border.
            if (spriteMask.enabled != Selected)
            {
                spriteMask.enabled = Selected;
                if (Selected)
                {
                    if (lineBorder)
                    {
                        lineBorder.Draw();
                    }
                }
                else
                {
                    // A deselected area hides its mask and erases its border.
                    Clear();
                }
            }
        }

        void OnDisable()
        {
            ComparableSystem.Current.OnActivate.RemoveListener(Activate);
            ComparableSystem.Current.OnDeactivate.RemoveListener(Deactivate);
            ComparableSystem.Current.OnClear.RemoveListener(Clear);
            ComparableSystem.Current.OnMarkToCompare.RemoveListener(UpdateUI);
        }

        public void Clear()
        {
            spriteMask.enabled = false;
            if (lineBorder)
            {
                lineBorder.Clear();
            }
        }

        /// <summary>
        /// Activation only gates clicks and the MouseListener; it does not change the highlight.
        /// </summary>
        public void Activate()
        {
            activated = true;
            if (mouseListener)
            {
                mouseListener.enabled = true;
            }
        }

        public void Deactivate()
        {
            activated = false;
            if (mouseListener)
            {
                mouseListener.enabled = false;
            }
        }

        DocumentRenderer context;

        public void Apply(DocumentRenderer documentRenderer, PersonaDocumentValue value,
            StoryDocument storyDocument = null)
        {
            context = documentRenderer;
            this.value = value;
            // A missing storyDocument falls back to the renderer's document through Unity's object
            // truth test.
            _storyDocument = storyDocument ? storyDocument : documentRenderer.StoryDocument;

            // With an empty group and a document named Doc, instance 1234 gets the id
            // "Doc::field_1234", so areas that share a group name share a prefix.
            var groupId = string.IsNullOrEmpty(group) ? _storyDocument.name : group;
            _uid = $"{groupId}::field_{gameObject.GetInstanceID()}";
        }

        public void Compare()
        {
            UpdateMaskSize();
            // The flag picks the target: the document array when checkDocuments is set, otherwise
            // the single field.
            var comparableTarget = checkDocuments
                ? new ComparableTarget(transform, _uid, storyDocuments, value)
                : new ComparableTarget(transform, _uid, storyDocumentField, value);
            ComparableSystem.Current.MarkToCompare(comparableTarget);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Clicks are ignored until Activate has run.
            if (activated)
            {
                Compare();
            }
        }
    }
}
