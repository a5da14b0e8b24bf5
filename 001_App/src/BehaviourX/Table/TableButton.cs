/*
 * Sprite-swapping buttons driven by a MouseListener, acting either as toggles or as momentary
 * press-and-release buttons. Two static registries track them: started instances, used to clear
 * toggle groups, and instances keyed by uid, used by the static lookup methods. Every change goes
 * through the private SetSelected, which drops redundant or overlapping requests, clears the
 * toggle group, then applies sprite and events at once or after a SpriteAnimation finishes.
 */
using System.Collections.Generic;
using Common.Ext;
using Common.Audio;
using Common.Unity.Components;
using UnityEngine;
using UnityEngine.Events;
using Input = UnityEngine.Input;

namespace App.BehaviourX.Table {
	[RequireComponent(typeof(SpriteRenderer), typeof(Collider2D))]
	public class TableButton : MonoBehaviour {
		private static ISet<TableButton> tableButtons = new HashSet<TableButton>();
		private static IDictionary<string, TableButton> allButtons = new Dictionary<string, TableButton>();

		[SerializeField]
		private string uid;
		
		[SerializeField]
		Sprite pressedSprite;
		
		private Sprite unpressedSprite;
		
		[SerializeField]
		bool toggleEnabled;
		[SerializeField]
		string toggleGroup;

		[SerializeField]
		UnityEvent onSelect = new UnityEvent();
		[SerializeField]
		UnityEvent onUnselect = new UnityEvent();
		[SerializeField]
		SFX clickSFX;
		
		SpriteRenderer _spriteRenderer;

		private bool _selected;
		private bool _busy;
		MouseListener mouseListener;
		
		public bool Selected { 
			get => this._selected;
			set => this.SetSelected(value);
		}
		
		public UnityEvent onClick => this.onUnselect;
		public UnityEvent OnSelect => this.onSelect;
		public UnityEvent OnUnselect => this.onUnselect;

		/// <summary>
		/// Resets both registries at subsystem registration so buttons from a previous play session
		/// are not kept when the domain is not reloaded.
		/// </summary>
		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
		private static void ReloadDomain() {
			tableButtons = new HashSet<TableButton>();
			allButtons = new Dictionary<string, TableButton>();
		}

		private void Awake() {
			this._spriteRenderer = this.GetComponent<SpriteRenderer>();
			if (this._spriteRenderer) {
				this.unpressedSprite = this._spriteRenderer.sprite;
			}
			
			mouseListener = this.gameObject.GetComponentOrCreate<MouseListener>();
			mouseListener.CursorKind = CursorKind.Pointer;
			
			// Toggle buttons flip on click, while momentary buttons select on click and unselect
			// on mouse-up.
			mouseListener.WhenClick.AddListener(() => {
				if (toggleEnabled) {
					this.Toggle();
				} else {
					this.SetSelected(true);
				}
			});

			mouseListener.WhenMouseUp.AddListener(() => {
				if (! this.toggleEnabled) {
					this.SetSelected(false);
				}
			});
			
			// A later button with the same uid replaces the earlier entry.
			if (this.uid != string.Empty) {
				TableButton.allButtons[this.uid] = this;
			}
		}

		/// <summary>
		/// Releases a momentary button when disabled so it cannot stay pressed.
		/// </summary>
		private void OnDisable() {
			if (!this.toggleEnabled) {
				this.SetSelected(false);
			}
		}

		public static void UnselectGroup(string toggleGroup) {
			// Only buttons that have run Start are in this set, and passing false keeps each
			// unselect from clearing the group again.
			foreach (var button in tableButtons) {
				if (button.toggleEnabled && button.toggleGroup == toggleGroup) {
					button.SetSelected(false, false);
				}
			}
		}

		private void Start() {
			TableButton.tableButtons.Add(this);
		}
		
		private void OnDestroy() {
			TableButton.tableButtons.Remove(this);
			if (this.uid != string.Empty) {
				TableButton.allButtons.Remove(this.uid);
			}
		}

		public void Toggle() {
			this.SetSelected(!this._selected);
		}
		
		public void SetSelected(bool value) {
			SetSelected(value, true);
		}

		private void SetSelected(bool value, bool unselectToggleGroup) {
			
			// Returns when already in the requested state or while a previous change is still in
			// progress, such as a running animation.
			if (value && this._selected || !value && !this._selected || this._busy) {
				return;
			}

			// Being busy before clearing the group makes this button ignore its own nested
			// unselect when it belongs to that group.
			this._busy = true;
			
			if (unselectToggleGroup && this.toggleGroup != string.Empty) {
				UnselectGroup(toggleGroup);
			}
			
			var spriteAnimation = this.GetComponent<Common.GFX.SpriteAnimation>();
			// For animated toggle buttons the flag, sprite and events change only when the
			// animation ends, and _busy stays true until then, so requests in between are dropped.
			if (spriteAnimation && toggleEnabled) {
				void EndAnimationAction() {
					if (value) {
						this.onSelect?.Invoke();
						this._spriteRenderer.sprite = this.pressedSprite;
						this._selected = true;
					} else {
						this.onUnselect?.Invoke();
						this._spriteRenderer.sprite = this.unpressedSprite;
						this._selected = false;
					}
					this._busy = false;

					if (spriteAnimation != null) {
						// The listener removes itself so it runs once per change.
						spriteAnimation.OnEndAnimation.RemoveListener(EndAnimationAction);
					}
				}
				
				spriteAnimation.OnEndAnimation.AddListener(EndAnimationAction);
				
				if (value) {
					spriteAnimation.Animate();
				} else {
					spriteAnimation.AnimateReverse();
				}
			} else {
				if (value) {
					this.onSelect?.Invoke();
					this._spriteRenderer.sprite = this.pressedSprite;
					this._selected = true;
				} else {
					this.onUnselect?.Invoke();
					this._spriteRenderer.sprite = this.unpressedSprite;
					this._selected = false;
				}
				this._busy = false;
			}

			// The sound plays at once for every accepted change, before any animation ends.
			if (this.clickSFX != null) {
				this.clickSFX.PlayOnce();
			}
		}

		public static void Toggle(string uid) {
			if (TableButton.allButtons.TryGetValue(uid, out var button)) {
				button.Toggle();
			}
		}

		public static void Select(string uid) {
			if (TableButton.allButtons.TryGetValue(uid, out var button)) {
				button.SetSelected(true);
			}
		}

		public static bool IsSelected(string uid) {
			return TableButton.allButtons.TryGetValue(uid, out var button) && button.Selected;
		}
		
		public static void Unselect(string uid) {
			if (TableButton.allButtons.TryGetValue(uid, out var button)) {
				button.SetSelected(false);
			}
		}

		/// <summary>
		/// Locking disables only mouse input, so selection can still be changed by uid.
		/// </summary>
		public static void Lock(string uid) {
			if (TableButton.allButtons.TryGetValue(uid, out var button)) {
				button.mouseListener.enabled = false;
			}
		}

		public static void Unlock(string uid) {
			if (TableButton.allButtons.TryGetValue(uid, out var button)) {
				button.mouseListener.enabled = true;
			}
		}
	}
}
