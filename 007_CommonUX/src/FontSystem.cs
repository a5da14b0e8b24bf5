/*
 * Holds the choice between a pixel font and a smooth font, persisted in PlayerPrefs, and the set
 * of registered FontCustomizers. Registering applies the current font to a customizer at once, and
 * Refresh reapplies it to every registered one. GetFontSize maps size categories to point sizes.
 */
using System.Collections.Generic;
using Common.DI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Common.UX {
	public class FontSystem : MonoBehaviour {
		[SerializeField]
		private bool pixel;
		
		[SerializeField]
		private TMP_FontAsset pixelFont;

		[SerializeField]
		private TMP_FontAsset smoothFont;

		[SerializeField]
		private int pixelMinSize;

		/// <summary>
		/// A set, so registering the same customizer twice keeps one entry, though ApplyFont still
		/// runs on each registration.
		/// </summary>
		private readonly ISet<FontCustomizer> fontCustomizers = new HashSet<FontCustomizer>();

		public int PixelMinSize => this.pixelMinSize;

		/// <summary>
		/// Reads true only when the flag is set and a pixel font is assigned. Asking for true
		/// without a pixel font stores false. The setter saves only when the flag changes and does
		/// not call Refresh, so callers must refresh to update existing text.
		/// </summary>
		public bool Pixel {
			get => this.pixel && this.pixelFont;
			set {
				if (this.pixel != value) {
					if (value && this.pixelFont) {
						this.pixel = true;
					} else {
						this.pixel = false;
					}

					PlayerPrefs.SetInt("FontSystemV2.Pixel", this.pixel ? 1 : 0);
					PlayerPrefs.Save();
				}
			}
		}

		/// <summary>
		/// Falls back to the smooth font whenever pixel mode is off or no pixel font is assigned.
		/// </summary>
		public TMP_FontAsset CurrentFont => ! this.pixel || ! this.pixelFont ? this.smoothFont : this.pixelFont;

		private void Awake() {
			// Restores the saved choice; without a saved value the default 0 selects the smooth
			// font.
			this.pixel = PlayerPrefs.GetInt("FontSystemV2.Pixel", 0) == 1;
		}

		public void Refresh() {
			var font = this.CurrentFont;
			
			foreach (var customizer in this.fontCustomizers) {
				customizer.ApplyFont(font, this);
			}
		}

		public void RegisterCustomizer(FontCustomizer fontCustomizer) {
			if (fontCustomizer != null) {
				this.fontCustomizers.Add(fontCustomizer);
				fontCustomizer.ApplyFont(this.CurrentFont, this);
			}
		}

		public void UnregisterCustomizer(FontCustomizer fontCustomizer) {
			if (fontCustomizer) {
				this.fontCustomizers.Remove(fontCustomizer);
			}
		}

		private void OnDestroy() {
			this.fontCustomizers.Clear();
		}

		/// <summary>
		/// NORMAL and any unlisted category give 12; FontCustomizer does not call this for NORMAL.
		/// </summary>
		public float GetFontSize(FontCustomizerSize size) {
			switch (size) {
				case FontCustomizerSize.HUGE:
					return 18;
				case FontCustomizerSize.BIG:
					return 13;
				case FontCustomizerSize.MEDIUM:
					return 11;
				case FontCustomizerSize.SMALL:
					return 10;
				
				default: return 12;
			}
		}
	}
}
