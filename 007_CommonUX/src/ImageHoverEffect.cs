/*
 * Swaps an Image's color and/or sprite while the pointer is over the object and restores them on
 * exit. Enter saves the image's current values before applying the configured ones, and exit
 * writes the saved values back, so the two calls must pair up. OnDisable sends the missing exit
 * when the object is disabled during a hover.
 */
using Common.Ext;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UtilsModule = Common.Ext.Utils;

namespace Common.UX {
public class ImageHoverEffect : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
    [SerializeField] private bool spriteSwap;

    [SerializeField] private Sprite sprite;

    [SerializeField] private bool colorSwap;

    [SerializeField] private Color color;

    [SerializeField] private Image image;

    private Color savedColor;
    private Sprite savedSprite;

    /// <summary>
    /// True between enter and exit; tells OnDisable that a restore is still pending.
    /// </summary>
    private bool _enter;

    public Color Color {
        get => color;
        set => color = value;
    }

    public bool ColorSwap {
        get => colorSwap;
        set => colorSwap = value;
    }

    public bool SpriteSwap {
        get => spriteSwap;
        set => spriteSwap = value;
    }

    public Sprite Sprite {
        get => sprite;
        set => sprite = value;
    }

    private void Awake() {
        if (image == null) {
            image = GetComponentInChildren<Image>();
        }

    }

    /// <summary>
    /// Falls back to a child Image again if none was set or found in Awake.
    /// </summary>
    private void Start() {
        if (image == null) {
            image = GetComponentInChildren<Image>();
        }
    }

    public void OnPointerEnter(PointerEventData eventData) {
        _enter = true;

        if (image) {
            if (colorSwap) {
                savedColor = image.color;
                image.color = color;
            }

            if (spriteSwap) {
                savedSprite = image.sprite;
                image.sprite = sprite;
            }
        }
    }

    public void OnPointerExit(PointerEventData eventData) {
        _enter = false;

        if (image) {
            if (colorSwap) {
                image.color = savedColor;
            }

            if (spriteSwap) {
                image.sprite = savedSprite;
            }
        }
    }

    private void OnDisable() {
        if (_enter) {
            // Passes null as the event data; OnPointerExit never reads it.
            OnPointerExit(default(PointerEventData));
        }
    }
}
}
