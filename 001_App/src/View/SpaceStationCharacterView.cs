/*
 * Moves and animates one character sprite at a space station with DOTween tweens and an Animator
 * "State" integer. Goto runs a vertical leg in IDLE and then a horizontal leg in STEP, faces the
 * target before each leg and calls onEnd after the second. A looping up-and-down bob tween runs
 * while flying, but it is stopped during the vertical leg because both tweens drive Y. A global
 * "Speed" trigger sets the time scale on the running tweens and stores it for new ones. Interact
 * and Shooting set a state for a set period and then return to IDLE. The block-based moves do
 * nothing until AtStation has supplied a station.
 */
using System;
using App.Game;
using App.Systems;
using App.Systems.Components;
using App.View.Space;
using Common;
using Common.Ext;
using Common.Unity;
using Common.Unity.Components;
using Common.Unity.Ext;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace View
{
	public class SpaceStationCharacterView : MonoBehaviour
	{
		/// <summary>
		/// Hashed once so each state change avoids a string lookup.
		/// </summary>
		private static readonly int StateAnimParam = Animator.StringToHash("State");

		[SerializeField] private Sprite icon;

		[SerializeField] private float stepSpeed = 1f;

		[SerializeField] private bool flying = false;

		[SerializeField] private float flySpeed;

		[SerializeField] private float flyHeight = 0.2f;

		/// <summary>
		/// Either 1 (facing right) or -1 (facing left), written into localScale.x so the whole
		/// sprite mirrors.
		/// </summary>
		int moveDirection = 1;

		/// <summary>
		/// Last value received from the "Speed" trigger; each new tween copies it.
		/// </summary>
		float timeScale = 1;

		CharacterViewState state = CharacterViewState.IDLE;

		Animator animator;

		Transform _transform;

		/// <summary>
		/// Holds whichever Goto leg is running; a new Goto kills it first so two moves never run at
		/// once.
		/// </summary>
		TweenerCore<Vector3, Vector3, VectorOptions> currentTween;
		TweenerCore<Vector3, Vector3, VectorOptions> flyingTween;
		
		public CharacterViewState State
		{
			get { return state; }
			set
			{
				// The value is kept even when there is no Animator, for example on a view built by
				// Create.
				state = value;
				if (animator != null)
				{
					animator.SetInteger(StateAnimParam, (int)value);
				}
			}
		}

		public float StepSpeed
		{
			get { return stepSpeed; }
			set { stepSpeed = value; }
		}

		InteractiveObject2D interactiveObject2D;
		MouseListener mouseListener;
		SpriteRenderer iconRenderer;

		SpaceStationView station;

		void Awake()
		{
			_transform = transform;
			animator = GetComponent<Animator>();

			interactiveObject2D = gameObject.GetComponentOrCreate<InteractiveObject2D>();
			mouseListener = gameObject.GetComponentOrCreate<MouseListener>();

			// Paired with Off in OnDestroy so a destroyed view no longer receives speed changes.
			GameUniverse.Triggers.On("Speed", SetTimeScale);
		}

		void OnDestroy() => GameUniverse.Triggers.Off("Speed", SetTimeScale);

		void SetTimeScale(string s, object argument)
		{
			// Arguments that are not floats are ignored; any running tweens pick up the new scale
			// at once.
			if (!(argument is float value)) return;
			timeScale = value;

			if (currentTween != null) currentTween.timeScale = value;
			if (flyingTween != null) flyingTween.timeScale = value;
		}

		void Start()
		{
			State = CharacterViewState.IDLE;

			if (flying) StartFlying();
			if (icon) ShowIcon(icon);
		}

		public void AtStation(SpaceStationView stationView) => station = stationView;

		public void ShowIcon(Sprite sprite, float timeout = 0)
		{
			if (sprite == null)
			{
				HideIcon();
				return;
			}

			var renderer = FetchIconRenderer();
			var collider = GetComponent<Collider2D>();
			renderer.sprite = sprite;
			// Centres the icon horizontally and sets its y to half the collider height plus half
			// the sprite height: with a collider 2 high and a sprite 1 high, y = 1 + 0.5 = 1.5.
			if (sprite != null)
				renderer.transform.localPosition =
					renderer.transform.position.WithXY(0, collider.bounds.size.y / 2 + sprite.bounds.size.y / 2);

			// A timeout of 0 or less leaves the icon up until HideIcon is called.
			if (timeout > 0)
				Invoke(nameof(HideIcon), timeout);
		}

		public void HideIcon()
		{
			if (iconRenderer != null)
			{
				// Destroys the child object; clearing the field makes the next ShowIcon build a
				// fresh one.
				Destroy(FetchIconRenderer().gameObject);
				iconRenderer = null;
			}
		}

		SpriteRenderer FetchIconRenderer()
		{
			if (iconRenderer == null)
			{
				var gameObject = new GameObject("[emotion_icon]");
				gameObject.transform.parent = transform;
				iconRenderer = gameObject.GetComponentOrCreate<SpriteRenderer>();
			}

			return iconRenderer;
		}
		
		void UpdateDirection(Vector2 lookAt)
		{
			// A target with equal x counts as left.
			moveDirection = lookAt.x > _transform.position.x ? 1 : -1;

			var localScale = _transform.localScale;
			_transform.localScale = new Vector3(moveDirection, localScale.y, localScale.z);

			// Multiplies the constant x force of each enabled force-over-lifetime module by the
			// direction, so particle effects follow the facing; only the curve's constant is used.
			GetComponentsInChildren<ParticleSystem>().ForEach((system) =>
			{
				var forceOverLifetimeModule = system.forceOverLifetime;
				if (forceOverLifetimeModule.enabled)
				{
					forceOverLifetimeModule.x =
						new ParticleSystem.MinMaxCurve((forceOverLifetimeModule.x.constant * moveDirection));
				}
			});
		}

		public void Interact(float timePeriod = 2f, Action onEnd = null)
			=> Action(CharacterViewState.INTERACT, timePeriod, onEnd);

		public void Interact(Vector2 moveTo, float timePeriod = 2f, Action onEnd = null)
			=> Goto(moveTo, () => { Interact(timePeriod, onEnd); });

		public void Shooting(float timePeriod = 2f, Action onEnd = null)
			=> Action(CharacterViewState.SHOOTING, timePeriod, onEnd);

		public void Shooting(Vector2 lookAt, float timePeriod = 2f, Action onEnd = null)
		{
			UpdateDirection(lookAt);
			Action(CharacterViewState.SHOOTING, timePeriod, onEnd);
		}

		public void Action(CharacterViewState state, float timePeriod = 2f, Action onEnd = null)
		{
			State = state;
			// The coroutine resets the state to IDLE and then calls onEnd after timePeriod.
			StartCoroutine(Utils.SetTimeout(() =>
				{
					State = CharacterViewState.IDLE;
					onEnd?.Invoke();
				}, timePeriod)
			);
		}

		public void MoveTo(Vector2 position)
		{
			transform.position = transform.position.WithXY(position);
		}

		public void MoveTo(GameSpaceStation.StationBlockInfo blockInfo)
		{
			// Without a station or a block view, nothing happens and no callback is called.
			if (station == null) return;
			if (blockInfo.View == null) return;

			MoveTo(blockInfo.View.HallCenter.transform.position);
		}

		public void Goto(GameSpaceStation.StationBlockInfo blockInfo, Action onEnd = null)
		{
			if (station == null) return;
			if (blockInfo.View == null) return;

			if (blockInfo.View.HallCenter == null)
				throw new Exception("Failed to goto [" + blockInfo.View + "], hall center is not assigned");

			var hallCenter = blockInfo.View.HallCenter.transform.position;

			Goto(hallCenter, onEnd);
		}

		public void GotoInside(GameSpaceStation.StationBlockInfo blockInfo, Action onEnd = null)
		{
			if (station == null) return;
			if (blockInfo.View == null) return;
			Goto(blockInfo.View.InsideCenter.transform.position, onEnd);
		}

		public void Goto(Vector2 position, Action onEnd = null)
		{
			UpdateDirection(position);

			currentTween?.Kill();
			currentTween = null;

			StopFlying();

			State = CharacterViewState.IDLE;

			// Speed based, so the duration argument is units per second: stepSpeed 1 gives a
			// random 0.7 to 1.3 for the vertical leg. The horizontal leg uses exact stepSpeed.
			currentTween = transform.DOMoveY(position.y, stepSpeed + GameRandom.Default.Range(-0.3f, 0.3f))
				.SetEase(Ease.Linear)
				.SetSpeedBased()
				.OnComplete(() =>
				{
					State = CharacterViewState.STEP;

					if (flying) StartFlying();

					UpdateDirection(position);
					currentTween = transform.DOMoveX(position.x, stepSpeed)
						.SetEase(Ease.Linear)
						.SetSpeedBased()
						.OnComplete(() =>
						{
							State = CharacterViewState.IDLE;

							currentTween = null;
							onEnd?.Invoke();
						});

					// Copies the stored scale, since a "Speed" change may have come while the
					// first leg was running.
					currentTween.timeScale = timeScale;
				});

			currentTween.timeScale = timeScale;
		}

		public void StartFlying()
		{
			StopFlying();

			// A relative yoyo from the current Y up by flyHeight and back, repeated int.MaxValue
			// times.
			flyingTween = transform.DOMoveY(flyHeight, flySpeed + GameRandom.Default.Range(-0.3f, 0.3f))
				.SetEase(Ease.Linear)
				.SetSpeedBased()
				.SetRelative(true)
				.SetLoops(int.MaxValue, LoopType.Yoyo);

			flyingTween.timeScale = timeScale;
		}

		public void StopFlying()
		{
			flyingTween?.Kill();
			flyingTween = null;
		}

		/// <summary>
		/// Builds a bare object that has only this component. Any Animator or Collider2D must be
		/// added by the caller.
		/// </summary>
		public static SpaceStationCharacterView Create(Vector2 position, float stepSpeed = 1f)
		{
			var _gameObject = new GameObject("[character]");
			_gameObject.transform.position = _gameObject.transform.position.WithXY(position);

			var view = _gameObject.AddComponent<SpaceStationCharacterView>();

			view.stepSpeed = stepSpeed;

			return view;
		}
	}
}
