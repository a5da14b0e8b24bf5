/*
 * Lets a game object carry a code, tags and a highlight sprite. Highlight spawns a separate tiled
 * SpriteRenderer sized to the element, with a looping scale pulse, and Update keeps it positioned
 * over the element. A UI click or a collider mouse-down removes the highlight and passes the
 * element to the stored onDone callback.
 */
using Common.DI;
using Common.Unity.Ext;
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Common.View {

  public partial class HighlightElement: MonoBehaviour, IPointerClickHandler {
    [SerializeField]
    private string code;
    public string Code {
      get => code;
      set => code = value;
    }
    [SerializeField]
    private string[] tags;
    public string[] Tags {
      get => tags;
      set => tags = value;
    }
    [SerializeField]
    private bool customSprite = false;
    public bool CustomHighlightSprite {
      get => customSprite;
      set { customSprite = value; }
    }
    [SerializeField]
    private Sprite sprite;
    public Sprite HighlightSprite {
      get => sprite;
      set { sprite = value; }
    }
    [SerializeField]
    private bool customSpriteColor = false;
    public bool CustomHighlightSpriteColor {
      get => customSpriteColor;
      set { customSpriteColor = value; }
    }
    [SerializeField]
    private Color spriteColor;
    public Color HighlightSpriteColor {
      get => spriteColor;
      set { spriteColor = value; }
    }

    private readonly Inject<HighlightManager> highlightManager;


    private bool _added;
    private GameObject _hightlightObject;
    private Action<HighlightElement> _onDone;

    void Update() {
      TryAdd();
      // A Unity object reference tests false once it has been destroyed or cleared.
      if (_hightlightObject) {
        _hightlightObject.transform.position = transform.position + GetOffset();
      }
    }

    /// <summary>
    /// For a RectTransform, this is the shift from the pivot to the rect centre. For example, pivot
    /// (0,0) with size (100,50) gives v (-0.5,-0.5) and a pixel offset of (50,25), which is then
    /// converted. For a Collider2D it is the collider offset.
    /// </summary>
    private Vector3 GetOffset() {
      if (gameObject.TryGetComponent<RectTransform>(out var rt)) {
        Vector2 v = rt.pivot - new Vector2(0.5f, 0.5f);
        return (Vector3)(new Vector2(-v.x, -v.y) * rt.sizeDelta).PixelToRelative();
      } else if (gameObject.TryGetComponent<Collider2D>(out var collider)) {
        return collider.offset;
      }
      return new Vector3();
    }
    /// <summary>
    /// Sources are checked in order: rect size, collider bounds, a tiled sprite's size, then the
    /// sprite's pixel rect. If none applies, localScale is used.
    /// </summary>
    private Vector2 GetSize() {
      if (gameObject.TryGetComponent<RectTransform>(out var rt)) {
        return rt.rect.size.PixelToRelative();
      } else if (gameObject.TryGetComponent<Collider2D>(out var collider)) {
        return collider.bounds.size;
      } else if (gameObject.TryGetComponent<SpriteRenderer>(out var sprite)) {
        if (sprite.drawMode == SpriteDrawMode.Tiled) {
          return sprite.size;
        } else if (sprite.sprite != null) {
          return sprite.sprite.rect.size.PixelToRelative();
        }      
      }
      return transform.localScale;
    }
    public void Highlight(Action<HighlightElement> onDone = null) {
      // Nothing happens without a sprite. Any earlier highlight is removed first, and its onDone
      // is discarded without being called.
      if (sprite) {
        Unhighlight();
        _onDone = onDone;
        Vector2 size = GetSize();
        _hightlightObject = new GameObject($"[Hightlight for '{gameObject.name}']") {
          layer = LayerMask.NameToLayer("UI"),
          transform = {
            position = transform.position + GetOffset()
          },
        };
        var sr = _hightlightObject.AddComponent<SpriteRenderer>();
        sr.sprite = sprite;
        sr.color = spriteColor;
        sr.sortingLayerName = "UI";
        // 32767 is the top of the 16-bit sorting-order range, so the highlight draws above the
        // rest of the UI layer.
        sr.sortingOrder = Int16.MaxValue;
        sr.drawMode = SpriteDrawMode.Tiled;
        sr.tileMode = SpriteTileMode.Continuous;
        sr.size = size;
        // The highlight scales to 1.25 over 0.4 s and yo-yos back for Int32.MaxValue loops.
        _hightlightObject.transform.DOScale(1.25f, 0.4f).SetLoops(Int32.MaxValue, LoopType.Yoyo).Play();
      }
    }
    public void Unhighlight(bool done = false) {
      if (_hightlightObject) {
        var obj = _hightlightObject;
        var onDone = _onDone;
        // State is cleared before onDone runs, so a callback that highlights again starts from a
        // clean state.
        _hightlightObject = null;
        _onDone = null;
        if (done) {
          onDone?.Invoke(this);
        }
        DOTween.Kill(obj);
        DestroyImmediate(obj);
        return;
      }
      // With no object present, only the pending callback is dropped.
      _onDone = null;
    }
    public void OnPointerClick(PointerEventData eventData) {
      Unhighlight(true);
    }
    public void OnMouseDown() {
      Unhighlight(true);
    }
  }
}
