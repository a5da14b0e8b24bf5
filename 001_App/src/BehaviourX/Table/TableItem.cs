/*
 * Runs a draggable table item that keeps a per-group stacking order, drags linked items along with
 * it, and settles into a hatch, a chip slot or a table area when let go. A static dictionary maps
 * each group to an ordered list of items, and an item's index in that list is its zIndex, which
 * UpdateZIndex turns into a z position and sorting orders for the item and its children. Start
 * wires LeanSelectable select, update and up events to Take, MovingByCursor and Release, so a drag
 * runs Take, then Moving on each update, then Release and MoveToArea. The static takenTableItem
 * marks the one item driving the drag; its references follow it and are shown or hidden by the
 * border area under the cursor.
 */
using Common.GFX;
using Common.Input;
using Common.Unity.Ext;
using Common.Unity.Views;
using Common.Audio;
using DG.Tweening;
using Lean.Touch;
using System;
using System.Collections.Generic;
using App.DataTypes.Story;
using App.View.Table;
using UnityEngine;

namespace App.BehaviourX.Table
{
    public class TableItem : MonoBehaviour
    {
        /// <summary>
        /// Per-group draw order: list index equals zIndex and the last element is frontmost. Items
        /// join in Awake and leave in OnDestroy.
        /// </summary>
        private static readonly IDictionary<string, IList<TableItem>> tableItems = new Dictionary<string, IList<TableItem>>();
        /// <summary>
        /// The item whose drag started first. While it is set, Take on another item still raises
        /// and locks that item but returns before claiming the drag or playing a sound.
        /// </summary>
        private static TableItem takenTableItem = null;

        private readonly List<TableItem> references = new List<TableItem>();
        /// <summary>
        /// -1 means the item has never been taken, which lets the first Take skip the 0.2 second
        /// repeat check.
        /// </summary>
        private float takenTime = -1;
        /// <summary>
        /// Cursor-to-item offset in world units captured by Take and passed to references in
        /// Moving; MoveTo resets it to zero.
        /// </summary>
        [SerializeField]
        private Vector2 takenOffset = Vector2.zero;

        [SerializeField]
        private string id;
        [SerializeField]
        private string group;

        [SerializeField]
        private int zIndexOffset = 0;

        [SerializeField]
        private bool preview = false;

        [SerializeField]
        private bool masked = false;

        [SerializeField]
        private bool transferable = false;

        [SerializeField]
        private bool chip = false;

        [SerializeField]
        private bool chipWindowNoPaddings = false;

        [SerializeField]
        private GameObject chipDisplay;

        [SerializeField]
        private bool locked = false;

        [SerializeField]
        private bool transfered = false;

        [SerializeField]
        private SFX takeSFX;

        [SerializeField]
        private SFX releaseSFX;

        //Cached
        private TableChipSlotView linkedChipSlot = null;

        private int zIndex;
        private SpriteRenderer spriteRenderer;
        private LeanSelectable leanSelectable;
        private LeanDragTranslate leanDragTranslate;
        private SpriteShadow spriteShadow;
        private Rigidbody2D rb;
        private int originalSortingLayerID;
        private int originalSortingOrder;
        /// <summary>
        /// Set by Show; Hide does not clear it.
        /// </summary>
        private bool showed;
        private ObservableValue<Vector2> positionWatcher;

        public string Id { get => id; set => id = value; }
        public string Group { get => group; set => group = value; }
        public bool Locked { get => locked; set => locked = value; }
        public bool IsShowed => showed;
        public bool Transferable => transferable;
        public bool Chip => chip;
        public bool ChipWindowNoPaddings => chipWindowNoPaddings;
        public GameObject ChipDisplay => chipDisplay;
        public bool Transfered => transfered;
        public StoryDocument Document { get; set; }
        public TableChipSlotView LinkedChipSlot { get => linkedChipSlot; set => linkedChipSlot = value; }

        /// <summary>
        /// The setter calls UpdateZIndex even when the value is unchanged, so assigning the current
        /// index still refreshes position and sorting.
        /// </summary>
        public int ZIndex
        {
            get => zIndex;
            set
            {
                if (value != zIndex)
                {
                    zIndex = value;
                }
                UpdateZIndex();
            }
        }

        /// <summary>
        /// Runs before scenes load, so static state left over from an earlier play session does not
        /// reach the next one.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(loadType: RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ReloadDomain()
        {
            tableItems.Clear();
            takenTableItem = null;
        }

        /// <summary>
        /// tableItems.Count is the number of groups, not items; Start overwrites it. Group is a
        /// dictionary key, so it must be non-null here.
        /// </summary>
        private void Awake()
        {
            // This value is replaced with the list position in Start. Real ordering comes from the list reorders.
            zIndex = tableItems.Count;
            if (!tableItems.ContainsKey(group))
            {
                tableItems[group] = new List<TableItem>();
            }
            tableItems[group].Add(this);
        }
        /// <summary>
        /// The same group key is looked up again here, so Group has to match the value it had in
        /// Awake. Remaining items are renumbered through the field, which does not move or re-sort
        /// them until their ZIndex is next assigned.
        /// </summary>
        private void OnDestroy()
        {
            var currentItems = tableItems[group];
            currentItems.Remove(this);
            for (int i = 0; i < currentItems.Count; i++)
            {
                currentItems[i].zIndex = i;
            }
        }

        private void Update()
        {
            
        }

        private void Start()
        {
            // Every item starts at its position in the group list.
            zIndex = tableItems[group].IndexOf(this);

            spriteRenderer = GetComponent<SpriteRenderer>();
            if (spriteRenderer)
            {
                if (masked)
                {
                    spriteRenderer.maskInteraction = SpriteMaskInteraction.VisibleInsideMask;
                }
                originalSortingLayerID = spriteRenderer.sortingLayerID;
                originalSortingOrder = spriteRenderer.sortingOrder;
            }

            leanSelectable = GetComponent<LeanSelectable>();
            if (!leanSelectable)
            {
                leanSelectable = gameObject.AddComponent<LeanSelectable>();
                // Only applied to a selectable created here, so the up event ends the selection.
                leanSelectable.DeselectOnUp = true;
            }

            leanSelectable.OnSelect.AddListener(x =>
            {
                Take(x.ScreenPosition);
            });


            leanSelectable.OnSelectUp.AddListener(x =>
            {
                Release(x.ScreenPosition);
            });

            leanSelectable.OnSelectUpdate.AddListener(x =>
            {
                MovingByCursor();
            });

            leanDragTranslate = GetComponent<LeanDragTranslate>();
            if (!leanDragTranslate)
            {
                leanDragTranslate = gameObject.AddComponent<LeanDragTranslate>();
            }
            // Drag translation applies only while this item's own selectable is selected.
            leanDragTranslate.Use.RequiredSelectable = leanSelectable;

            CreateShadow();
            // The shadow appears only while the item is held.
            spriteShadow.enabled = false;

            if (!masked)
            {
                rb = GetComponent<Rigidbody2D>();
                if (!rb)
                {
                    rb = gameObject.AddComponent<Rigidbody2D>();
                    // FreezeAll keeps physics from moving an added body.
                    rb.constraints = RigidbodyConstraints2D.FreezeAll;
                }
            }
        }

        private void CreateShadow()
        {
            if(!spriteShadow)
            {
                spriteShadow = GetComponent<SpriteShadow>();
                if(!spriteShadow)
                {
                    spriteShadow = gameObject.AddComponent<SpriteShadow>();
                    // Shadow defaults are set only when the component is newly added, not when one
                    // already exists.
                    spriteShadow.Alpha = 0.5f;
                    spriteShadow.Offset = new Vector2(0.125f, -0.125f);
                }
            }
        }

        public void AddReference(TableItem item)
        {
            if(item != this)
            {
                references.Add(item);
            }
        }

        public IList<TableItem> GetReferences()
        {
            return references;
        }

        /// <summary>
        /// Hidden items cannot be picked up. A second Take within 0.2 seconds is ignored: taken at
        /// 5.0 and tried again at 5.1 gives 0.1, which is not above 0.2.
        /// </summary>
        public void Take(Vector2 position)
        {
            if(!spriteRenderer.enabled)
            {
                return;
            }

            if(!locked)
            {
                if (Time.time - takenTime > 0.2f || takenTime < 0f)
                {
                    SendToFront();
                    if (spriteShadow)
                    {
                        spriteShadow.enabled = true;
                    }
                    takenTime = Time.time;
                    // Example: cursor at world (3, 2) over an item at (2.5, 2) gives offset (0.5,
                    // 0).
                    takenOffset = (Vector2)(Camera.main.ScreenToWorldPoint(position) - transform.position);
                    locked = true;
                    if (takenTableItem)
                    {
                        return;
                    }

                    takenTableItem = this;
                    if (takeSFX)
                    {
                        takeSFX.Play(gameObject);
                    }
                    //Take references
                    foreach (var item in GetReferences())
                    {
                        item.SendToFront();
                        item.Take(position);
                    }
                }
            }
        }

        /// <summary>
        /// The tween calls Moving every frame, so references follow and area visibility updates
        /// during the move.
        /// </summary>
        public void MoveTo(Vector3 position, float duration, Action onDone = null)
        {
            takenOffset = Vector2.zero;
            transform.DOMove(position, duration)
                .SetEase(Ease.InOutQuint)
                .OnUpdate(()=> Moving())
                .OnComplete(() => onDone?.Invoke());
        }

        /// <summary>
        /// Moves every reference relative to this item, then checks the TableBorder layer at the
        /// item's position, or at the cursor when dragging, and shows each item whose group matches
        /// the area under that point and hides the rest.
        /// </summary>
        public void Moving(bool byCursor = false)
        {
            var references = GetReferences();
            foreach (var item in references)
            {
                item.transform.MoveTo(transform.position, takenOffset);
                item.transform.SnapToPixel();
            }

            Vector3 position = transform.position;
            if (byCursor)
            {
                position = UniInput.CursorWorldPosition;
            }

            var hit = Physics2D.OverlapPoint(position, LayerMask.GetMask("TableBorder"));
            // Outside any border collider, or over one without a TableArea, visibility stays as it
            // was.
            if (hit)
            {
                if (hit.TryGetComponent<TableArea>(out var area))
                {
                    if (group == area.Group)
                    {
                        Show();
                    }
                    else
                    {
                        Hide();
                    }

                    foreach (var reference in references)
                    {
                        if (reference.group == area.Group)
                        {
                            reference.Show();
                        }
                        else
                        {
                            reference.Hide();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the item that claimed the drag moves by cursor; references are moved by it inside
        /// Moving.
        /// </summary>
        public void MovingByCursor()
        {
            if (locked)
            {
                if (this == takenTableItem)
                {
                    Moving(true);
                }
            }
        }


        /// <summary>
        /// Guarded by the main renderer's state, so repeated calls do nothing; the child loop also
        /// covers this item's own renderer.
        /// </summary>
        private void Hide()
        {
            if (spriteRenderer.enabled)
            {
                spriteRenderer.enabled = 
                    spriteShadow.enabled = false;
                foreach (var canvas in GetComponentsInChildren<Canvas>())
                {
                    canvas.enabled = false;
                }
                foreach (var spriteRenderer in GetComponentsInChildren<SpriteRenderer>())
                {
                    spriteRenderer.enabled = false;
                }
                
            }
        }

        private void Show()
        {
            // The chip display object is deactivated every time Show runs, even when the item is
            // already visible.
            if(chip && chipDisplay)
            {
                chipDisplay.gameObject.SetActive(false);
            }

            showed = true;
            if (!spriteRenderer.enabled)
            {
                spriteRenderer.enabled =
                    spriteShadow.enabled= true;
                foreach (var canvas in GetComponentsInChildren<Canvas>())
                {
                    canvas.enabled = true;
                }
                foreach (var spriteRenderer in GetComponentsInChildren<SpriteRenderer>())
                {
                    spriteRenderer.enabled = true;
                }
            }
        }

        /// <summary>
        /// Only a locked item releases. References are unlocked directly rather than released, so
        /// they play no release sound and are not deselected.
        /// </summary>
        public void Release(Vector2 cursorPos)
        {
            if (locked)
            {
                leanSelectable.Deselect();

                if (takenTableItem == this)
                {
                    takenTableItem = null;
                }
                locked = false;
                if (releaseSFX)
                {
                    releaseSFX.Play(gameObject);
                }
                if(spriteShadow)
                {
                    spriteShadow.enabled = false;
                }

                foreach (var item in GetReferences())
                {
                    if (!item.spriteRenderer.enabled)
                    {
                        // A hidden reference is moved far off the table before it settles in
                        // MoveToArea.
                        item.transform.position = new Vector3(-9999, -9999, item.transform.position.z);
                    }
                    if (item.spriteShadow)
                    {
                        item.spriteShadow.enabled = false;
                    }
                    item.locked = false;
                }

                if (!spriteRenderer.enabled)
                {
                    transform.position = new Vector3(-9999, -9999, transform.position.z);
                }

                // References settle before this item does.
                foreach (var item in GetReferences())
                {
                    item.MoveToArea();
                }
                MoveToArea();
            }
        }

        

        /// <summary>
        /// Swaps places with the item directly behind. Example with list [A, B, C] and C at 2: B
        /// moves to index 2 and its ZIndex becomes 2, C moves to index 1 and its ZIndex becomes 1;
        /// each setter refreshes rendering.
        /// </summary>
        public void ToBack()
        {
                if (zIndex > 0)
                {
                    var currentItems = tableItems[group];
                currentItems[zIndex] = currentItems[zIndex - 1];
                currentItems[zIndex].ZIndex++;
                currentItems[zIndex - 1] = this;
                ZIndex--;
            }
                else
                {
                    UpdateZIndex();
                }
        }

        /// <summary>
        /// Mirror of ToBack: swaps with the item directly in front, or just refreshes when already
        /// frontmost.
        /// </summary>
        public void ToFront()
        {
            var currentItems = tableItems[group];
            if (zIndex < currentItems.Count - 1)
            {
                currentItems[zIndex] = currentItems[zIndex + 1];
                currentItems[zIndex].ZIndex--;
                currentItems[zIndex + 1] = this;
                ZIndex++;
            }
            else
            {
                UpdateZIndex();
            }
        }

        /// <summary>
        /// Moves the item to index 0 and renumbers the whole group through the ZIndex setter, so
        /// every item in the group is re-rendered.
        /// </summary>
        public void SendToBack()
        {
            if (zIndex > 0)
            {
                var currentItems = tableItems[group];
                if (currentItems.Count == 1)
                {
                    currentItems[0].zIndex = 0;
                }
                currentItems.Remove(this);
                currentItems.Insert(0, this);

                for (int i = 0; i < currentItems.Count; i++)
                {
                    currentItems[i].ZIndex = i;
                }
            }
            //Updating anyway
            UpdateZIndex();
        }

        /// <summary>
        /// Moves the item to the end of its group list and renumbers everyone; a frontmost item
        /// only refreshes its own rendering.
        /// </summary>
        public void SendToFront()
        {
            var currentItems = tableItems[group];
            if (zIndex < currentItems.Count - 1)
            {
                currentItems.Remove(this);
                currentItems.Add(this);

                for (int i = 0; i < currentItems.Count; i++)
                {
                    currentItems[i].ZIndex = i;
                }
            }
            UpdateZIndex();
        }

        /// <summary>
        /// May run before Start through a ZIndex assignment, so it fetches the renderer and shadow
        /// when they are missing.
        /// </summary>
        private void UpdateZIndex()
        {
            if (!spriteRenderer)
            {
                spriteRenderer = GetComponent<SpriteRenderer>();
                CreateShadow();
            }

            // Example: zIndex 2 with offset 0 gives z 0.3 and sorting order 30.
            var zIndexTransform = (zIndex + 1 + zIndexOffset) / 10f;
            transform.position = new Vector3(transform.position.x, transform.position.y, zIndexTransform);

            foreach (var comparableArea in GetComponentsInChildren<ComparableArea>())
            {
                // Child areas sit 0.02 past the item on the z axis.
                comparableArea.transform.position = new Vector3(comparableArea.transform.position.x, comparableArea.transform.position.y, zIndexTransform + 0.02f);
            }

            if (spriteRenderer)
            {
                spriteRenderer.sortingOrder = (zIndex + 1) * 10 + zIndexOffset;
                spriteShadow.UpdateSortingOrder();

                // Layout relative to the item's order: canvases +5, child sprites +1, sprites
                // named with a "-Front" suffix +2, and each mask covers the range from the item's
                // order to order +2 unless its name starts with "[".
                foreach (var canvas in GetComponentsInChildren<Canvas>())
                {
                    canvas.sortingLayerID = spriteRenderer.sortingLayerID;
                    canvas.sortingOrder = spriteRenderer.sortingOrder + 5;
                }

                foreach (var sprite in GetComponentsInChildren<SpriteRenderer>())
                {
                    sprite.sortingLayerID = spriteRenderer.sortingLayerID;
                    sprite.sortingOrder = spriteRenderer.sortingOrder + 1;
                    if(sprite.gameObject.name.EndsWith("-Front"))
                    {
                        sprite.sortingOrder = spriteRenderer.sortingOrder + 2;
                    }
                }

                foreach (var mask in GetComponentsInChildren<SpriteMask>())
                {
                    if (!mask.name.StartsWith("["))
                    {
                        mask.frontSortingLayerID = spriteRenderer.sortingLayerID;
                        mask.backSortingLayerID = spriteRenderer.sortingLayerID;
                        mask.backSortingOrder = spriteRenderer.sortingOrder;
                        mask.frontSortingOrder = spriteRenderer.sortingOrder + 2;
                        mask.isCustomRangeActive = true;
                    }

                }
            }
        }

        /// <summary>
        /// Has no effect unless the item is transferable; otherwise it is marked transferred, moved
        /// far off, deactivated, and optionally destroyed.
        /// </summary>
        public void Transfer(bool destroy = false)
        {
            if (transferable)
            {
                transfered = true;
                transform.position = new Vector3(-99999, -99999, transform.position.z);
                gameObject.SetActive(false);
                if (destroy)
                {
                    Dispose();
                }
            }
        }


        /// <summary>
        /// Keeps Dispose from calling Destroy a second time.
        /// </summary>
        private bool disposed;
        public void Dispose()
        {
            if(disposed)
            {
                return;
            }

            disposed = true;
            Destroy(gameObject);
        }

        /// <summary>
        /// Tries in order: a hatch within 0.25 units (for transferable or forced items), a chip
        /// slot within 0.25 units, then a preview area; if none applies, onDone is invoked at the
        /// end.
        /// </summary>
        public void MoveToArea(Action onDone = null, bool forceTransferable = false)
        {
            if(transferable || forceTransferable)
            {
                var hits = Physics2D.OverlapCircleAll(transform.position, 0.25f);
                foreach (var hit in hits)
                {
                    if (hit.TryGetComponent<TableHatchView>(out var hatch))
                    {
                        hatch.Open();
                        onDone?.Invoke();
                        return;
                    }
                }
            }

            if(chip)
            {
                var hits = Physics2D.OverlapCircleAll(transform.position, 0.25f);
                foreach (var hit in hits)
                {
                    if (hit.TryGetComponent<TableChipSlotView>(out var hatch))
                    {
                        // Only a successful insert ends here, and onDone goes to the slot;
                        // otherwise the search continues.
                        if(hatch.InsertChip(this, onDone))
                        {
                            return;
                        }
                    }
                }
            }
            
            if(preview)
            {
                // A radius of 999 gathers nearly every collider; only the first TableArea-tagged
                // one is used, and the loop breaks after it whether or not the ray reached it.
                var areas = Physics2D.OverlapCircleAll(transform.position, 999);
                foreach (var area in areas)
                {
                    if(area.CompareTag("TableArea"))
                    {
                        var direction = (area.transform.position - transform.position).normalized;
                        List<RaycastHit2D> hits = new List<RaycastHit2D>();
                        // The raycast finds where the line toward the area's centre meets the
                        // area's collider, so the item lands on that point.
                        Physics2D.Raycast(transform.position, direction, new ContactFilter2D(), hits);
                        foreach (var hit in hits)
                        {
                            if(hit.collider.gameObject == area.gameObject)
                            {
                                // The item stays locked during the tween so it cannot be picked up
                                // mid-move. The target gets a random jitter of up to 0.5 units on
                                // each axis and is reached at a speed of 30 units per second.
                                locked = true;
                                SendToFront();
                                transform
                                .DOMove(
                                (hit.point + new Vector2(
                                    UnityEngine.Random.Range(-0.5f, 0.5f),
                                    UnityEngine.Random.Range(-0.5f, 0.5f)
                                    )).SnapToPixel()
                                , 30)
                                .SetEase(Ease.Linear)
                                .SetSpeedBased()
                                .OnComplete(() => {
                                    locked = false;
                                    onDone?.Invoke();
                                })
                                .Play();
                                return;
                            }
                        }
                        break;
                    }
                }
            }
            onDone?.Invoke();
        }
    }
}
