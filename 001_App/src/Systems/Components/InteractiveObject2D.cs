/*
 * Holds the inspector settings of an interactive 2D object: id, cursor kind, title with icon and
 * placement, outline sprites, selectability and sorting order. It also exposes public UnityEvents
 * for click, select and unselect, plus an untyped Value payload. The collider is resolved lazily.
 * GetInteractiveObject2D returns the instance itself, which is how it satisfies
 * IHasInteractiveObject2D.
 */
using Common.Unity;
using Common.Unity.Components;
using UnityEngine;
using UnityEngine.Events;

namespace App.Systems.Components
{
    public class InteractiveObject2D : MonoBehaviour, IHasInteractiveObject2D
    {
        [SerializeField]
        private string id;
        
        [SerializeField]
        private int sortingOrder;

        [SerializeField]
        private CursorKind cursorKind;

        [SerializeField]
        private string title;

        [SerializeField]
        private Sprite titleIcon;

        [SerializeField]
        private Position titlePosition = Position.LOCAL_BOTTOM;

        [SerializeField]
        private bool outlineEnabled = true;
        
        [SerializeField]
        private SpriteRenderer[] outlineSprites;

        [SerializeField]
        private bool selectable = false;

        [SerializeField]
        private Collider2D collider2D;

        public UnityEvent OnClick = new UnityEvent();
        
        public UnityEvent OnSelected = new UnityEvent();

        public UnityEvent OnUnselected = new UnityEvent();
        
        public System.Object Value { get; set; }
        
        public string Id { get => id; set => id = value; }
        
        public string Title { get => title; set => title = value; }

        public Sprite TitleIcon { get => titleIcon; set => titleIcon = value; }
        
        public Position TitlePosition { get => titlePosition; set => titlePosition = value; }

        public SpriteRenderer[] OutlineSprites { get => outlineSprites; set => outlineSprites = value; }

        public bool OutlineEnabled { get => outlineEnabled; set => outlineEnabled = value; }
        
        public bool Selectable { get => selectable; set => selectable = value; }

        public int SortingOrder { get => sortingOrder; set => sortingOrder = value; }

        public CursorKind CursorKind { get => cursorKind; set => cursorKind = value; }

        /// <summary>
        /// When no collider is assigned, the getter looks for a Collider2D on this GameObject and
        /// stores it, so later reads skip the lookup. If none exists it returns null, and the next
        /// read tries again.
        /// </summary>
        public Collider2D Collider2D
        {
            get
            {
                if (collider2D == null)
                {
                    this.TryGetComponent(out collider2D);
                }
                
                return collider2D;
            }
            set => collider2D = value;
        }

        /// <summary>
        /// An auto-property, so it is not serialized and has to be set from code.
        /// </summary>
        public InteractiveObject2D Parent { get; set; }

        public InteractiveObject2D GetInteractiveObject2D()
        {
            return this;
        }
        
        /// <summary>
        /// Choices for titlePosition; LOCAL_BOTTOM is that field's default.
        /// </summary>
        public enum Position
        {
            LOCAL_BOTTOM,
            LOCAL_CENTER,
            LOCAL_TOP
        }
    }
}
