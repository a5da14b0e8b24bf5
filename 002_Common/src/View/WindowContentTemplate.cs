/*
 * Marks scene objects as window content templates. Each original hides itself and registers in a
 * static registry keyed by its lowercased code. WindowManager finds a template through TryGet,
 * copies it with Clone and sets the clone's context and window view. Clones are flagged, so they
 * never register or unregister themselves. In Start they raise the sorting order of their child
 * tooltips so that those tooltips draw above the window.
 */
using System.Collections.Generic;
using Common.UX;
using UnityEngine;
using UnityEngine.Events;

namespace Common.View
{
    [RequireComponent(typeof(RectTransform))]
    public class WindowContentTemplate : Unity.AbstractComponent
    {
        [SerializeField] private string code;
        [SerializeField] private int modalTooltipSortingOrder = 2;
        /// <summary>
        /// -1 means no custom width; WindowManager applies a width only when it is above 0.
        /// </summary>
        [SerializeField] private float customWidth = -1;
        [SerializeField] private bool closeable = true;
        [SerializeField] private string[] tags = { };

        [Space]
        [SerializeField] private string title;
        [SerializeField] private ListViewItem[] buttons;
        [SerializeField] private bool alwaysModal;
        [SerializeField] private bool destroyOnHide;
        [SerializeField] private bool pauseTimeScale;

        [SerializeField] private UnityEvent<object> onResult;

        /// <summary>
        /// A static registry shared by every instance; keys are lowercased codes, so lookups ignore
        /// case.
        /// </summary>
        private static readonly IDictionary<string, WindowContentTemplate> _templates =
            new Dictionary<string, WindowContentTemplate>();

        private bool registered;
        private object _context;
        private WindowView _windowView;
        private bool _cloned;

        public string Code => code;
        public string Title => title;
        public string[] Tags => tags;
        public ListViewItem[] Buttons => buttons;
        public bool DestroyOnHide => destroyOnHide;
        public bool PauseTimeScale => pauseTimeScale;
        public UnityEvent<object> OnResult => onResult;
        public object Context => _context;
        public WindowView WindowView => _windowView;
        public bool AlwaysModal => alwaysModal;
        public float CustomWidth => customWidth;
        public bool Closeable => closeable;
        public int ModalTooltipSortingOrder => modalTooltipSortingOrder;

        /// <summary>
        /// Cleared at subsystem registration so that entries from an earlier play session do not
        /// survive into the next.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ReloadDomain()
        {
            _templates.Clear();
        }

        public static bool TryGet(string code, out WindowContentTemplate template)
        {
            // Lowercases the code to match the keys written by Register: "InputText" finds the key
            // "inputtext".
            return _templates.TryGetValue(code.ToLower(), out template);
        }

        protected override void Awake()
        {
            base.Awake();
            // Only originals hide and register. Register's flag makes the repeat call from Start a
            // no-op.
            if (!_cloned)
            {
                gameObject.SetActive(false);
                Register();
            }
        }

        private void Start()
        {
            if (!_cloned)
            {
                gameObject.SetActive(false);
                Register();
            }
            else
            {
                foreach (var tooltip in GetComponentsInChildren<Tooltip>())
                {
                    // Clones lift each child tooltip's sorting order by 100, so 5 becomes 105.
                    tooltip.SortingOrder += 100;
                }
            }
        }

        public WindowContentTemplate Clone()
        {
            var clone = Instantiate(this);
            // The flag is set before Initialize runs on the copy.
            clone._cloned = true;
            clone.Initialize();
            return clone;
        }

        private void Register()
        {
            if (registered)
                return;

            registered = true;
            // With duplicate codes, the template registered last replaces the earlier one.
            _templates[code.ToLower()] = this; //add or overwrite
        }

        private void OnDestroy()
        {
            if (!_cloned)
                _templates.Remove(code.ToLower());
        }

        public void SetContext(object context)
        {
            _context = context;
        }

        public void SetWindowView(WindowView view)
        {
            _windowView = view;
        }
    }
}
