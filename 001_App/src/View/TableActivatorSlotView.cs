/*
 * A slot that holds one TableItem key at a time. InsertKey locks the key and tweens it above the
 * slot, then down into it behind a sprite mask. It then plays the reject sound, prints "Not
 * applicable." and pulls the key back out. PullOut deactivates the key's activators, stops the
 * working sound, fires the animator's "Finish" trigger, lifts the key and removes its masking,
 * then sends it back with MoveToArea. Only when that finishes are the key unlocked and cleared.
 * The key leaving the slot's trigger also starts PullOut, and pullOutInProgress stops a second
 * pull-out from starting while one is running.
 */
using System;
using App.BehaviourX.Table;
using Common;
using Common.Audio;
using Common.Input;
using DG.Tweening;
using UnityEngine;
using View.Support;

namespace View
{
	public class TableActivatorSlotView : MonoBehaviour
	{
		[SerializeField] Animator activatorCycle;
		[SerializeField] SpriteMask mask;
		
		[SerializeField] SFX insertSFX;
		[SerializeField] SFX acceptSFX;
		[SerializeField] SFX rejectSFX;
		[SerializeField] SFX workingSFX;

		/// <summary>
		/// Stays set for the whole pull-out, so InsertKey refuses new keys until MoveToArea
		/// completes.
		/// </summary>
		[SerializeField] TableItem key;

		DmAudioSource workingAudioSource;

		bool pullOutInProgress = false;
		
		void OnTriggerExit2D(Collider2D other)
		{
			if (other.gameObject.TryGetComponent<TableItem>(out var tableItem))
			{
				if (key == tableItem)
				{
					PullOut();
				}
			}
		}

		public void PullOut()
		{
			if (pullOutInProgress) return;
			if (key)
			{
				pullOutInProgress = true;
				
				// Every ITableItemActivator on the key is deactivated before it starts to leave.
				var keyActivators = key.GetComponents<ITableItemActivator>();
				foreach (var keyActivator in keyActivators) keyActivator.Deactivate(key);
                
				if (workingAudioSource)
				{
					workingAudioSource.SmoothStop();
					workingAudioSource = null;
				}

				if (activatorCycle) activatorCycle.SetTrigger("Finish");

				// Lifts the key one unit from where it is, then turns off the mask so it draws
				// normally again.
				key.transform.DOMove(key.transform.position + new Vector3(0f, 1f), 0.5f).OnComplete(() =>
				{
					if (key.TryGetComponent<SpriteRenderer>(out var keySpriteRenderer))
					{
						keySpriteRenderer.maskInteraction = SpriteMaskInteraction.None;
					}

					mask.gameObject.SetActive(false);
		            
					key.MoveToArea(() =>
					{
						// Clearing the key here, not earlier, is what keeps the slot occupied
						// during the return move.
						key.Locked = false;
						key = null;
						pullOutInProgress = false;
					});
	            });
			}
			else
			{
				pullOutInProgress = false;
			}
		}

		public bool InsertKey(TableItem otherKey)
		{
			// Accepts only when the slot is empty: with key null and a new item, both tests pass;
			// with any key held, the second test fails.
			if (key != otherKey && key == null)
			{
				key = otherKey;
	            
				// Takes the key off the cursor and locks it so it cannot be grabbed while it
				// moves.
				otherKey.Release(UniInput.CursorPosition);
				otherKey.Locked = true;

				if (insertSFX)
					insertSFX.Play(gameObject);

				if (TableConsoleView.Exists)
				{
					// Underscores in the id print as spaces, so "red_card" prints "red card key
					// reading ...".
					TableConsoleView.Current.WriteLn(otherKey.Id.Replace("_", " ") + " key reading ...");
				}
				otherKey.transform.DOMove(transform.position + new Vector3(0f, 1f), 0.5f).OnComplete(() =>
				{
					if (otherKey.TryGetComponent<SpriteRenderer>(out var keySpriteRenderer))
					{
						// The mask turns on only for keys with a SpriteRenderer, which then show
						// only inside it.
						mask.gameObject.SetActive(true);
						keySpriteRenderer.maskInteraction = SpriteMaskInteraction.VisibleInsideMask;
					}

					otherKey.transform.DOMove(transform.position, 0.75f).OnComplete(() =>
					{
						if (workingAudioSource)
							workingAudioSource.Stop();

						// Reject
						if (rejectSFX)
						{
							rejectSFX.Play(gameObject);
						}

						PullOut();

						if (TableConsoleView.Exists)
						{
							TableConsoleView.Current.WriteLn("Not applicable.");
						}
					});
				});

				return true;
			}
			else
			{
				return false;
			}
		}
	}
}
