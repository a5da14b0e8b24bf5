/*
 * Changes the style of a TMP text while the pointer hovers it. Each of bold, underline and italic
 * that is enabled is flipped on enter and flipped again on exit, so the text returns to its
 * earlier style rather than being forced on or off. For example, text that is already bold loses
 * bold while hovered. OnDisable performs the exit flip when the pointer is still inside, so
 * disabling mid-hover does not leave the style changed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Common.UX {
	public class FontHoverEffect: MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {

		[SerializeField]
		private bool bold;

		[SerializeField]
		private bool underline;

		[SerializeField]
		private bool italic;

		[Header("Components")]
		[SerializeField]
		private TMP_Text fontComponent;

		private bool _enter;
		
		public bool Bold {
			get => bold;
			set => bold = value;
		}

		public bool Underline {
			get => underline;
			set => underline = value;
		}

		public bool Italic {
			get => italic;
			set => italic = value;
		}

		/// <summary>
		/// With no assigned component, the first TMP_Text on this object or its children is used.
		/// </summary>
		private void Awake() {
			if (!fontComponent) {
				fontComponent = GetComponentInChildren<TMP_Text>();
			}
		}

		/// <summary>
		/// Each selected flag is toggled rather than set, so the result depends on the style the
		/// text already has.
		/// </summary>
		public void OnPointerEnter(PointerEventData eventData) {
			this._enter = true;
			
			if (fontComponent) {
				if (bold) {
					if ((fontComponent.fontStyle).HasFlag(FontStyles.Bold)) {
						fontComponent.fontStyle &= ~ FontStyles.Bold;
					} else {
						fontComponent.fontStyle |= FontStyles.Bold;
					}
				}

				if (underline) {
					if ((fontComponent.fontStyle).HasFlag(FontStyles.Underline)) {
						fontComponent.fontStyle &= ~ FontStyles.Underline;
					} else {
						fontComponent.fontStyle |= FontStyles.Underline;
					}
				}

				if (italic) {
					if ((fontComponent.fontStyle).HasFlag(FontStyles.Italic)) {
						fontComponent.fontStyle &= ~ FontStyles.Italic;
					} else {
						fontComponent.fontStyle |= FontStyles.Italic;
					}
				}
			}
		}

		/// <summary>
		/// Repeats the same toggles as enter; the original style comes back only if nothing else
		/// changed these flags while hovered.
		/// </summary>
		public void OnPointerExit(PointerEventData eventData) {
			this._enter = false;
			
			if (fontComponent) {
				if (bold) {
					if ((fontComponent.fontStyle).HasFlag(FontStyles.Bold)) {
						fontComponent.fontStyle &= ~ FontStyles.Bold;
					} else {
						fontComponent.fontStyle |= FontStyles.Bold;
					}
				}

				if (underline) {
					if ((fontComponent.fontStyle).HasFlag(FontStyles.Underline)) {
						fontComponent.fontStyle &= ~ FontStyles.Underline;
					} else {
						fontComponent.fontStyle |= FontStyles.Underline;
					}
				}

				if (italic) {
					if ((fontComponent.fontStyle).HasFlag(FontStyles.Italic)) {
						fontComponent.fontStyle &= ~ FontStyles.Italic;
					} else {
						fontComponent.fontStyle |= FontStyles.Italic;
					}
				}
			}
		}

		private void OnDisable() {
			if (this._enter) {
				// Passing null is fine because OnPointerExit never reads its event data.
				this.OnPointerExit(null);
			}
		}
	}
}
