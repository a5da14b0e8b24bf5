/*
 * Plays a storyteller message's intro and waits for input to dismiss it. The title pane slides in
 * and the message pane grows. When the pane finishes, a sound plays and an ellipsis blinks, and
 * then the text is typed out. onScreen turns true only after typing completes. From then on,
 * Update closes the view on any input action: it invokes OnClose, clears the message and hides the
 * object. Setting Message to null just hides it.
 */
using App.Game.Act;
using App.Game.Content;
using Common.Audio;
using Common.Input;
using Common.Types;
using Common.Unity;
using Common.Unity.Attributes;
using Common.View;
using DG.Tweening;
using TMPro;
using UnityEngine;
using App.Game.World.Component;
using App.View.UX;

namespace App.View.Emailbox {
  [UseInjectionOnlyInEditor]
  public class StorytellerMessageView : AbstractComponent {

    [SerializeField, Member("TitlePane")]
    RectTransform uiTitlePane;
    [SerializeField, Member("MessagePane")]
    RectTransform uiMessagePane;
    [SerializeField, Member("TextPane.Text")]
    TMP_Text uiText;

    [Space, SerializeField]
    SFX showSound;

    public System.Action OnClose { get; set; }

    GameStorytellerMessage message;
    public GameStorytellerMessage Message {
      get => message;
      set {
        message = value;
        SetMessage(value);
      }
    }

    void SetMessage(GameStorytellerMessage value) {
      message = value;

      gameObject.SetActive(message != null);

      // onScreen is reset here, so input during a new intro cannot close the view early.
      onScreen = false;

      if (message != null) {
        uiText.text = " ";
        uiTitlePane.gameObject.SetActive(true);
        uiTitlePane.DOComplete();
        uiTitlePane.DOKill();
        // SetInverted runs the tween from the target toward the current value, so the title moves
        // from y = -75 to its laid-out position.
        uiTitlePane
          .DOAnchorPosY(-75f, 0.5f)
          .SetInverted()
          .SetEase(Ease.OutBack)
          .Play();

        uiMessagePane.DOComplete();
        uiMessagePane.DOKill();

        // The tween is likewise inverted, growing the height from 0 to the current height over
        // 1.35 s.
        uiMessagePane
          .DOSizeDelta(new Vector2(uiMessagePane.sizeDelta.x, 0f), 1.35f)
          .SetInverted()
          .SetEase(Ease.OutBack)
          .OnComplete(() => {
            if (showSound) {
              showSound.PlayOnce();
            }

            uiText.text = "...";
            // The blinking takes four 0.35 s intervals, 1.4 s in total, with the text going "...",
            // "..", "...", "..". The sequence uses the game object as its target.
            DOTween.Sequence(gameObject)
              .AppendInterval(0.35f)
              .AppendCallback(() => uiText.text = "..")
              .AppendInterval(0.35f)
              .AppendCallback(() => uiText.text = "...")
              .AppendInterval(0.35f)
              .AppendCallback(() => uiText.text = "..")
              .AppendInterval(0.35f)
              .Play()
              .OnComplete(() => {
                // The message text is read when this callback runs, not when SetMessage started.
                uiText.DOText(message.Text, 0.35f)
                  .SetEase(Ease.Linear)
                  .OnComplete(() => onScreen = true)
                  .Play();
              });
          });
      }
    }

    bool onScreen;
    // ReSharper disable once UnusedMember.Local
    void Update() {
      if (!onScreen) {
        return;
      }

      // Any input action dismisses the view; there is no specific key.
      if (UniInput.IsActionAny()) {
        OnClose?.Invoke();
        message = null;
        gameObject.SetActive(false);
      }
    }
  }

}
