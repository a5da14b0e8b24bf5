/*
 * A per-scene printer that slides down into view, runs a crafting prefab and slides back up.
 * Activate prints "print" to the console and shows the printer if needed. Once it is in place, it
 * starts a looping working sound and sets the Animator bool "Working". With a crafting prefab
 * assigned, it creates an instance at printPoint and writes "-" every 0.2 s. When that instance
 * raises OnCrafted, the ticking stops, Deactivate and Hide run, "done." is printed in cyan and the
 * items are passed on through OnCrafted. The working flag and the Animator bool together keep
 * repeat Activate calls from starting a second print.
 */
using System;
using App;
using App.BehaviourX.Table;
using Common;
using Common.Audio;
using DG.Tweening;
using UnityEngine;

namespace View
{
	public class TablePrinter3DView : SingletonPerScene<TablePrinter3DView>
	{
		/// <summary>
		/// Raised with the items the crafting instance reports.
		/// </summary>
		public Action<TableItem[]> OnCrafted;

		/// <summary>
		/// Set when a slide starts, not when it ends, so a second Show or Hide during a slide is
		/// ignored.
		/// </summary>
		bool shown = false;
		bool working = false;

		public bool IsShown => shown;
		public bool IsWorking => working;

		[SerializeField] private TableItemCrafting tableItemCrafting;
		[SerializeField] private Transform printPoint;

		[SerializeField] SFX workingSFX;
		[SerializeField] SFX showSFX;
		[SerializeField] SFX hideSFX;

		DmAudioSource workingAudioSource;

		static readonly int WorkingProp = Animator.StringToHash("Working");

		public TableItemCrafting TableItemCrafting
		{
			get => tableItemCrafting;
			set => tableItemCrafting = value;
		}

		public void Show(Action onShown = null)
		{
			if (!shown)
			{
				if (showSFX)
					showSFX.Play(gameObject);

				// A relative move of 6.125 down; Hide moves the same amount up, so a Show followed
				// by a Hide puts the printer back where it started.
				transform.DOLocalMoveY(-6.125f, 0.75f).SetRelative(true).OnComplete(() => onShown?.Invoke());

				shown = true;
			}
		}

		public void Hide(Action onHidden = null)
		{
			if (shown)
			{
				// Hiding stops any running print first.
				Deactivate();

				if (hideSFX)
					hideSFX.Play(gameObject);

				transform.DOLocalMoveY(6.125f, 0.75f).SetRelative(true).OnComplete(() => onHidden?.Invoke());

				shown = false;
			}
		}

		/// <summary>
		/// Called every 0.2 s by InvokeRepeating as a console progress tick.
		/// </summary>
		void Cycle()
		{
			if (TableConsoleView.Exists)
			{
				TableConsoleView.Current.Write("-");
			}
		}

		/// <summary>
		/// Ignored from an accepted call until Deactivate, so also while the printer is still sliding
		/// in. The printer slides in first if needed, and printing starts only once it is in place.
		/// </summary>
		public void Activate()
		{
			var component = GetComponent<Animator>();

			if (!working && !component.GetBool(WorkingProp))
			{
				working = true;

				if (TableConsoleView.Exists)
				{
					TableConsoleView.Current.Command("print");
				}

				Action onShown = () =>
				{
					if (workingSFX)
						workingAudioSource = workingSFX.Play(gameObject, loop: true);

					component.SetBool(WorkingProp, true);

					// With no crafting prefab, the printer keeps its working state until
					// Deactivate or Hide is called.
					if (tableItemCrafting)
					{
						InvokeRepeating(nameof(Cycle), 0.2f, 0.2f);
						var instance = Instantiate(tableItemCrafting, printPoint.position, Quaternion.identity);
						// The handler stops the tick, resets the working state and slides the
						// printer up before it forwards the items.
						instance.OnCrafted += (tableItem) =>
						{
							CancelInvoke(nameof(Cycle));
							Deactivate();
							
							Hide();

							if (TableConsoleView.Exists)
							{
								TableConsoleView.Current.WriteLn("");
								TableConsoleView.Current.WriteLn("done.", Color.cyan);
							}

							OnCrafted?.Invoke(tableItem);
						};
					}
				};

				if (!shown)
				{
					Show(onShown);
				}
				else
				{
					onShown?.Invoke();
				}
			}
		}

		public void Deactivate()
		{
			var component = GetComponent<Animator>();
			// Does nothing unless the Animator's "Working" bool is set; the working flag is only
			// reset here.
			if (component.GetBool(WorkingProp))
			{
				if (workingAudioSource)
					workingAudioSource.Stop();

				component.SetBool(WorkingProp, false);
				working = false;
			}
		}
	}
}
