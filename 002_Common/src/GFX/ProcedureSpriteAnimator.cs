/*
 * Plays a frame sequence on the object's SpriteRenderer, or on its UI Image when there is no
 * renderer, by building a fresh ProcedureSpriteAnimation on each Play or PlayReversed and ticking
 * it from Update. The serialized fields only seed the animation when it is created, so later
 * changes to Frames, Once or FrameTime apply on the next Play, while TimeScale is also pushed into
 * the running one. Pause skips ticks but keeps the animation; Stop drops it and shows the none
 * frame if one is set. Visibility callbacks feed a flag that is passed into each tick.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Common.GFX
{
	public class ProcedureSpriteAnimator : MonoBehaviour
	{
		public float TimeScale
		{
			get => timeScale;
			set
			{
				timeScale = value;
				if (_animation != null)
				{
					_animation.TimeScale = value;
				}
			}
		}
		public Sprite[] Frames { get => frames; set => frames = value; }
		public bool Once { get => once; set => once = value; }
		public float FrameTime { get => frameTime; set => frameTime = value; }
		public bool RandomizeStart { get => randomizeStart; set => randomizeStart = value; }
		public bool RandomizeFrameRate { get => randomizeFrameRate; set => randomizeFrameRate = value; }
		public bool SetNativeSize { get => setNativeSize; set => setNativeSize = value; }
		public bool PlayOnStart { get => playOnStart; set => playOnStart = value; }
		public Sprite NoneFrame { get => noneFrame; set => noneFrame = value; }
		public bool Invisible => invisible;

		[SerializeField]
		private float frameTime = 0.2f;
		[SerializeField]
		private float timeScale = 1f;

		[SerializeField]
		private Sprite[] frames;
		[SerializeField]
		private Sprite noneFrame;
		[SerializeField]
		private bool once;
		[SerializeField]
		private bool setNativeSize = true;

		[Space]
		[SerializeField]
		private bool playOnStart = true;
		[SerializeField]
		private bool randomizeStart;
		[SerializeField]
		private bool randomizeFrameRate;

		private SpriteRenderer _spriteRenderer;
		private Image _image;
		private ProcedureSpriteAnimation _animation;
		private bool paused;
        private bool invisible;

		private void Awake()
		{
			_spriteRenderer = GetComponent<SpriteRenderer>();
			// A SpriteRenderer takes priority over an Image, and having neither throws.
			if (!_spriteRenderer)
			{
                _image = GetComponent<Image>();
                if (_image == null)
                {
                    throw new Exception($"ProcedureSpriteAnimator [{name}] must have a SpriteRender or Image component");
                }
			}
		}

		private void Start()
		{
			if (playOnStart)
			{
				Play();
			}
			else
			{
				// Without autoplay the none frame, if set, stays shown until Play is called.
				if (noneFrame != null)
				{
					ShowNoneFrame();
				}
			}
		}

		private void OnBecameInvisible()
		{
			invisible = true;
		}

		private void OnBecameVisible()
		{
			invisible = false;
		}

		public void Play(Action onDone = null)
		{
			paused = false;
			// Each call replaces any running animation, and the old one is no longer ticked.
			_animation = _spriteRenderer ? new ProcedureSpriteAnimation(_spriteRenderer) : new ProcedureSpriteAnimation(_image);
			_animation.Frames = frames;
			_animation.Once = once;
			_animation.FrameTime = frameTime;
			_animation.TimeScale = timeScale;
			_animation.OnEnd = onDone;
			if (randomizeStart)
			{
				_animation.Randomize();
			}

			if (randomizeFrameRate)
			{
				_animation.RandomizeFrameRate();
			}
		}

		public void PlayReversed(Action onDone = null)
		{
			paused = false;
			_animation = _spriteRenderer ? new ProcedureSpriteAnimation(_spriteRenderer) : new ProcedureSpriteAnimation(_image);
			// Reverse builds a new array, so the serialized frames keep their order.
			_animation.Frames = frames.Reverse().ToArray();
			_animation.Once = once;
			_animation.FrameTime = frameTime;
			_animation.TimeScale = timeScale;
			_animation.OnEnd = onDone;
			if (randomizeStart)
			{
				_animation.Randomize();
			}

			if (randomizeFrameRate)
			{
				_animation.RandomizeFrameRate();
			}
		}

		public void Pause()
		{
			paused = true;
		}

		public void Unpause()
		{
			paused = false;
		}

		public void Stop()
		{
			_animation = null;
			if (noneFrame != null)
			{
				ShowNoneFrame();
			}
		}

		private void ShowNoneFrame()
		{
			if (_spriteRenderer)
			{
				_spriteRenderer.sprite = noneFrame;
			}
			else if (_image)
			{
				_image.sprite = noneFrame;
			}
		}

		private void Update()
		{
			// Nothing is ticked before the first Play or after Stop, because _animation is null
			// then.
			if (!paused)
				_animation?.Update(null, setNativeSize, invisible);
		}
	}
}
