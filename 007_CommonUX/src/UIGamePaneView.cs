/*
 * Binds a GamePaneViewModel to a pane's title, close area, image and content slots. Setting
 * ViewModel registers the bindings at once, so later value changes drive the UI, and each
 * assignment adds more handlers to that model's values. Start makes the close area clickable;
 * closing hides the pane and destroys it three seconds later.
 */
using Common.Ext;
using Common.Unity.Components;
using Common.Unity.Ext;
using Common.UX.ViewModel;
using TMPro;
using UnityEngine;

namespace Common.UX {
  public class UIGamePaneView: MonoBehaviour {
    private GamePaneViewModel viewModel;
    [SerializeField] TMP_Text     uiTitle     = default;
    [SerializeField] RectTransform uiClosePane = default;
    [SerializeField] RectTransform uiImage     = default;
    [SerializeField] RectTransform uiContent   = default;

    public GamePaneViewModel ViewModel { set {
        viewModel = value;
        Bind();
      }
    }

    private void Bind() {
      viewModel?.Closable.BindActive(uiClosePane);
      viewModel?.Title.BindTo(uiTitle).BindActive(uiTitle);
      viewModel?.Image.BindTo(uiImage).BindActive(uiImage.gameObject);
      // On each content change the slot is cleared and a copy of the given object is instantiated
      // into it, and the slot is shown only for non-null content.
      viewModel?.Content.Bind(o => {
        if (uiContent) {
          uiContent.Clear();
          Instantiate(o, uiContent);
        }
      }).BindActive(uiContent);
    }

    private void Start() {
      if (uiClosePane) {
        // The click handler and cursor component are added if they are missing.
        uiClosePane.gameObject.GetComponentOrCreate<UICursorChanger>().CursorKind = CursorKind.CLICK;
        uiClosePane.gameObject.GetComponentOrCreate<UIMouseListener>().WhenClick.AddListener(ev => { Close(); });
      }
    }

    private void Close() {
      gameObject.SetActive(false);
      Destroy(gameObject, 3f);
    }
  }
}
