/*
 * Clicking the object flips a checked flag, tinting its SpriteRenderer with checkedColor when
 * checked and restoring the remembered unchecked color otherwise. onChecked or onUnchecked fire
 * only on a real change, and onClick follows every click.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Input = UnityEngine.Input;

namespace App.BehaviourX.Table {
	public class GuiTableButton : MonoBehaviour {
		[SerializeField]
		bool _checked;

		[SerializeField]
		Color checkedColor;

		[SerializeField]
		UnityEvent onChecked;
		[SerializeField]
		UnityEvent onUnchecked;
		[SerializeField]
		UnityEvent onClick;

		Color uncheckedColor;

		public bool Checked {
			get {
				return this._checked;
			}
			set {
				SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
				// The unchecked color is captured again only while unchecked, so a tint applied in
				// that state is kept, while checked the saved color stays.
				if (!this._checked) {
					this.uncheckedColor = spriteRenderer.color;
				}
				if (value == false) {
					spriteRenderer.color = this.uncheckedColor;
				} else {
					spriteRenderer.color = checkedColor;
				}
				if (value != this._checked) {
					if (value) {
						this.onChecked?.Invoke();
					} else {
						this.onUnchecked?.Invoke();
					}
				}
				this._checked = value;
			}
		}

		private void Start() {
			var spriteRenderer = GetComponent<SpriteRenderer>();
			this.uncheckedColor = spriteRenderer.color;
			this.Checked = this._checked;
		}

		private void OnMouseDown() {
			this.Checked = !this.Checked;
			this.onClick?.Invoke();
		}
	}
}
