/*
 * Tracks the 2D object under the cursor and manages hover highlighting and click selection for one
 * scene. Update polls FindObject2D. On an action press it selects the picked object and raises
 * click callbacks; otherwise, at most every 0.05 s, it moves the hover highlight. Highlight and
 * Unhighlight swap sprite materials, show or hide one shared HUD title and set the cursor kind.
 * UnhighlightAll clears every object and then re-highlights the selection, so the selected object
 * stays marked while hover moves.
 */
using System;
using App.Systems.Components;
using App.View;
using Common;
using Common.Ext;
using Common.Input;
using Common.Types;
using Common.Unity.Components;
using Common.Unity.Ext;
using Common.View;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

namespace App.Systems {

    public class InteractiveObject2DSystem : SingletonPerScene<InteractiveObject2DSystem> {

        [SerializeField] private bool titleEnabled = true;
        [SerializeField] private bool outlineEnabled = true;
        [SerializeField] private Color outlineColor = Color.yellow;
        [SerializeField] private float outlineThickness = 0.0625f;
        [SerializeField] private string currentObjectId;
        [SerializeField] private Material outlineMaterial;

        [SerializeField] private Common.Audio.SFX hoverSFX;


        /// <summary>
        /// Reused raycast buffer sized in Awake; GetRayIntersectionNonAlloc does not report hits
        /// beyond its 100 slots.
        /// </summary>
        private RaycastHit2D[] found;

        public Action<InteractiveObject2D> OnSelect { get; set; }
        public Action<InteractiveObject2D> OnUnselect { get; set; }
        public Action<InteractiveObject2D> OnClick { get; set; }

        [SerializeField] private UnityEvent<InteractiveObject2D> onClick;

        public InteractiveObject2D SelectedObject => selectedObject;

        private void Awake() {
            found = new RaycastHit2D[100];
        }

        /// <summary>
        /// Uses the object's listed outline sprites when it has any, otherwise its own
        /// SpriteRenderer; null entries are skipped.
        /// </summary>
        private void ShowOutline(InteractiveObject2D object2D) {
            if (object2D.OutlineSprites != null && object2D.OutlineSprites.Length > 0) {
                object2D.OutlineSprites.ForEach(spriteRenderer => {
                    if (spriteRenderer != null) {
                        spriteRenderer.sharedMaterial = outlineMaterial;
                    }
                });
            }
            else {
                if (object2D.TryGetComponent(out SpriteRenderer spriteRenderer)) {
                    spriteRenderer.sharedMaterial = outlineMaterial;
                }
            }
        }

        /// <summary>
        /// Created lazily by ShowTitle and reused for every object, so only one title shows at a
        /// time.
        /// </summary>
        private HUDTextView hudTextView;

        /// <summary>
        /// Only ShowTitle calls this, after creating the view, so hudTextView is already set when
        /// the icon size is read.
        /// </summary>
        private void UpdateTitlePosition(InteractiveObject2D object2D) {
            Vector3 titlePosition = object2D.transform.position;
            if (object2D.Collider2D) {
                var bounds = object2D.Collider2D.bounds;

                if (object2D.TitlePosition == InteractiveObject2D.Position.LOCAL_CENTER) {
                    titlePosition = bounds.center;
                }
                else {
                    // The icon height is added beyond the bounds edge so the title clears the
                    // collider.
                    Vector2 iconSize = hudTextView.GetComponentInChildren<RectTransform>(true).rect.size.PixelToRelative();
                    if (object2D.TitlePosition == InteractiveObject2D.Position.LOCAL_BOTTOM) {
                        titlePosition = new Vector3(bounds.center.x, bounds.min.y - iconSize.y, bounds.center.z);

                        // The visibility test reads the view's current position, which is where it
                        // was last shown, since ShowAt runs only at the end. When that spot is
                        // outside the view with the (0, -2) margin, the title moves to the
                        // opposite side.
                        if (!Camera.main.InCameraView(hudTextView.transform.position, new Vector2(0f, -2f))) {
                            titlePosition = new Vector3(bounds.center.x, bounds.max.y + iconSize.y, bounds.center.z);
                        }
                    }
                    else if (object2D.TitlePosition == InteractiveObject2D.Position.LOCAL_TOP) {
                        titlePosition = new Vector3(bounds.center.x, bounds.max.y + iconSize.y, bounds.center.z);

                        if (!Camera.main.InCameraView(hudTextView.transform.position, new Vector2(0f, -2f))) {
                            titlePosition = new Vector3(bounds.center.x, bounds.min.y - iconSize.y, bounds.center.z);
                        }
                    }
                }
            }
            else {
                titlePosition = object2D.transform.position;
            }

            if (hudTextView != null)
                hudTextView.ShowAt(titlePosition);
        }

        private void ShowTitle(InteractiveObject2D object2D) {
            if (hudTextView == null) {
                hudTextView = HUDTextView.Create(nameof(InteractiveObject2DSystem));
            }
            hudTextView.WithText(object2D.Title.T()).WithIcon(object2D.TitleIcon);
            UpdateTitlePosition(object2D);
        }

        private void HideTitle() {
            if (hudTextView != null)
                hudTextView.Hide();
        }

        /// <summary>
        /// Every scene object whose Id matches is highlighted, so objects sharing an id light up
        /// together and currentObjectId ends on the last one.
        /// </summary>
        public void Highlight(string objectId) {
            foreach (InteractiveObject2D object2D in Object.FindObjectsOfType<InteractiveObject2D>()) {
                if (object2D.Id == objectId)
                    Highlight(object2D);
            }
        }

        private void Highlight(InteractiveObject2D object2D) {
            // This is the component's own enabled flag: while the system is disabled, neither
            // highlighting nor unhighlighting happens.
            if (!this.enabled)
                return;
            if (outlineEnabled && object2D.OutlineEnabled)
                ShowOutline(object2D);

            // An empty title hides any title left over from the previous object.
            if (this.titleEnabled && !string.IsNullOrEmpty(object2D.Title))
                ShowTitle(object2D);
            else
                HideTitle();

            currentObjectId = object2D.Id;

            // CursorKind.None leaves the current cursor unchanged.
            if (object2D.CursorKind != CursorKind.None) {
                CursorSystem.CursorKind = object2D.CursorKind;
            }
        }

        private void TriggerClick(InteractiveObject2D object2D) {
            if (object2D != null) {
                // The inspector UnityEvent fires before the object's own callback; this system's
                // OnClick property is raised separately by Update.
                onClick?.Invoke(object2D);
                object2D.OnClick?.Invoke();
            }
        }

        private void Unhighlight(InteractiveObject2D object2D) {
            if (!this.enabled)
                return;
            if (outlineEnabled && object2D.OutlineEnabled) {
                // Restoring assigns the configured default sprite material, not a material saved
                // before the highlight.
                if (object2D.OutlineSprites != null && object2D.OutlineSprites.Length > 0) {
                    object2D.OutlineSprites.ForEach(spriteRenderer => {
                        if (spriteRenderer != null) {
                            spriteRenderer.sharedMaterial = Deps.ViewConfiguration.Get.DefaultSpriteMaterial;
                        }
                    });
                }
                else {
                    if (object2D.TryGetComponent(out SpriteRenderer spriteRenderer)) {
                        spriteRenderer.sharedMaterial = Deps.ViewConfiguration.Get.DefaultSpriteMaterial;
                    }
                }
            }

            // Only objects that set a cursor kind reset it to Default, matching the condition in
            // Highlight.
            if (object2D.CursorKind != CursorKind.None) {
                CursorSystem.CursorKind = CursorKind.Default;
            }

            HideTitle();

            currentObjectId = null;
        }

        public void UnhighlightAll() {
            // FindObjectsOfType returns only active objects, so only those are reset.
            Object.FindObjectsOfType<InteractiveObject2D>().ForEach(Unhighlight);
            if (selectedObject != null) {
                Highlight(selectedObject);
            }
        }

        public void Debug() {
            EditorDebug.Log("Select object id = " + currentObjectId);
        }

        private bool IsPointOverUi() {
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem != null && eventSystem.IsPointerOverGameObject()) {
                return true;
            }
            return false;
        }
        
        
        /// <summary>
        /// Finds the InteractiveObject2D, which is highlighted with UniInput.CursorPosition 
        /// </summary>
        /// <returns>Highlighted with cursor object or null, if there is no such.</returns>
        private InteractiveObject2D FindObject2D() {
            if (IsPointOverUi()) {
                // Ignore clicks on UI
                return null;
            }
            
            Camera camera = Camera.main;
            int count = camera != null ? Physics2D.GetRayIntersectionNonAlloc(camera.ScreenPointToRay(UniInput.CursorPosition), found) : 0;
            if (count > 0) {
                InteractiveObject2D result = null;
                // The highest SortingOrder wins. On a tie the first hit in the buffer stays,
                // because the comparison is strict.
                for (var index = 0; index < count; index++) {
                    if (found[index].transform.TryGetComponent(out InteractiveObject2D object2D)) {
                        if (result == null || result.SortingOrder < object2D.SortingOrder) {
                            result = object2D;
                        }
                    }
                }

                // A hit on a child part is redirected to its Parent, so callers get the parent
                // object.
                if (result != null && result.Parent != null) {
                    return result.Parent;
                }
                
                return result;
            }

            return null;
        }


        /// <summary>
        /// The Component, Transform and GameObject overloads all funnel into the GameObject one; a
        /// null or destroyed argument clears the selection.
        /// </summary>
        public void Select(UnityEngine.Component cmp) {
            if (cmp) {
                Select(cmp.gameObject);
            }
            else {
                Select((IHasInteractiveObject2D)null);
            }
        }
        
        public void Select(Transform tr) {
            if (tr) {
                Select(tr.gameObject);
            }
            else {
                Select((IHasInteractiveObject2D)null);
            }
        }
        
        public void Select(GameObject gameObject) {
            if (gameObject == null) {
                Select((IHasInteractiveObject2D)null);
            }
            else if (gameObject.TryGetComponent(out InteractiveObject2D iobject2D)) {
                Select(iobject2D, true);
            }
            else {
                // Callers must pass a GameObject that carries an InteractiveObject2D.
                throw new Exception($"GameObject[{gameObject}] hasn't InteractiveObject2D component to select");
            }
        }
        
        /// <summary>
        /// A null argument only nulls the selection: unlike Unselect, it neither unhighlights nor
        /// raises OnUnselect. Selecting a new object also leaves the previous one highlighted,
        /// which is why Update calls Unselect first.
        /// </summary>
        public void Select(IHasInteractiveObject2D iobject2D, bool hightlight = false) {
            InteractiveObject2D object2D = iobject2D?.GetInteractiveObject2D();
            if (object2D != null && hightlight) {
                Highlight(object2D);
            }

            selectedObject = object2D;
            // The object's Value, not the component, is published to SelectableHolder.
            SelectableHolder.InspectedSelectedObject = object2D != null ? object2D.Value : null;

            if (object2D) {
                object2D.OnSelected?.Invoke();
            }

            if (object2D) {
                OnSelect?.Invoke(object2D);
            }
        }

        public void Select(IHasInteractiveObject2D iobject2D, object value) {
            // iobject2D must not be null here. The value is stored before selecting so that it
            // reaches SelectableHolder.InspectedSelectedObject.
            var object2D = iobject2D.GetInteractiveObject2D();
            object2D.Value = value;
            Select(object2D, false);
        }

        public void Unselect() {
            if (selectedObject != null) {
                Unhighlight(selectedObject);
                selectedObject.OnUnselected?.Invoke();
                OnUnselect?.Invoke(selectedObject);
                selectedObject = null;
                SelectableHolder.InspectedSelectedObject = null;
            }
            else {
                // OnUnselect still fires with null when nothing was selected, so handlers must
                // accept null.
                OnUnselect?.Invoke(null);
            }
        }

        private InteractiveObject2D highlightedObject;
        private InteractiveObject2D selectedObject;

        private float timeLeft;

        // Update is called once per frame
        void Update() {
            if (UniInput.IsActionDown()) {
                InteractiveObject2D hightlightedObject = FindObject2D();
                // FindObject2D also returns null over UI, so this re-check keeps a click on UI
                // from clearing the selection.
                if (hightlightedObject == null && !IsPointOverUi()) {
                    Unselect();
                }

                // Clicking the already selected object does nothing. Clicking a non-selectable
                // object keeps the current selection but still raises the click callbacks.
                if (hightlightedObject != null && hightlightedObject != selectedObject) {
                    if (hightlightedObject.Selectable) {
                        Unselect();
                        Highlight(hightlightedObject);
                        Select(hightlightedObject, false);
                    }
                    if (hightlightedObject) {
                        TriggerClick(hightlightedObject);
                        OnClick?.Invoke(hightlightedObject);
                    }
                }
            }
            else {
                // Time only accumulates on frames without an action press. Hover raycasts run once
                // it passes 0.05 s, so at most about 20 times per second.
                this.timeLeft += Time.deltaTime;
                if (this.timeLeft > 0.05f) {
                    InteractiveObject2D hightlightedObject = FindObject2D();
                    // Highlight
                    if (hightlightedObject != highlightedObject) {
                        // Clears every object rather than only the previous hover target,
                        // re-highlighting the selection before the new target. The hover sound
                        // plays only on entering an object, not on leaving to empty space.
                        UnhighlightAll();

                        if (hightlightedObject != null) {
                            Highlight(hightlightedObject);
                            if (hoverSFX != null)
                                hoverSFX.PlayOnce();
                        }

                        highlightedObject = hightlightedObject;
                    }

                    this.timeLeft = 0.0f;
                }
            }
            
        }
    }

}
