// Stand-in for DOTween's DOTweenAnimation component: a tween set up in the prefab, made when the object wakes and played, restarted, rewound or played backwards through its DO* methods.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// This stub knows only these types, while DOTweenAnimation also has others, such as rotate,
    /// punch scale and shake rotation.
    /// </summary>
    public enum DOTweenAnimationType { None, Move, LocalMove, Scale, Color, Fade, Text, PunchPosition, ShakePosition, UIWidthHeight }

    public class DOTweenAnimation : MonoBehaviour
    {
        public DOTweenAnimationType animationType;
        public Component target;
        public float duration = 1f;
        public float delay;
        public Ease easeType = Ease.OutQuad;
        public int loops = 1;
        public LoopType loopType;
        public string id = "";
        public bool isRelative;
        public bool isFrom;
        public bool isIndependentUpdate;
        public bool autoKill = true;
        public bool autoPlay = true;
        public float endValueFloat;
        public Vector3 endValueV3;
        public Color endValueColor = Color.white;
        public string endValueString = "";

        private Tween tween;

        private void Awake()
        {
            CreateTween();
            if (tween != null && !autoPlay) tween.Pause();
        }

        private void OnDestroy() => tween?.Kill(false);

        /// <summary>The tween of the component set in the prefab, or of the first fitting one on this object.</summary>
        private void CreateTween()
        {
            if (tween != null && tween.active) return;
            var t = target != null ? target : transform;
            Tween made = animationType switch
            {
                DOTweenAnimationType.Move when t is RectTransform rect =>
                    Tweens.Vector(() => rect.anchoredPosition3D, v => rect.anchoredPosition3D = v, endValueV3, duration, rect, -1, false),
                DOTweenAnimationType.Move => t.transform.DOMove(endValueV3, duration),
                DOTweenAnimationType.LocalMove => t.transform.DOLocalMove(endValueV3, duration),
                DOTweenAnimationType.Scale => t.transform.DOScale(endValueV3, duration),
                DOTweenAnimationType.PunchPosition => t.transform.DOPunchPosition(endValueV3, duration),
                DOTweenAnimationType.ShakePosition => t.transform.DOShakePosition(duration, endValueV3),
                DOTweenAnimationType.UIWidthHeight when t.transform is RectTransform size => size.DOSizeDelta(endValueV3, duration),
                DOTweenAnimationType.Fade => Fade(t),
                DOTweenAnimationType.Color => Colour(t),
                DOTweenAnimationType.Text when Find<TMP_Text>(t) is TMP_Text text => text.DOText(endValueString, duration),
                _ => null
            };
            if (made == null) return;
            made.SetEase(easeType).SetDelay(delay).SetLoops(loops, loopType).SetRelative(isRelative).SetUpdate(isIndependentUpdate);
            made.autoKill = autoKill;
            if (!string.IsNullOrEmpty(id)) made.id = id;
            if (isFrom)
            {
                made.from = true;
                made.EnsureStarted();
                made.MoveTo(0f);
            }
            tween = made;
        }

        private T Find<T>(Component t) where T : Component => t as T ?? t.GetComponent<T>();

        /// <summary>
        /// Only a CanvasGroup, a UI Graphic or a SpriteRenderer fades in this stub, and with none
        /// of them no tween is made; DOTweenAnimation also fades other targets, such as lights and
        /// renderer materials.
        /// </summary>
        private Tween Fade(Component t)
        {
            if (Find<CanvasGroup>(t) is CanvasGroup group) return group.DOFade(endValueFloat, duration);
            if (Find<Graphic>(t) is Graphic graphic) return graphic.DOFade(endValueFloat, duration);
            if (Find<SpriteRenderer>(t) is SpriteRenderer sprite) return sprite.DOFade(endValueFloat, duration);
            return null;
        }

        private Tween Colour(Component t)
        {
            if (Find<Graphic>(t) is Graphic graphic) return Tweens.Make<Color, Plugins.Options.ColorOptions>(() => graphic.color, c => graphic.color = c, endValueColor, duration, graphic);
            if (Find<SpriteRenderer>(t) is SpriteRenderer sprite) return Tweens.Make<Color, Plugins.Options.ColorOptions>(() => sprite.color, c => sprite.color = c, endValueColor, duration, sprite);
            return null;
        }

        private Tween Get()
        {
            CreateTween();
            return tween;
        }

        public void DOPlay() => Get()?.Play();
        public void DOPlayBackwards() => Get()?.PlayBackwards();
        public void DORestart() => Get()?.Restart();
        public void DORewind() => Get()?.Rewind();
    }
}
