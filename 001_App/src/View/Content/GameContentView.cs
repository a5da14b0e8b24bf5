/*
 * Renders a GameContent as a list of rows, where each row shows text, an image or a button.
 * Setting Content or waking the component rebuilds the list. RenderElement fills each row through
 * child objects named "Text", "Button", "Icon" and "Image". A button pays the element's cost,
 * announces what was spent, runs the element's actions and re-renders the list.
 */
using System;
using System.Linq;
using App.Game;
using App.Game.Command;
using App.Game.Content;
using App.Game.World;
using App.Game.World.Component;
using App.GFX;
using Common.Ext;
using Common.GFX;
using Common.Types;
using Common.UX;
using Common.Unity.Ext;
using Common.View.Parser;
using UnityEngine;
using UnityEngine.UI;
using Component = UnityEngine.Component;
using Object = UnityEngine.Object;

namespace App.View.Content {
    public class GameContentView : MonoBehaviour {
        [SerializeField] private GameContent content;

        public GameContent Content {
            get => content;
            set {
                content = value;
                Render();
            }
        }

        /// <summary>
        /// Each access gets the ListView on this object or adds one if it is missing.
        /// </summary>
        private ListView Items => gameObject.GetComponentOrCreate<ListView>();

        private void Awake() {
            Render();
        }

        private void Render() {
            if (TryGetComponent(out VerticalLayoutGroup layoutGroup)) {
                layoutGroup.spacing = Content?.Spacing ?? 0;
            }
            // The items are emptied before the listener is replaced and set again only after
            // RenderElement is attached, so every new row is filled by it.
            Items.Items = Array.Empty<ListViewItem>();
            Items.OnRenderItem.RemoveAllListeners();
            Items.OnRenderItem.AddListener(RenderElement);
            // Elements whose Context is set but false are kept and hidden in RenderElement; a null
            // Content yields an empty list rather than an exception.
            Items.Items = Content?.Elements.Select(element => new ListViewItem(element)).ToArray() ?? Array.Empty<ListViewItem>();
        }

        private void RenderElement(ListViewItem item, Transform tr) {
            if (item?.Value is GameContentElement element) {
                // A row stays visible when it has no Context, and is hidden when its Context
                // evaluates to false.
                tr.gameObject.SetActive(element.Context == null || element.Context.IsTrue());
                // A row with an action shows a button in place of its plain text and image.
                bool withAction = element.Action != null || element.CustomAction != null;
                if (tr.TryGetComponent(out HorizontalLayoutGroup layoutGroup)) {
                    layoutGroup.childAlignment = element.Alignment;
                    layoutGroup.spacing = element.Spacing;
                }
                Sprite sprite = IconPacks.Get(element.Image);
                // "[[br]]" markers become line breaks. Bolding is applied before
                // ExpressionParser.Parse runs on the text.
                string text = element.Text.ExprOrT().Replace("[[br]]", "\n");
                if (element.Flags is { } && element.Flags.Contains("bold")) {
                    text = RichTexts.Bolded(text);
                }
                text = ExpressionParser.Parse(text);
                if (!string.IsNullOrEmpty(element.BeforeNewLine)) {
                    // Adds the prefix to every line. For example, the prefix "- " with "a\nb"
                    // gives "- a\n- b".
                    text = text.Split("\n").Select(s => element.BeforeNewLine + s).JoinToString("\n");
                }
                if (tr.TryFindDeepChild("Text", out TMPro.TMP_Text uiText)) {
                    uiText.text = text;
                    // Uses the raw Text, so an element without text hides the label even when its
                    // parsed text is not empty.
                    uiText.gameObject.SetActive(!string.IsNullOrEmpty(element.Text) && !withAction);
                }
                if (tr.TryFindDeepChild("Button", out Button uiButton)) {
                    uiButton.gameObject.SetActive(withAction);
                    uiButton.onClick.SetSingleListener(() => {
                        // When Pay reports failure, the handler stops and no message or action
                        // runs.
                        if (!GameCommands.Pay(element.Cost)()) return;
                        // The flashing focus message lists the inverted cost, which shows what was
                        // just spent.
                        if (element.Cost is { } && element.Cost.IsNotEmpty()) {
                            GameWorld.Get().CreateEntity(
                                new GameFocusMessage {
                                    Text = text + "  " + RichTexts.Links(element.Cost.Inverted(), "  ", true), 
                                    Flashing = true
                                }
                            );
                        }
                        element.Action?.DoAction();
                        element.CustomAction?.Invoke();
                        // Re-rendering after the actions lets visibility and button labels reflect
                        // changed Context and costs.
                        Items.Render(true);
                    });
                    if (uiButton.transform.TryFindDeepChild("Text", out TMPro.TMP_Text uiButtonText)) {
                        if (element.Cost is { }  && element.Cost.IsNotEmpty()) {
                            uiButtonText.text = text + " " + RichTexts.Links(element.Cost, "  ", false);
                        }
                        else {
                            uiButtonText.text = text;
                        }
                        uiButtonText.gameObject.SetActive(!string.IsNullOrEmpty(element.Text));
                    }
                    if (uiButton.transform.TryFindDeepChild("Icon", out Image buttonIcon)) {
                        buttonIcon.sprite = sprite;
                        buttonIcon.SetNativeSize();
                        // The icon is hidden when IconPacks gives no sprite.
                        buttonIcon.gameObject.SetActive(buttonIcon.sprite);
                    }
                }
                if (tr.TryFindDeepChild("Image", out Image uiImage)) {
                    uiImage.sprite = sprite;
                    uiImage.SetNativeSize();
                    // The image shows only when a sprite exists and the row has no action, since
                    // action rows use the button icon instead.
                    uiImage.gameObject.SetActive(uiImage.sprite && !withAction);
                    if (element.ImageRecolor is { } && element.ImageRecolor.Count > 0) {
                        uiImage.gameObject.GetComponentOrCreate<SpriteRecolor>().Colors = element.ImageRecolor;
                    }
                }
            }
            // Forces an immediate layout rebuild so the container's size matches the rows just
            // shown, hidden or resized.
            LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
        }
    }
}
