/*
 * Dialog window built from a scene template. The template hides itself in Awake, and Clone makes
 * working copies that get button handling. Copies are set up with the fluent setters and opened
 * with Show or ShowModal. Both return a UniTask that completes with Result when Hide runs, and
 * Hide also raises the instance OnHide and the static OnWindowHide. ShowModal places a copy of the
 * modal layer behind the window, and SetPauseTimeScale stops game time while the window is open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Ext;
using Common.Unity;
using Common.Unity.Attributes;
using Common.Unity.Ext;
using Common.UX;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Common.View
{
	public class WindowView : AbstractComponent
	{
		/// <summary>
		/// Raised for every window and cleared by ReloadDomain at each play start.
		/// </summary>
		public static Action<WindowView> OnWindowShow;
		public static Action<WindowView, object> OnWindowHide;

		[SerializeField]
		private RectTransform modalLayer;
		[Member("TitlePane")]
		private RectTransform titlePane;
		[Member("TitlePane.Title")]
		private TMP_Text title;
		[Member("Buttons")]
		private ListView buttons;
		[Member("Content", Required = true)]
		private RectTransform content;
		[Member("Content.TextTemplate")]
		private TMP_Text textTemplate;
		[Member("Content.ImageTemplate")]
		private Image imageTemplate;

		[Member("ClosePane")]
		private RectTransform closePane;

		[Autowired]
		private CanvasGroup canvasGroup;

		private object _result;

		public object Result { get => _result; set => _result = value; }
		public string Title {
			get => title ? title.text : null;
			set {
				if (title) {
					title.text = value;
					// An empty or whitespace title hides the whole title pane.
					titlePane.gameObject.SetActive(!string.IsNullOrWhiteSpace(value));
				}
			}
		}

		public string Code { get; set; }

		public ListViewItem[] Buttons {
			// Without a list view this reads as empty, which keeps the concatenation in WithButton
			// working.
			get => buttons ? buttons.Items : Array.Empty<ListViewItem>();
			set {
				if (buttons) {
					buttons.Items = value;
				}
			}
		}

		private UniTaskCompletionSource<object> _showTask;
		private RectTransform showedModalLayer;

		/// <summary>
		/// Read only when ShowModal creates the layer, so changing it while the window is shown
		/// does not rewire the layer's click.
		/// </summary>
		private bool closeable = true;

		// поля с пометкой cloned - для клонов,
		// т.е. бывают не для вью в целом, а для конкретного окна (не из пула)
		private bool cloned;
		private bool destroyOnHide;
		private bool pauseTimeScale;
		private bool alwaysModal;
		private int modalTooltipSortingOrder;
		
		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
		private static void ReloadDomain() {
			OnWindowHide = null;
			OnWindowShow = null;
		}
		
		protected override void Awake() {
			if (!cloned) {
				transform.SetSiblingIndex(transform.GetSiblingIndex() + 1);

				modalLayer.gameObject.SetActive(false);

				// Deactivating the template means copies made by Clone start inactive, so their
				// Awake runs once they are activated, after cloned has been set. This Hide also
				// raises OnHide and OnWindowHide for the template.
				Hide();
			}

			if (cloned) {
				base.Awake();
			}
			if (cloned && buttons) {
				buttons.OnSelected?.AddListener((item, tr) => {
					// If no button carries a Value, the result is the chosen button's Uid;
					// otherwise it is the button's Value, which is null for a button without one.
					if (buttons.Items.All(it => it.Value == null)) {
						_result = item.Uid;
					} else {
						_result = item.Value;
					}
					// A button flagged no_hide records the result but leaves the window open.
					if (!item.Flags.Contains("no_hide")) {
						Hide();
					}
				});
			}
		}

		public bool HasTag(string tag) {
			return tags.Contains(tag);
		}

		public WindowView AddTag(string tag) {
			tags.Add(tag);
			return this;
		}
		
		public WindowView AddTags(IEnumerable<string> tags) {
			foreach (var tag in tags) {
				this.tags.Add(tag);
			}
			return this;
		}
		
		[OnAction("ClosePane")]
		private void OnClose() {
			Hide();
		}

		public void Clear() {
			// The predicate is true for every child except the text and image templates, which are
			// emptied and hidden below.
			content.Clear(tr => {
				return (textTemplate == null || tr != textTemplate.transform)
				       && (imageTemplate == null || tr != imageTemplate.transform);
			});

			textTemplate.text = "";
			textTemplate.gameObject.SetActive(false);

			imageTemplate.sprite = null;
			imageTemplate.gameObject.SetActive(false);
		}

		public WindowView SetTitle(string text) {
			Title = text;

			if (IsShowed()) {
				LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
			}

			return this;
		}

		public WindowView SetWidth(float width) {
			var rect = GetComponent<RectTransform>();
			rect.sizeDelta = new Vector2(width, rect.sizeDelta.y);
			return this;
		}

		public WindowView OnResult(Action<object> onResult) {
			// Assigns rather than adds, so only the last handler is kept, and it replaces any
			// OnHide set directly.
			OnHide = (object o) => {
				onResult?.Invoke(o);
			};
			return this;
		}

		public WindowView SetButtons(params ListViewItem[] btns) {
			Buttons = btns;
			return this;
		}

		public WindowView SetDestroyOnHide() {
			destroyOnHide = true;
			return this;
		}

		public WindowView SetPauseTimeScale() {
			pauseTimeScale = true;
			return this;
		}
		
		public WindowView SetAlwaysModal() {
			alwaysModal = true;
			return this;
		}

		public WindowView SetContent(RectTransform what) {
			what.parent = content;
			what.gameObject.SetActive(true);
			what.transform.localScale = Vector3.one;

			if (IsShowed()) {
				LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
			}

			return this;
		}

		public WindowView SetText(string text) {
			textTemplate.text = text;

			if (IsShowed()) {
				LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
			}

			return this;
		}

		public WindowView SetModalTooltipSortingOrder(int sortingOrder) {
			modalTooltipSortingOrder = sortingOrder;
			return this;
		}

		public WindowView SetImage(Sprite image) {
			imageTemplate.sprite = image;

			if (IsShowed()) {
				LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
			}

			return this;
		}

		public WindowView DisableCloseButton() {
			if (closePane) {
				closePane.gameObject.SetActive(false);
			}
			closeable = false;
			return this;
		}

		public WindowView EnableCloseButton() {
			if (closePane) {
				closePane.gameObject.SetActive(true);
			}
			closeable = true;
			return this;
		}

		public WindowView WithButton(string text, Sprite icon = null) {
			return WithButton(null, text, icon);
		}
		
		public WindowView WithButton(object value, string text, Sprite icon = null) {
			var button = new ListViewItem(text, icon) { Value = value };
			// Each added button hides the window when selected; the list is rebuilt with the new
			// button last.
			button.OnSelected.AddListener((tr) => {
				Hide();
			});
			SetButtons(Buttons.Concat(new[] { button }).ToArray());
			return this;
		}

		public bool IsShowed() {
			return gameObject.activeInHierarchy;
		}
		
		public UniTask<object> ShowModal(bool animated = false) {
			if (IsShowed()) {
				// A window that is already open keeps its task and gets no modal layer, even if it
				// was opened with Show.
				return _showTask.Task;
			}
			
			showedModalLayer = Instantiate(modalLayer, modalLayer.parent);
			showedModalLayer.anchoredPosition = Vector2.zero;
			showedModalLayer.SetLeftRight(0);
			showedModalLayer.SetTopBottom(0);
			if (showedModalLayer.TryGetComponent<Tooltip>(out var tooltip)) {
				tooltip.SortingOrder = modalTooltipSortingOrder;
			}
			// The copy takes the window's sibling index and the window then moves one place later,
			// so under a shared parent the layer draws beneath the window.
			showedModalLayer.SetSiblingIndex(transform.GetSiblingIndex());
			showedModalLayer.gameObject.SetActive(true);
			var modalButton = showedModalLayer.gameObject.GetComponentOrCreate<Button>();
			modalButton.onClick.RemoveAllListeners();
			// Clicking the layer hides the window only when it is closeable.
			if (closeable) {
				modalButton.onClick.AddListener(() => {
					Hide();
				});
			}

			transform.SetSiblingIndex(transform.GetSiblingIndex() + 1);
			return _Show(animated);
		}

		public UniTask<object> Show(bool animated = false) {
			// ignore modal layer settings
			if (alwaysModal) {
				return ShowModal(animated);
			}
			return _Show(animated);
		}

		private UniTask<object> _Show(bool animated = true) {
			if (IsShowed()) {
				return _showTask.Task;
			}
			
			if (pauseTimeScale) {
				// Hide sets the time scale back to 1, not to its earlier value.
				Time.timeScale = 0;
			}

			// The text and image templates are shown only when they hold text or a sprite;
			// SetNativeSize sizes the image to its sprite.
			textTemplate.gameObject.SetActive(!string.IsNullOrEmpty(textTemplate.text));
			imageTemplate.gameObject.SetActive(imageTemplate.sprite);
			imageTemplate.SetNativeSize();

			_showTask = new UniTaskCompletionSource<object>();

			gameObject.SetActive(true);

			var rect = GetComponent<RectTransform>();
			if (animated) {
				rect.anchoredPosition = new Vector2(0f, 0f);
				rect.DOShow(() => {
					OnShow?.Invoke();
					OnWindowShow?.Invoke(this);
				});
			}

			if (buttons) {
				buttons.gameObject.SetActive(buttons.Items.Length != 0);
			}

			// Rebuilt after activation so that sizes reflect the new text, image and buttons.
			LayoutRebuilder.ForceRebuildLayoutImmediate(rect);

			if (!animated) {
				OnShow?.Invoke();
				OnWindowShow?.Invoke(this);
			}

			return _showTask.Task;
		}

		/// <summary>
		/// Set while an animated hide runs, so further animated hides are ignored until its
		/// callback.
		/// </summary>
		private bool __hiding;
		
		public WindowView Hide(bool animated = false) {
			if (IsShowed()) {
				if (animated) {
					if (__hiding) {
						return this;
					}
					__hiding = true;
					// Removing the modal layer, destroying the window and restoring the time scale
					// wait for the animation callback, while the task and hide events below fire
					// at once.
					GetComponent<RectTransform>().DOHide(() => {
						__hiding = false;
						
						if (showedModalLayer) {
							GameObject.Destroy(showedModalLayer.gameObject);
							showedModalLayer = null;
						}

						if (destroyOnHide) {
							Destroy(gameObject);
						}

						if (pauseTimeScale) {
							Time.timeScale = 1;
						}
					});
				} else {
					gameObject.SetActive(false);

					if (showedModalLayer) {
						GameObject.Destroy(showedModalLayer.gameObject);
						showedModalLayer = null;
					}

					if (destroyOnHide) {
						Destroy(gameObject);
					}

					if (pauseTimeScale) {
						Time.timeScale = 1;
					}
				}

				if (_showTask != null) {
					// Completes the awaiting caller with Result; clearing it makes the next show
					// create a new task.
					_showTask.TrySetResult(_result);
					_showTask = null;
				}

				OnHide?.Invoke(_result);
				OnWindowHide?.Invoke(this, _result);
			}

			return this;
		}

		/// <summary>
		/// Only copies can be disposed; the copy is hidden, which raises the hide callbacks, and
		/// then destroyed immediately.
		/// </summary>
		public WindowView Dispose() {
			if (!cloned) {
				throw new Exception("Cannot dispose original window view");
			}
			Hide();
			DestroyImmediate(gameObject);
			return this;
		}
		
		public WindowView Clone() {
			var clone = Instantiate(this, transform.parent);
			clone.cloned = true;
			clone.Initialize();
			return clone;
		}

		private ISet<string> tags = new HashSet<string>();

		public Action<object> OnHide;
		public Action OnShow;
	}
}
