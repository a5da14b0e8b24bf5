/*
 * Flies a small ship sprite between a paired in and out point of a station block, then hands back
 * a task that completes after the arrival fade. Show recolours the animator frames from palettes
 * picked by a generator seeded with Seed, then activates the object. Awake sets up a time-scale
 * value that Update polls. Its callback pushes the scale to the sprite animator and the object's
 * sounds. It also pushes it to tweens whose IDs are this object's or a child renderer's instance
 * ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Game;
using Common;
using Common.Audio;
using Common.Ext;
using Common.GFX;
using Common.Unity;
using Common.Unity.Ext;
using Common.Unity.Views;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

namespace App.View.Space
{
    public class MiniSpaceshipView : AbstractComponent
    {
        [SerializeField] private float speed = 5;
        [SerializeField] private SFX flySound;
        [SerializeField] private ProcedureSpriteAnimator spriteAnimator;
        [SerializeField] private List<Color> shellColorIn;
        [SerializeField] private List<Color> metalColorIn;
        [SerializeField] private List<Color> flameColorIn;
        [SerializeField] private MiniSpaceshipViewColorSchema[] shellColorSchemas;
        [SerializeField] private MiniSpaceshipViewColorSchema[] metalColorSchemas;
        [SerializeField] private MiniSpaceshipViewColorSchema[] flameColorSchemas;
        
        private Sprite[] originalFrames;
        /// <summary>
        /// Created in Awake and read with null checks, so Update and Fly also work on an instance
        /// whose Awake has not run.
        /// </summary>
        private ObservableValue<float> obsTimeScale;
        
        public uint Seed { get; set; }

        public float Speed
        {
            get => speed;
            set => speed = value;
        }

        public SFX FlySound
        {
            get => flySound;
            set => flySound = value;
        }

        protected override void Awake()
        {
            base.Awake(); 
            
            // With no universe the scale falls back to 0, which NewTimeScale treats as paused.
            obsTimeScale = ObservableValue<float>.Create(() => Deps.Universe.GetOrDefault?.TimeScale ?? 0f, NewTimeScale);

            // Kept as the untouched source so each Recolor starts from the original frames, not
            // from an earlier recolour.
            if (spriteAnimator) originalFrames = spriteAnimator.Frames ?? Array.Empty<Sprite>(); 
        }

        private void NewTimeScale(float value)
        {
            if (spriteAnimator) spriteAnimator.TimeScale = value;

            // Any scale below 0.01 counts as paused for sound.
            if (value < 0.01f) SFX.PausePlaying(gameObject); else SFX.UnPausePlaying(gameObject);

            // Only tweens registered under these IDs follow the scale; Fly tags the move tween and
            // the fade-outs this way.
            DOTween.TweensById(GetInstanceID())?.ForEach(tween => tween.timeScale = value);
            
            GetComponentsInChildren<SpriteRenderer>().ForEach(spriteRenderer =>
            {
                DOTween.TweensById(spriteRenderer.GetInstanceID())?.ForEach(tween => tween.timeScale = value);
            });
        }

        public void Hide() => gameObject.SetActive(false);
        private void Update() => obsTimeScale?.Update();

        private void Recolor()
        {
            var gameRandom = new GameRandom(Seed);
            
            // The bound is one above the schema count so index 0 can mean keep the input colours.
            // For example, with two shell schemas, index 2 selects shellColorSchemas[1].Out.
            var shellIndex = gameRandom.Range(0, shellColorSchemas.Length + 1);
            var flameIndex = gameRandom.Range(0, flameColorSchemas.Length + 1);
            var metalIndex = gameRandom.Range(0, metalColorSchemas.Length + 1);
         
            var shell = shellIndex== 0?shellColorIn:shellColorSchemas[shellIndex - 1].Out;
            var metal = metalIndex == 0?metalColorIn:metalColorSchemas[metalIndex - 1].Out;
            var flame = flameIndex == 0?flameColorIn:flameColorSchemas[flameIndex - 1].Out;
            
            // Both lists are joined in shell, metal, flame order, so each input colour lines up by
            // position with its replacement. That holds only while each chosen list matches its
            // input list's length.
            var schema = new ColorSchema(shellColorIn.Concat(metalColorIn).Concat(flameColorIn).ToList(),
                new ColorSchemaVariant(shell.Concat(metal).Concat(flame).ToList()));
            
            spriteAnimator.Frames = ColorSchemaSpriteDatastore.FetchSprites(originalFrames, schema);
        }
        
        public void Show()
        {
            Recolor();
            gameObject.SetActive(true);
        }

        public UniTask FlyIn(SpaceStationBlockView blockView, Action<Vector2,Vector2> onStarted, Action<Vector2,Vector2> onFinishied = null)
        {
            return FlyTo(blockView, false, onStarted, onFinishied);
        }
        
        public UniTask FlyOut(SpaceStationBlockView blockView, Action<Vector2,Vector2> onStarted, Action<Vector2,Vector2> onFinishied = null)
        {
            return FlyTo(blockView, true, onStarted, onFinishied);
        }

        public UniTask FlyTo(SpaceStationBlockView blockView, bool outMove = false, Action<Vector2,Vector2> onStarted = null, Action<Vector2,Vector2> onFinishied = null)
        {
            // One random index picks both points, so the in and out arrays must be non-empty and
            // the same length.
            if(blockView.ShipPointIn == null || blockView.ShipPointIn.Length == 0) throw new Exception("Block view [" + blockView.name + "] hasn't any ship in points");
            if(blockView.ShipPointOut == null || blockView.ShipPointIn.Length != blockView.ShipPointOut.Length) throw new Exception("Block view [" + blockView.name + "] must have save amout ship points in and out");
            
            var index = GameRandom.Default.Range(0,  blockView.ShipPointIn.Length);
            
            var from = blockView.ShipPointIn[index];
            var to = blockView.ShipPointOut[index];
            
            // Flying out swaps the pair, so the ship travels from the out point to the in point.
            if (outMove)
            {
                (from, to) = (to, from);
            }
            
            // This negates the current X scale rather than setting a direction, so the sprite is
            // mirrored whenever the trip heads right.
            if(from.transform.position.x < to.transform.position.x) Transform.localScale = Transform.localScale.WithX(-1 * Transform.localScale.x);
            
            return Fly(from.transform.position, to.transform.position, onStarted, onFinishied);
        }
        
        public UniTask Fly(Vector2 from, Vector2 to, Action<Vector2,Vector2> onStarted, Action<Vector2,Vector2> onFinished = null)
        {
            var task = new UniTaskCompletionSource();
            
            // Stops any running move before jumping to the start point, so an old tween cannot
            // drag the ship away.
            transform.DOKill();
            transform.MoveTo(from);
            
            gameObject.GetComponentsInChildren<SpriteRenderer>().ForEach(spriteRenderer =>
            {
                spriteRenderer.DOKill();
                // Starts each renderer invisible, then fades it in over half a second.
                spriteRenderer.color = spriteRenderer.color.WithAlpha(0);
                spriteRenderer.DOFade(1, .5f);
            });
            
            Show();
            
            if (flySound) flySound.Play(new DmPlayRequest
            {
                Context = gameObject,
                Loop = true,
                Effect3dLevel = 0.7f,
                Effect3d = true
            });
            
            onStarted?.Invoke(from, to);

            // Speed-based mode makes speed units per second rather than a duration, so longer
            // paths take longer.
            transform.DOMove(new Vector3(to.x, to.y, transform.position.z), speed)
                .SetSpeedBased(true)
                .SetId(GetInstanceID()).SetEase(Ease.OutSine)
                .OnComplete(() =>
                {
                    SFX.SmoothStopPlaying(gameObject);
                    
                    gameObject.GetComponentsInChildren<SpriteRenderer>().ForEach(spriteRenderer =>
                    {
                        spriteRenderer.DOKill();
                        spriteRenderer.color = spriteRenderer.color.WithAlpha(1);
                        // The fade-out starts at the current scale, so it stays frozen if the game
                        // is paused; later changes reach it through its ID.
                        spriteRenderer.DOFade(0, .5f)
                            .SetId(spriteRenderer.GetInstanceID()).timeScale = obsTimeScale?.Value ?? 1;
                    });
                    
                    // The 0.75 second wait outlasts the 0.5 second fade-out before the callback
                    // runs and the task is released.
                    GM.AfterSeconds(.75f,() =>
                    {
                        onFinished?.Invoke(from, to);
                        task.TrySetResult();
                    });
                }).Play().timeScale = obsTimeScale?.Value ?? 1;

            // Callers awaiting this resume only after the arrival fade and the onFinished
            // callback.
            return task.Task;
        }
    }
}
