/*
 * Displays one email in a panel, either directly or with DOTween animations that grow panes and
 * type out text. Assigning Email goes through SetEmail. SetEmail ignores a repeat of the current
 * email and shows or hides the object, container and background depending on null. When the email
 * is null, it also clears the texts. The close, delete and restore buttons all end by raising
 * OnClose, which the owner supplies. Delete and restore first call the emailbox, but only when a
 * universe exists.
 */
using App.Game;
using Common.Audio;
using Common.DI;
using Common.Unity;
using Common.Unity.Attributes;
using Common.View;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using App.View.Content;
using Common.Types;

namespace App.View.Emailbox {

  [UseInjectionOnlyInEditor]
  public class EmailView : AbstractComponent {

    /// <summary>
    /// This chooses between the animated branch and the immediate branch of SetEmail.
    /// </summary>
    [SerializeField]
    bool animated;
    [SerializeField, Autowired(AutowiredType.Self)]
    Image background;

    [SerializeField, Member("Container")]
    RectTransform container;
    [SerializeField, Member("From")] 
    RectTransform uiFromPane;
    [SerializeField, Member("From.Value")]
    TMP_Text uiFrom;
    [SerializeField, Member("Subject")]
    RectTransform uiSubjectPane;
    [SerializeField, Member("Subject.Value")]
    TMP_Text uiSubject;
    [SerializeField, Member("Content")]
    TMP_Text uiContent;
    [SerializeField, Member("Message")]
    GameContentView uiMessage;

    [SerializeField, Member("MessagePane")]
    RectTransform uiMessagePane;

    GameEmail email;
    public GameEmail Email {
      get => email;
      set => SetEmail(value);
    }

    public System.Action OnClose { get; set; }

    [OnAction("CloseButton")]
    void HandleClose() {
      OnClose?.Invoke();
    }

    /// <summary>
    /// An email of the inbox goes to the archive, an archived one is removed (the mailbox's
    /// Delete); the view then closes as with CloseButton.
    /// </summary>
    [OnAction("DeleteButton")]
    void HandleDelete() {
      Deps.Universe.OnExists(universe => universe.Emailbox.Delete(email));
      HandleClose();
    }

    /// <summary>
    /// Restore is the counterpart of delete: it runs the emailbox's Restore when a universe exists,
    /// then closes the same way.
    /// </summary>
    [OnAction("RestoreButton")]
    void HandleRestore() {
      Deps.Universe.OnExists(universe => universe.Emailbox.Restore(email));
      HandleClose();
    }

    void SetEmail(GameEmail value, bool forceUpdate = false) {
      // Assigning the same reference again does nothing unless forceUpdate is true. The Email
      // setter always passes false.
      if (!forceUpdate && value == email) {
        return;
      }

      gameObject.SetActive(value != null);

      email = value;
      container.gameObject.SetActive(value != null);
      background.enabled = value != null;

      if (email == null) {
        uiFrom.text = null;
        uiSubject.text = null;
        uiContent.text = null;

        // The message view is cleared as well, so no content from the previous email stays bound.
        uiMessage.Content = null;
        return;
      }

      if (animated) {
        if (uiMessagePane) {
          // DOComplete snaps a running tween to its end before DOKill, so sizeDelta read next is
          // the full size rather than a mid-animation value. For example, if a 200-high pane is
          // caught at 80 mid-grow, killing it alone would make 80 the new target.
          uiMessagePane.DOComplete();
          uiMessagePane.DOKill();
          var originalSize = uiMessagePane.sizeDelta;
          // The height collapses to 0 and grows back to the original height over 0.5 s, while the
          // width is kept.
          uiMessagePane.sizeDelta = new Vector2(originalSize.x, 0);
          uiMessagePane
            .DOSizeDelta(originalSize, 0.5f)
            .SetEase(Ease.Linear)
            .Play();
        }

        if (uiFromPane) {
          uiFromPane.DOComplete();
          uiFromPane.DOKill();
          var originalSize = uiFromPane.sizeDelta;
          // Unlike the message pane, the From and Subject panes grow in width over 0.35 s.
          uiFromPane.sizeDelta = new Vector2(0, originalSize.y);
          uiFromPane
            .DOSizeDelta(originalSize, 0.35f)
            .SetEase(Ease.Linear)
            .Play();
        }
        // Text tweens are killed without being completed. The text is blanked and then typed from
        // empty over 0.5 s.
        uiFrom.DOKill();
        uiFrom.text = "";
        uiFrom.DOText(email.From, 0.5f);

        if (uiSubjectPane) {
          uiSubjectPane.DOComplete();
          uiSubjectPane.DOKill();
          var originalSize = uiSubjectPane.sizeDelta;
          uiSubjectPane.sizeDelta = new Vector2(0, originalSize.y);
          uiSubjectPane
            .DOSizeDelta(originalSize, 0.35f)
            .SetEase(Ease.Linear)
            .Play();
        }
        uiSubject.DOKill();
        uiSubject.text = "";
        uiSubject.DOText(email.Subject.ExprOrT(), 0.5f);

        // Visibility depends on the raw Content being null or empty, checked before ExprOrT is
        // applied.
        uiContent.gameObject.SetActive(!string.IsNullOrEmpty(email.Content));
        uiContent.DOKill();
        uiContent.text = "";
        uiContent.DOText(email.Content.ExprOrT(), 0.5f);

        // The message content is assigned without animation in both branches.
        uiMessage.Content = email.Message;
      } else {
        uiFrom.text = email.From;
        uiSubject.text = email.Subject.ExprOrT();
        uiContent.text = email.Content.ExprOrT();
        uiContent.gameObject.SetActive(!string.IsNullOrEmpty(email.Content));
        uiMessage.Content = email.Message;
      }

    }
  }

}
