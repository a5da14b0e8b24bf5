/*
 * Plays the lever animation on click, with a full "Click" trigger when not busy and a "HalfClick"
 * trigger otherwise, warning on the table console while busy.
 */
using UnityEngine;

namespace View
{
	[RequireComponent(typeof(Animator), typeof(Collider2D))]
	public class TableDoorLeverView : MonoBehaviour
	{
		private static readonly int ClickTrigger = Animator.StringToHash("Click");
		private static readonly int HalfClick = Animator.StringToHash("HalfClick");
		private Animator animator;

		private bool busy;

		public bool Busy
		{
			get => busy;
			set => busy = value;
		}

		private void Start()
		{
			// Click relies on Start having run first, since this is where the animator is set.
			animator = GetComponent<Animator>();
		}

		public void Click()
		{
			// The warning is skipped when no table console exists, but the half-click animation
			// still plays.
			if (busy && App.BehaviourX.Table.TableConsoleView.Exists)
			{
				App.BehaviourX.Table.TableConsoleView.Current.WriteLn("Cabin is busy.", Color.yellow);
			}

			if (!busy)
			{
				animator.SetTrigger(ClickTrigger);
			}
			else
			{
				animator.SetTrigger(HalfClick);
			}
		}
	}
}
