/*
 * Marks a TMP text object for font control by a FontSystem. It registers once, in Awake or Start,
 * whenever the system exists, and the system applies its current font at registration. ApplyFont
 * sets the font, a size taken from the size category and the pixel-mode minimum size, unless a
 * static adapter is set, which takes over entirely.
 */
using System;
using Common.DI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Common.UX {
	public class FontCustomizer : MonoBehaviour {
		[SerializeField]
		private FontCustomizerSize size;

		[SerializeField]
		private FontCustomizerColor color;

		private bool registered;
		private Inject<FontSystem> fontSystem;

		public FontCustomizerSize Size {
			get => size;
			set => size = value;
		}

		public FontCustomizerColor Color {
			get => color;
			set => color = value;
		}

		private void Awake() {
			if (this.fontSystem.Exists && !this.registered) {
				this.fontSystem.Get.RegisterCustomizer(this);
				this.registered = true;
			}
		}

		private void Register() {
			this.fontSystem.Get.RegisterCustomizer(this);
			this.registered = true;
		}

		private void Start() {
			if (this.fontSystem.Exists && !this.registered) {
				this.Register();
			}
		}

		/// <summary>
		/// Unregisters only when registration happened, so a customizer created while no system
		/// existed is never removed.
		/// </summary>
		private void OnDestroy() {
			if (this.fontSystem.Exists && this.registered) {
				this.fontSystem.Get.UnregisterCustomizer(this);
			}
		}

		public static Action<TMP_Text> ApplyFontCustomAdapter { get; set; }

		/// <summary>
		/// Example: SMALL gives size 10, and in pixel mode with PixelMinSize 12 it is raised to 12.
		/// NORMAL keeps the component's own size before the minimum check. Objects without a
		/// TMP_Text are ignored.
		/// </summary>
		public void ApplyFont(TMP_FontAsset fontAsset, FontSystem system) {
			var text = GetComponent<TMP_Text>();

			if (text) {
				// When the adapter is set it receives only the text component, so the font asset,
				// size category and pixel minimum are not applied.
				if (ApplyFontCustomAdapter != null) {
					ApplyFontCustomAdapter(text);
					return;
				}
				
				text.font = fontAsset;

				if (this.size != FontCustomizerSize.NORMAL) {
					text.fontSize = system.GetFontSize(this.size);
				}
				
				if (system.Pixel && text.fontSize < system.PixelMinSize) {
					text.fontSize = system.PixelMinSize;
				}
			}
		}
	}
}
