/*
 * Builds a list of UI rows from ListViewItem data by cloning a hidden template child for each
 * item, filling its named child parts, and tracking each clone by item in a dictionary. When a
 * separate selected template exists, selected items use it, and a clone whose selected state no
 * longer matches its template is destroyed and recreated. Selection goes through Select or a row
 * click, and both end in Render, which either rebuilds every clone or reuses those still at the
 * right sibling index. Optional next and previous buttons step the single selection, and their
 * interactable state is refreshed on every render.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Ext;
using Common.Types;
using Common.Unity;
using Common.Unity.Ext;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils = Common.Ext.Utils;

namespace Common.UX {
public class ListView : AbstractComponent {
    [SerializeField] private bool localizable;

    [SerializeField] private bool showOnlySelected;

    [SerializeField] private bool unselectOnClickSelected;

    /// <summary>
    /// -1 means no default. Start applies the value only when it is a valid index: 2 selects the
    /// third item of three, but selects nothing in a list of two.
    /// </summary>
    [SerializeField] private int defaultSelectedIndex = -1;
    [SerializeField] private ListViewItem[] items;
    [SerializeField] private Transform[] emptyItemsObjects;
    [SerializeField] private Transform[] ignoreObjects;
    [SerializeField] private bool tooltipEnabled;
    [SerializeField] private bool tooltipWithTitleEnabled;
    [SerializeField] private bool disableSelectable;

    [Unity.Attributes.Member("Item", OnlyFirstLevel = true)]
    private Transform itemTemplate;

    [Unity.Attributes.Member("SelectedItem", OnlyFirstLevel = true)]
    private Transform selectedItemTemplate;

    [Unity.Attributes.Member("NextButton", OnlyFirstLevel = true)]
    private Button nextButton;

    [Unity.Attributes.Member("PrevButton", OnlyFirstLevel = true)]
    private Button prevButton;

    [SerializeField] private UnityEngine.Events.UnityEvent<ListViewItem, Transform> onSelected = new();

    [SerializeField] private UnityEngine.Events.UnityEvent<ListViewItem> onUnselected = new();

    [SerializeField] private UnityEngine.Events.UnityEvent<ListViewItem, Transform> onBeforeSelected = new();

    [SerializeField] private UnityEngine.Events.UnityEvent<ListViewItem, Transform> onRenderItem = new();

    /// <summary>
    /// Holds the clone for each item; removing an entry forces GetOrCreateItem to build a new clone
    /// for that item on the next render.
    /// </summary>
    private readonly Dictionary<ListViewItem, Transform> menuItemTransforms = new();

    /// <summary>
    /// Items selected through Select(IEnumerable); they render as selected together with
    /// _selectedItem.
    /// </summary>
    private ListViewItem[] _selectedItems = Array.Empty<ListViewItem>();

    public bool Localizable {
        get => localizable;
        set => localizable = value;
    }

    public ListViewItem[] Items {
        get => items;
        set {
            items = value;

            Render();
            // Re-applies the old selection to the new array. Select refuses an item that is no
            // longer in it, so the selection is cleared, while a null selection passes and stays
            // null.
            if (!Select(_selectedItem, false)) {
                _selectedItem = null;
            }
        }
    }


    /// <summary>
    /// -1 when nothing is selected, which makes SelectNext start at index 0.
    /// </summary>
    public int SelectedIndex =>
        _selectedItem != null ?
            Array.IndexOf(items, _selectedItem) :
            -1;

    public ListViewItem SelectedItem {
        get => _selectedItem;
        set {
            // Null is accepted and clears the selection; any item not in Items throws.
            if (!Select(value)) {
                throw new Exception("Unknown list view item");
            }
        }
    }

    public bool ShowOnlySelected {
        get => showOnlySelected;
        set => showOnlySelected = value;
    }

    public int DefaultSelectedIndex {
        get => defaultSelectedIndex;
        set => defaultSelectedIndex = value;
    }

    public Transform[] IgnoreObjects {
        get => ignoreObjects;
        set => ignoreObjects = value;
    }

    public UnityEngine.Events.UnityEvent<ListViewItem, Transform> OnSelected => onSelected;

    public UnityEngine.Events.UnityEvent<ListViewItem> OnUnselected => onUnselected;

    public UnityEngine.Events.UnityEvent<ListViewItem, Transform> OnBeforeSelected => onBeforeSelected;

    public UnityEngine.Events.UnityEvent<ListViewItem, Transform> OnRenderItem => onRenderItem;

    private ListViewItem _selectedItem;

    private bool _rendered;

    private Unity.Views.ObservableValue<ulong> obsLanguageVersion;

    protected override void Awake() {
        base.Awake();

        // On a language change, a localizable list rebuilds every row with the new text but does
        // not refire selection events.
        obsLanguageVersion = L18N.VersionEffector((value) => {
            if (localizable) {
                Render(recreate: true, handleEvents: false);
            }
        });


        if (itemTemplate) {
            itemTemplate.gameObject.SetActive(false);
        } else {
            throw new Exception("Cannot find item template for ListView [" + name + "]");
        }

        if (selectedItemTemplate) {
            selectedItemTemplate.gameObject.SetActive(false);
        }
    }

    private void Start() {
        if (nextButton) {
            nextButton.onClick.AddListener(() => {
                SelectNext();
            });
        }

        if (prevButton) {
            prevButton.onClick.AddListener(() => {
                SelectPrevious();
            });
        }

        if (defaultSelectedIndex > -1 && items.Length > defaultSelectedIndex) {
            SelectedItem = items[defaultSelectedIndex];
        }

        // Skips this render when applying the default selection has already rendered.
        if (!_rendered) {
            Render();
        }
    }

    private void Update() {
        obsLanguageVersion?.Update();
    }

    public bool CanSelectNext() {
        // With no selection the index is -1, so this is true whenever there is at least one item;
        // with 3 items and index 2 it is false.
        var index = SelectedIndex;
        return items.Length > index + 1;
    }

    public bool CanSelectPrevious() {
        // True only when something past the first item is selected.
        var index = SelectedIndex;
        return index - 1 >= 0 && items.Length > index - 1;
    }

    public bool SelectNext() {
        var index = SelectedIndex;
        if (items.Length > index + 1) {
            SelectedItem = items[index + 1];
            return true;
        }

        return false;
    }

    public bool SelectByValue(object value, bool triggerEvents = true) {
        // Returns early without rendering when value is the same reference as the current
        // selection's Value; otherwise the first item whose Value Equals it is selected.
        if (_selectedItem != null && value == _selectedItem.Value) {
            return true;
        }

        var item = items.FirstOrDefault((it) => Equals(it.Value, value));
        if (item == null) {
            return false;
        }

        return Select(item, triggerEvents);
    }

    public bool SelectByUid(string uid, bool triggerEvents = true) {
        var item = items.FirstOrDefault((it) => it.Uid == uid);
        if (item == null) {
            return false;
        }

        return Select(item, triggerEvents);
    }

    public bool SelectByIndex(int index, bool triggerEvents = true) {
        if (index < 0 || index >= items.Length) {
            return false;
        }

        return Select(items[index], triggerEvents);
    }

    public bool Select(ListViewItem value, bool triggerEvents = true) {
        // Destroys the clones of both the old and the new selected item so Render recreates them
        // from the template that matches their new state. Other clones are reused because recreate
        // is false.
        if (value == null || items.Contains(value)) {
            if (_selectedItem != null && menuItemTransforms.TryGetValue(_selectedItem, out var prev)) {
                DestroyImmediate(prev.gameObject);
                menuItemTransforms.Remove(_selectedItem);
            }

            _selectedItem = value;

            if (value != null && menuItemTransforms.TryGetValue(value, out var selectedTransform)) {
                DestroyImmediate(selectedTransform.gameObject);
                menuItemTransforms.Remove(value);
            }

            Render(recreate: false, triggerEvents);
            return true;
        }

        return false;
    }

    public void Select(IEnumerable<ListViewItem> values, bool triggerEvents = true) {
        // Drops the single selection and the clone of each listed item that belongs to Items,
        // using deferred Destroy; values not in Items are still stored in _selectedItems.
        if (_selectedItem != null) {
            if (menuItemTransforms.TryGetValue(_selectedItem, out var prev)) {
                Destroy(prev.gameObject);
            }
            menuItemTransforms.Remove(_selectedItem);
            _selectedItem = null;
        }

        foreach (var v in values) {
            if (v != null && items.Contains(v)) {
                if (menuItemTransforms.TryGetValue(v, out var menuTransform)) {
                    Destroy(menuTransform.gameObject);
                }
                menuItemTransforms.Remove(v);
            }
        }

        _selectedItems = values.ToArray();

        Render(recreate: false, triggerEvents);
    }

    public bool SelectPrevious() {
        var index = SelectedIndex;
        // With no selection the index is -1, so this returns false.
        if (index - 1 >= 0) {
            SelectedItem = items[index - 1];
            return true;
        }

        return false;
    }

    public void Render(bool recreate = true, bool handleEvents = true) {
        _rendered = true;

        Initialize();

        if (itemTemplate) {
            itemTemplate.gameObject.SetActive(false);
        } else {
            throw new Exception("Cannot find item template for ListView [" + name + "]");
        }

        if (selectedItemTemplate) {
            selectedItemTemplate.gameObject.SetActive(false);
        }

        // A full recreate destroys every non-template child first; otherwise existing clones are
        // updated in place.
        if (recreate) {
            Clear();
        }

        if (items is not null) {
            var index = 0;
            foreach (var it in items) {
                GetOrCreateItem(it, handleEvents, index++);
            }
        }

        if (emptyItemsObjects is not null) {
            // Placeholder objects are shown only when Items is null or empty.
            var empty = items == null || items.Length == 0;
            emptyItemsObjects.ForEach(it => it.gameObject.SetActive(empty));
        }

        if (nextButton) {
            nextButton.interactable = CanSelectNext();
        }

        if (prevButton) {
            prevButton.interactable = CanSelectPrevious();
        }

        // Rebuilds the layout now so the container's size reflects the rows in this frame.
        LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
    }

    private void Clear() {
        GetItemsToClear().ForEach(DestroyImmediate);
        menuItemTransforms.Clear();
    }

    private List<GameObject> GetItemsToClear() {
        // Keeps the templates, navigation buttons, ignoreObjects and empty-list placeholders;
        // every other child is treated as a row clone.
        var predicate = new Func<Transform, bool>((it) => it != itemTemplate
                                                          && it != selectedItemTemplate
                                                          && (!nextButton || it != nextButton.transform)
                                                          && (!prevButton || it != prevButton.transform)
                                                          && (ignoreObjects == null || !ignoreObjects.Contains(it))
                                                          && (emptyItemsObjects == null || !emptyItemsObjects.Contains(it)));
        var totalChildCount = Transform.childCount;
        var list = new List<GameObject>(totalChildCount);
        // Walks the children from last to first and only collects them, so destruction happens
        // after the scan.
        for (var i = totalChildCount - 1; i >= 0; i--) {
            var child = transform.GetChild(i);

            if (predicate.Invoke(child)) {
                list.Add(child.gameObject);
            }
        }

        return list;
    }

    private Transform GetOrCreateItem(ListViewItem item, bool handleEvents = true, int index = 0) {
        menuItemTransforms.TryGetValue(item, out var existingTransform);

        var selected = item == _selectedItem || _selectedItems.Contains(item);
        // A clone is rebuilt when it is missing or when its sibling position differs from the
        // item's index. For example, after an earlier row is removed, this item moves from index 2
        // to 1 and its clone is rebuilt.
        var needToCreate = existingTransform == null || existingTransform.GetSiblingIndex() != index;
        if (selectedItemTemplate) {
            // The "[selected]" name prefix records which template a clone came from; a mismatch
            // with the current state forces a new clone from the other template.
            if (existingTransform != null && selected && !existingTransform.name.StartsWith("[selected]")) {
                needToCreate = true;
            }

            if (existingTransform != null && !selected && existingTransform.name.StartsWith("[selected]")) {
                needToCreate = true;
            }
        }

        Transform menuTransform;
        if (needToCreate) {
            if (existingTransform != null) {
                DestroyImmediate(existingTransform.gameObject);
            }


            var t = selectedItemTemplate && selected ? selectedItemTemplate : itemTemplate;

            // Without a template no row is made and null is returned; Render throws before
            // reaching this point, but AddItem calls this method directly.
            if (!t) {
                return null;
            }
            menuTransform = Instantiate(t, transform);
            menuTransform.SetSiblingIndex(index);
        } else {
            menuTransform = existingTransform;
        }

        menuTransform.name = (selected ? "[selected] " : "") + $"Item [{index}]";
        if (selected) {
            if (handleEvents) {
                // Before-selected handlers see the clone before its texts, icon and counter are
                // filled.
                onBeforeSelected?.Invoke(item, menuTransform);
                item.OnBeforeSelected?.Invoke(menuTransform);
            }
        }

        menuTransform.gameObject.SetActive(true);

        if (menuTransform.TryFindDeepChild<TMP_Text>("Text", out var text)) {
            text.text = localizable ? L18N.ExprOrT(item.Text) : item.Text;
            // Each named child part is optional and is hidden when the item has no value for it.
            text.gameObject.SetActive(!string.IsNullOrEmpty(item.Text));
        }

        if (menuTransform.TryFindDeepChild<TMP_Text>("ExtraText", out var extraText)) {
            extraText.text = localizable ? L18N.ExprOrT(item.ExtraText) : item.ExtraText;
            extraText.gameObject.SetActive(!string.IsNullOrEmpty(item.ExtraText));
        }

        if (tooltipEnabled) {
            var tooltip = menuTransform.gameObject.GetComponentOrCreate<Tooltip>();
            var tooltipText = localizable ? L18N.ExprOrT(item.ExtraText) : item.ExtraText;
            if (tooltipWithTitleEnabled) {
                var title = localizable ? L18N.ExprOrT(item.Text) : item.Text;
                // With a title, the tooltip reads as the bolded Text, a line break, then
                // ExtraText.
                tooltip.Text = title.Bolded() + "\n" + tooltipText;
            } else {
                tooltip.Text = tooltipText;
            }
        }

        if (menuTransform.TryFindDeepChild<Image>("Icon", out var icon)) {
            icon.sprite = item.Icon;
            icon.gameObject.SetActive(item.Icon != null);
            icon.SetNativeSize();
        }

        if (menuTransform.TryFindDeepChild<TMP_Text>("Counter", out var counterLabel)) {
            if (menuTransform.TryFindDeepChild<Transform>("CounterPane", out var counterPane)) {
                counterPane.gameObject.SetActive(item.Counter != null);
            }

            counterLabel.text = item.Counter?.ToString();
            counterLabel.gameObject.SetActive(item.Counter != null);
        }

        // The click listener is added only to a fresh clone, so reused clones do not collect
        // duplicate handlers.
        if (needToCreate) {
            if (menuTransform.TryGetComponent<Button>(out var button)) {
                button.onClick.AddListener(() => {
                    var verticalFit = ContentSizePixelPerfectFitter.FitMode.Unconstrained;
                    var horizontalFit = ContentSizePixelPerfectFitter.FitMode.Unconstrained;
                    var fitterChanged = false;
                    // Any pixel-perfect fitter on the list is set to Unconstrained for the click's
                    // re-render, then restored 0.01 seconds later and followed by a layout
                    // rebuild. When the list is inactive, the restore runs at once, since a
                    // coroutine cannot start there.
                    if (TryGetComponent<ContentSizePixelPerfectFitter>(out var fitter) && gameObject.activeInHierarchy) {
                        horizontalFit = fitter.horizontalFit;
                        verticalFit = fitter.verticalFit;
                        fitter.verticalFit = ContentSizePixelPerfectFitter.FitMode.Unconstrained;
                        fitter.horizontalFit = ContentSizePixelPerfectFitter.FitMode.Unconstrained;
                        fitterChanged = true;
                    }

                    try {
                        ClickItem();
                    } finally {
                        if (fitter != null && fitterChanged) {
                            if (gameObject.activeInHierarchy) {
                                StartCoroutine(Utils.SetTimeout(() => {
                                    fitter.horizontalFit = horizontalFit;
                                    fitter.verticalFit = verticalFit;
                                    LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
                                }, time: 0.01f));
                            } else {
                                fitter.horizontalFit = horizontalFit;
                                fitter.verticalFit = verticalFit;
                                LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
                            }
                        }
                    }
                });
            }
        }

        if (menuTransform.TryGetComponent<IListViewItemView>(out var view)) {
            // The third argument is true only for the single selection, not for items selected
            // through the multi-select overload.
            view.SetListViewItem(this, item, item == _selectedItem);
        }

        onRenderItem?.Invoke(item, menuTransform);

        menuItemTransforms[item] = menuTransform;

        // Selection events fire on every render with handleEvents set, not only when the selection
        // changes. With showOnlySelected, unselected clones are hidden.
        if (item == _selectedItem || _selectedItems.Contains(item)) {
            if (showOnlySelected) {
                menuTransform.gameObject.SetActive(true);
            }

            if (handleEvents) {
                item.OnSelected?.Invoke(menuTransform);
                onSelected?.Invoke(item, menuTransform);
                LayoutRebuilder.MarkLayoutForRebuild(GetComponent<RectTransform>());
            }
        } else if (showOnlySelected) {
            menuTransform.gameObject.SetActive(false);
        }

        return menuTransform;

        void ClickItem() {
            // onUnselected fires for the current selection even when the same row is clicked
            // again.
            if (_selectedItem != null) {
                onUnselected?.Invoke(_selectedItem);
            }

            // With unselectOnClickSelected, clicking the selected row clears the selection;
            // otherwise the row stays selected.
            if (unselectOnClickSelected) {
                _selectedItem = _selectedItem == item ? null : item;
            } else {
                _selectedItem = item;
            }

            // Unlike Select, this does not destroy the old clones; they are recreated only when a
            // separate selected template exists and a clone's name prefix no longer matches its
            // state.
            Render(recreate: false);
        }
    }

    public void AddItem(ListViewItem item) {
        // The clone is built with an index equal to the current count, before the item is
        // appended.
        GetOrCreateItem(item, index: items.Length);

        items = items.Append(item).ToArray();
    }

    public void RemoveItem(ListViewItem item) {
        // Only items that have a clone can be removed.
        if (!menuItemTransforms.TryGetValue(item, out var itemTransform)) {
            return;
        }

        if (_selectedItem == item) {
            _selectedItem = null;
        }

        // Removal is handed to a ListViewItemView when the clone has one; the remaining rows are
        // not re-rendered here.
        if (itemTransform.TryGetComponent<ListViewItemView>(out var itemView)) {
            itemView.Remove();
        } else {
            DestroyImmediate(itemTransform.gameObject);
        }


        items = items.Where(viewItem => viewItem != item).ToArray();
    }

    public void SelectFirstCount(int count) {
        // Selects the first count items as a multi-selection, replacing any single selection.
        Select(items.Take(count));
    }

    public void SetItemsRepeated(ListViewItem item, int amount) {
        var copy = new List<ListViewItem>();
        for (var i = 0; i < amount; i++) {
            // Each copy is a new object, so every repeat gets its own clone key in the dictionary;
            // an amount of 0 leaves the list empty.
            copy.Add(new ListViewItem(item.Text, item.Icon, item.ExtraText) {
                Counter = item.Counter,
                Value = item.Value,
                Uid = item.Uid,
            });
        }

        Items = copy.ToArray();
    }
}
}
