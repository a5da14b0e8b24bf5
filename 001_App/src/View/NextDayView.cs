/*
 * Drives the end-of-day panel: SetProgress switches between a progress bar and the action buttons,
 * SlideIn and SlideOut animate the container with DOTween, and the three button actions raise the
 * public callbacks before starting a new day or navigating away.
 */
namespace App.View
{
  using System;
  using Common.Unity;
  using Common.Unity.Attributes;
  using Common.Unity.Ext;
  using App.Systems;
  using Common.Types;
  using DG.Tweening;
  using TMPro;
  using UnityEngine;
  using UnityEngine.UI;

  [UseInjectionOnlyInEditor(WithoutEventBinding = false)]
  public class NextDayView : AbstractComponent
  {
    public Action OnNextDay;
    public Action OnChillZone;

    [SerializeField, Autowired] private Image background;
    [SerializeField, Member("Container")] private RectTransform container;
    [SerializeField, Member("Progress")] private RectTransform progressPane;
    [SerializeField, Member("Progress.Value")] private Image progress;
    [SerializeField, Member("ButtonsPane")] private RectTransform buttons;
    [SerializeField, Member("MainText")] private TMP_Text mainText;

    [OnAction("NextDayButton")]
    private void NextDayButton()
    {
      OnNextDay?.Invoke();
      Deps.Universe.Get.NewDay(false);
    }

    [OnAction("SleepButton")]
    private void SleepButton()
    {
      OnChillZone?.Invoke();
      Navigator.Current.Navigate("sleep");
    }

    public void SlideIn()
    {
      // Repeated SlideIn calls do nothing while the container is shown; otherwise any running
      // tween is completed and killed so the new one starts clean.
      if (container.gameObject.activeSelf) return;
      container.DOComplete();
      container.DOKill();
      // The container starts at y 36 and moves linearly to y -16 over 0.75 s, then after 0.5 s a
      // short horizontal punch shakes it.
      container.anchoredPosition = new Vector2(container.anchoredPosition.x, 36f);
      container.gameObject.SetActive(true);
      container.DOAnchorPosY(-16f, 0.75f).SetEase(Ease.Linear).OnComplete(() =>
      {
        container.DOPunchPosition(new Vector3(1f, 0f), .6f, 24, 1f, false).SetDelay(0.5f).SetEase(Ease.OutQuad);
      });
    }
    
    public void SlideOut()
    {
      if (!container.gameObject.activeSelf) return;
      container.DOComplete();
      container.DOKill();
      container.gameObject.SetActive(false);
    }

    [OnAction("ChillZoneButton")]
    private void ChillZoneButton()
    {
      // Home opens only when its story element is available; otherwise a failure message shows and
      // no callback fires.
      if (!DataTypes.Story.StoryElement.Get("Home").IsNotAvailable)
      {
        OnChillZone?.Invoke();
        Navigator.Current.Navigate("home");
      }
      else
      {
        GameWindows.ShowFailedAction(L18N.T("label.not.available"));
      }
    }

    public void SetProgress(float value)
    {
      progress.fillAmount = value;
      // Values under 0.01 count as waiting: 0.005 hides the bar and shows the buttons and
      // background, while 0.3 shows the bar at 30% fill and hides the buttons.
      var isWaiting = value < 0.01f;
      progressPane.gameObject.SetActive(!isWaiting);
      buttons.gameObject.SetActive(isWaiting);
      background.enabled = isWaiting;
    }

    public void SetMainText(string text)
    {
      mainText.text = text;
    }
  }
}
