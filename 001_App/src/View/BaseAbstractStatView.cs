/*
 * Defines panes that inspect one kind of object. The base fills title, description and image from
 * the object and leaves the rest to InspectImpl. A shown pane refreshes its object every half
 * second and on a language change. Showing a pane closes its sibling panes, and the cancel input
 * or the close pane closes it.
 */
using Common.DI;
using App.Game;
using App.DataTypes.Support;
using App.DataTypes.Story;
using Common.Unity.Attributes;
using Common.Unity.Views;
using Common.View;
using UnityEngine;
using Unity.Mathematics;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using Common;
using Common.Ext;
using Common.Types;
using Common.Unity;
using Common.Unity.Ext;
using Common.UX;
using App.Systems;
using static Common.UX.RichTexts;

namespace App.View {
  /// <summary>
  /// Lets panes of different types close one another in Show and lets callers pass any object to a
  /// pane.
  /// </summary>
  public interface IAbstractStatView {
    void Hide();
    void Close(bool manualClicked = false);
    void Show();
    void TryInspect(object inspectable);
  }

  public abstract class AbstractStatView<T>: AbstractComponent, IAbstractStatView where T: IInspectable {
      [Member("TitlePane.Title")]
      private TMP_Text objectName;

      [Member("DescriptionView")]
      private TMP_Text objectDescription;

      [Member("Preview.Source")]
      protected Image imageView;

      [Member("Preview")]
      protected RectTransform preview;

      [Member("ClosePane")]
      private RectTransform closeView;

      [Member("GotoPane")]
      private RectTransform gotoView;

      /// <summary>
      /// The object being shown, or default when closed; the periodic refresh redraws it.
      /// </summary>
      protected T lastInspected = default;
      private ObservableValue<ulong> obsLanguage;

      protected abstract void InspectImpl(T inspectable, bool firstClicked);

      /// <summary>
      /// Shows or hides a pane's button and gives it this one click action.
      /// </summary>
      protected static void SetButton(Button button, bool shown, UnityEngine.Events.UnityAction onClick) {
        if (!button) return;
        button.gameObject.SetActive(shown);
        button.onClick.SetSingleListener(onClick);
      }

      /// <summary>
      /// Shows a pane of resources as links, hidden while there are none.
      /// </summary>
      protected static void ShowResources(RectTransform pane, TMP_Text view, App.BehaviourX.GameResources what, string emptyString = "", bool sign = false) {
        // The pane hides when there are no resources, but the text is still set, falling back to
        // emptyString.
        if (pane) pane.gameObject.SetActive(what.IsNotEmpty());
        if (view) view.text = what.Links("  ", sign, emptyString);
      }

      protected virtual void Start() {
        // A pane with nothing inspected starts closed.
        if (lastInspected == null) {
          Close();
        }
        if (closeView) {
          closeView.gameObject.GetComponentOrCreate<UIMouseListener>().WhenClick.AddListener(_ => Close(true));
          closeView.gameObject.GetComponentOrCreate<UICursorChanger>().CursorKind = Common.Unity.Components.CursorKind.Goto;
        }
        if (gotoView) {
          gotoView.gameObject.GetComponentOrCreate<UIMouseListener>().WhenClick.AddListener(_ => Goto());
          gotoView.gameObject.GetComponentOrCreate<UICursorChanger>().CursorKind = Common.Unity.Components.CursorKind.Goto;
        }
        // Calls Inspect every 0.5 s, first after 0.5 s, so changing values stay current.
        InvokeRepeating("Inspect", 0.5f, 0.5f);
        obsLanguage = L18N.VersionEffector(_ => this.Inspect());
      }

      void Update() {
        if (Common.Input.UniInput.IsCancelDown()) {
          this.Close(true);
        }
      }

      void LateUpdate() {
        this.obsLanguage?.Update();
      }

      protected virtual void Goto() {
      }

      public virtual void Hide() {
        gameObject.SetActive(false);
        Deps.HighlightDirector.OnExists(instance => instance.Highlight());
      }

      public virtual void Close(bool manualClicked = false) {
        // lastInspected clears at once while Hide is deferred, so a refresh in between finds
        // nothing to redraw. Only a manual close also unselects the interactive object.
        lastInspected = default;
        GM.AfterSeconds(0, () => {
          this.Hide();
        });
        if (manualClicked) {
          Dependency.Get<InteractiveObject2DSystem>().Unselect();
        }
      }

      public virtual void Show() {
        if (transform.parent != null) {
          foreach (Transform aTransform in transform.parent.transform) {
            // Closes every other stat view under the same parent, so only one of them shows at a
            // time.
            if (aTransform.TryGetComponent<IAbstractStatView>(out IAbstractStatView view) && aTransform != this.transform) {
              view.Close();
            }
          }
        }
        gameObject.SetActive(true);
      }

      public void Inspect() {
        if (lastInspected != null) {
          // Refreshes pass firstClicked as false, so they skip the highlight and subclasses can
          // tell a refresh from a first click.
          Inspect(lastInspected, false);
        }
      }

      public virtual void TryInspect(object inspectable) {
        // Needs an exact type match, so an instance of a subtype of T closes the pane.
        if (inspectable != null && typeof(T) == inspectable.GetType()) {
          Inspect((T)inspectable);
        } else {
          Close();
        }
      }

      protected virtual string GetDescription(T inspectable) => inspectable.GetInspectedDescription();

      public void Inspect(T inspectable, bool firstClicked = true) {
        // A null object or one unable to be inspected closes the pane.
        if (inspectable == null || !inspectable.IsAbleToInspect()) {
          Close();
          return;
        }

        this.Show();
        if (firstClicked) {
          Deps.HighlightDirector.OnExists(it => it.Highlight());
        }

        // The object can hand back another one to show, and that one is what gets stored and
        // passed on.
        inspectable = (T)inspectable.GetInspectable();
        if (objectName) {
          objectName.text = inspectable.GetInspectedTitle();
          // Each field hides when it ends up empty, and the image hides when there is no sprite.
          objectName.gameObject.SetActive(!string.IsNullOrEmpty(objectName.text));
        }
        if (objectDescription) {
          objectDescription.text = GetDescription(inspectable);
          objectDescription.gameObject.SetActive(!string.IsNullOrEmpty(objectDescription.text));
        }
        if (imageView) {
          imageView.sprite = inspectable.GetInspectedImage();
          imageView.SetNativeSize();
          imageView.gameObject.SetActive(imageView.sprite);
          if (preview) {
            preview.gameObject.SetActive(imageView.sprite);
          }
        }

        this.InspectImpl(inspectable, firstClicked);
        lastInspected = inspectable;

        // The layout of this pane and its parent is rebuilt now and again after one frame, so
        // sizes follow the new texts and image.
        LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
        LayoutRebuilder.ForceRebuildLayoutImmediate(transform.parent.GetComponent<RectTransform>());

        GM.AfterFrame(() => {
          LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
          LayoutRebuilder.ForceRebuildLayoutImmediate(transform.parent.GetComponent<RectTransform>());
        });
      }
    
  }
}
