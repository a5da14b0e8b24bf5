/*
 * Moves an elevator between three Y heights, either by snapping with the Switch methods or through
 * speed-based linear DOTween moves with a looping sound. SetDirection starts a manual drift that
 * Update advances each frame. Once the drift gets far enough from the middle, it hands over to a
 * tween to the top or bottom. The onGoTo and onGoToFinished callbacks receive 1 for top and -1 for
 * bottom. Each GoTo kills the previous tween first, and SetDirection is ignored while a tween
 * runs.
 */
using System;
using Common.Audio;
using Common.Unity.Ext;
using DG.Tweening;
using UnityEngine;

public class CabinElevatorView : Common.SingletonPerScene<CabinElevatorView>
{
	[SerializeField] private float topPointY;
	[SerializeField] private float middlePointY;
	[SerializeField] private float bottomPointY;
	[SerializeField] private float speed = 0.1f;
	[SerializeField] private SFX loopSFX;
	[SerializeField] private SFX middleSFX;
	[SerializeField] private SFX doneSFX;
	[SerializeField] private float distanceToAuto = 3;
	private Action<int>? onGoToFinished;
	private Action<int>? onGoTo;
	private Action? onMiddle;
	private int verDirection;
	private Vector3? target;
	private Tween? tweenerCore;
	private bool playLoop;

	private void PlayLoopSfx()
	{
		// The flag prevents a second loop sound when a drift started by SetDirection turns into
		// GoToTop or GoToBottom.
		if (!playLoop)
		{
			loopSFX!.Play(gameObject, null, true)!.SmoothPlay();
			playLoop = true;
		}
	}

	public void SetOnMiddle(Action onMiddle)
	{
		this.onMiddle = onMiddle;
	}

	private void PlaySFX(SFX sfx)
	{
		// Only the loop sound sets the flag, so after middleSFX the next move starts the loop
		// again.
		playLoop = sfx == loopSFX;
		sfx!.Play(gameObject);
	}

	private void StopPlaySFX()
	{
		SFX.SmoothStopPlaying(gameObject);
		playLoop = false;
	}

	public void SwitchToTop()
	{
		transform.position = transform.position.WithY(topPointY);
	}

	public void SwitchToBottom()
	{
		transform.position = transform.position.WithY(bottomPointY);
	}

	public void SwitchToMiddle()
	{
		transform.position = transform.position.WithY(middlePointY);
	}

	public void GoToMiddle(Action? onDone)
	{
		Stop();
		PlayLoopSfx();

		verDirection = 0;
		// With SetSpeedBased, speed is units per second, so the travel time grows with distance.
		tweenerCore = transform.DOMoveY(middlePointY, speed, false).SetSpeedBased().SetEase(Ease.Linear).OnComplete(() =>
		{
			tweenerCore = null;
			onDone?.Invoke();
			PlaySFX(middleSFX);
			verDirection = 0;
			onMiddle?.Invoke();
			// onMiddle runs once; it must be set again before each move to the middle.
			onMiddle = null;
		});
	}

	public void GoToTop(Action? onDone)
	{
		Stop();
		PlayLoopSfx();

		verDirection = 0;
		// Fires before the tween starts; the finish callback fires and is cleared on completion.
		onGoTo?.Invoke(1);
		tweenerCore = transform.DOMoveY(topPointY, speed, false).SetSpeedBased().SetEase(Ease.Linear).OnComplete(() =>
		{
			tweenerCore = null;
			onDone?.Invoke();
			onGoToFinished?.Invoke(1);
			onGoToFinished = null;
			StopPlaySFX();
			verDirection = 0;
		});
	}

	public void GoToBottom(Action? onDone)
	{
		Stop();
		PlayLoopSfx();

		verDirection = 0;
		onGoTo?.Invoke(-1);
		tweenerCore = transform.DOMoveY(bottomPointY, speed, false).SetSpeedBased().SetEase(Ease.Linear).OnComplete(() =>
		{
			tweenerCore = null;
			onDone?.Invoke();
			onGoToFinished?.Invoke(-1);
			onGoToFinished = null;
			StopPlaySFX();
			verDirection = 0;
		});
	}

	private void Stop()
	{
		if (tweenerCore != null)
		{
			tweenerCore.Kill();
			tweenerCore = null;
		}
	}

	private void Update()
	{
		if (verDirection == 0)
		{
			return;
		}

		// The target is one unit ahead in the drift direction, so the elevator moves at most one
		// unit per second.
		var y1 = transform.position.y + verDirection;
		transform.position = Vector2.MoveTowards(transform.position, transform.position.WithY(y1), 1f * Time.deltaTime);

		// The check uses the point one unit ahead: with middle 0 and distanceToAuto 3, drifting up
		// from y 2.1 gives 3.1 and starts GoToTop, which sets verDirection to 0 and ends the
		// drift.
		if (Mathf.Abs(y1 - middlePointY) > distanceToAuto)
		{
			if (doneSFX != null)
			{
				doneSFX.PlayOnce();
			}
			
			if(verDirection == 1)
				GoToTop(null);
			if(verDirection == -1)
				GoToBottom(null);
		}
	}

	public void SetDirection(int dir, Action<int>? onStart = null, Action<int>? onFinished = null)
	{
		if (tweenerCore != null)
		{
			return;
		}

		verDirection = dir;

		// Zero returns to the middle; any other value starts a drift and keeps the callbacks for a
		// later GoTo.
		if (dir == 0)
		{
			GoToMiddle(null);
		}
		else
		{
			onGoTo = onStart;
			onGoToFinished = onFinished;
			Stop();
			PlayLoopSfx();
		}
	}
}
