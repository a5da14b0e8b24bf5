/*
 * Fills a task window from the GameTask in its template context: the title, the description, a
 * looping video or a cycling image set, and the reward controls. While the window is open it
 * pauses the game universe and locks hot keys. It undoes both on the window's result, but only if
 * it did the pausing itself. Tasks with a reward show Take and No-thanks buttons, and tasks
 * without one show only OK. Taking the reward shows a floating text, credits the protagonist and
 * hides the window.
 */
using App.Game.Task;
using Common;
using Common.Ext;
using Common.Types;
using Common.Unity;
using Common.Unity.Attributes;
using Common.View;
using System.Collections;
using Common.DI;
using Common.UX;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace App.View.Task {
    public class TaskWindowView : AbstractComponent {
        [Autowired] private WindowContentTemplate template;
        [Autowired] private VideoPlayer videoPlayer;

        [Member("Title")] private TMPro.TMP_Text uiTitle;
        [Member("Description")] private TMPro.TMP_Text uiDescription;
        [Member("Image")] private Image uiImage;
        [Member("VideoPane")] private RawImage uiVideoImage;
        [Member("RewardPane")] private RectTransform uiRewardPane;
        [Member("Reward")] private TMPro.TMP_Text uiReward;
        [Member("TakeRewardButton")] private Button takeRewardButton;
        [Member("NoThanksButton")] private Button noThanksButton;
        [Member("OkButton")] private Button okButton;

        private Sprite[] taskImages;
        private int taskImageIndex;

        protected override void Awake() {
            base.Awake();
            var task = template.Context as GameTask;
            // Without a GameTask context nothing is filled in and no pause is taken.
            if (task == null) return;

            // Records whether this window did the pausing, so a game that was already paused stays
            // paused after the window closes.
            var paused = false;
            Deps.Universe.OnExists(instance => {
                if (!instance.IsPaused) {
                    App.Game.GameController.LockHotKeys("Task", null);
                    instance.Pause();
                    paused = true;
                }
            });
            
            template.WindowView.OnResult((o => {
                if (paused) {
                    App.Game.GameController.UnlockHotKeys("Task");
                    Deps.Universe.OnExists(instance => {
                        instance.Unpause();
                    });
                }
            }));
            // Opening the window marks the task as read.
            task.Read = true;

            if (uiTitle) {
                uiTitle.text = L18N.Expr(task.Title);
            }

            if (uiDescription) {
                // A task in the DONE state shows its done description here and its done images
                // below.
                uiDescription.text = L18N.Expr(
                    task.State == GameTaskState.DONE ? task.DoneDescription : task.Description
                );
            }

            if (uiVideoImage) {
                uiVideoImage.gameObject.SetActive(!string.IsNullOrEmpty(task.Video));
                if (!string.IsNullOrEmpty(task.Video)) {
                    videoPlayer.source = VideoSource.Url;
                    // The video is loaded by file URL from the Video folder under StreamingAssets
                    // and plays on a loop.
                    videoPlayer.url = "file://" + Application.streamingAssetsPath + "/Video/" + task.Video;
                    videoPlayer.isLooping = true;
                    videoPlayer.Play();
                }
            }

            if (uiImage) {
                // When the task has a video, the still image is hidden and no image cycling
                // starts.
                if (!string.IsNullOrWhiteSpace(task.Video)) {
                    uiImage.gameObject.SetActive(false);
                } else {
                    taskImages = task.State == GameTaskState.DONE ? task.DoneImageSprites : task.ImageSprites;
                    uiImage.sprite = taskImages.Length == 0 ? null : taskImages[0];
                    // The image object is hidden when there is no sprite to show.
                    uiImage.gameObject.SetActive(uiImage.sprite);
                    uiImage.SetNativeSize();

                    taskImageIndex = 0;
                    // Cycling starts only with two or more sprites. Each sprite shows for about a
                    // second of real time, so the cycle also runs while the game is paused.
                    if (taskImages.Length > 1) {
                        StartCoroutine(NextImage(1f, 1f));
                    }
                }
            }

            if (uiReward) {
                uiReward.text = RichTexts.Links(task.Reward);
                // The reward text, pane and both reward buttons show only for a non-null,
                // non-empty reward; the OK button shows in exactly the opposite case.
                uiReward.gameObject.SetActive(task.Reward != null && task.Reward.IsNotEmpty());
            }

            if (uiRewardPane) {
                uiRewardPane.gameObject.SetActive(task.Reward != null && task.Reward.IsNotEmpty());
            }

            if (takeRewardButton) {
                takeRewardButton.gameObject.SetActive(task.Reward != null && task.Reward.IsNotEmpty());
            }

            if (noThanksButton) {
                noThanksButton.gameObject.SetActive(task.Reward != null && task.Reward.IsNotEmpty());
            }

            if (okButton) {
                okButton.gameObject.SetActive(task.Reward == null || task.Reward.IsEmpty());
            }
        }

        /// <summary>
        /// Each pass waits, advances one image and starts a fresh coroutine. The cycle therefore
        /// repeats until this object is deactivated or destroyed.
        /// </summary>
        private IEnumerator NextImage(float firstWaitTime, float otherWaitTime) {
            yield return new WaitForSecondsRealtime(firstWaitTime);
            NextImage();
            StartCoroutine(NextImage(otherWaitTime, otherWaitTime));
        }

        private void NextImage() {
            taskImageIndex++;
            // Wraps back to the first sprite; with three sprites the index goes 1, 2, 0, 1.
            if (taskImageIndex >= taskImages.Length) {
                taskImageIndex = 0;
            }
            
            uiImage.sprite = taskImages.Length == 0 ? null : taskImages[taskImageIndex];
            uiImage.gameObject.SetActive(uiImage.sprite);
            uiImage.SetNativeSize();            
        }

        [OnAction("TakeRewardButton")]
        private void TakeReward() {
            var context = template.Context;
            if (!(context is GameTask task)) return;
            
            HUDTextView.Create("TaskReward")
                .WithText(RichTexts.Links(task.Reward, sign: true))
                .SlideUp(2f).AutoDestroy(1.75f)
                .ShowAt(Deps.Camera.Get.transform.position);
            // The reward is credited only when a protagonist exists, but the floating text shows
            // either way.
            Deps.Protagonist.OnExists(instance => { instance.Earn(task.Reward); });

            template.WindowView.Hide();
        }

        [OnAction("NoThanksButton")]
        private void NoThanks() {
            var context = template.Context;
            if (!(context is GameTask task)) return;

            // The window closes only if the player confirms. Declining leaves it open with the
            // reward still available.
            Windows.Confirm(
                question: $"Are you sure you don't want a reward? {RichTexts.Links(task.Reward)}",
                title: "confirm.title",
                onYes: () => { template.WindowView.Hide(); }
            );
        }

        [OnAction("OkButton")]
        private void Ok() {
            template.WindowView.Hide();
        }
    }
}
