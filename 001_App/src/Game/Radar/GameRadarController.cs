/*
 * Unity component that, on each "Tick" while the radar exists and is available and a universe
 * exists, asks its serialized signals window to try to show itself. It subscribes in Awake and
 * unsubscribes in OnDestroy.
 */
using App.View.Radar;
using UnityEngine;

namespace App.Game.Radar
{
	public class GameRadarController : MonoBehaviour
	{
		[SerializeField]
		private GalacticRadarSignalsWindowView signalsWindowView;

		private bool notifyWhenPausedFired;

		private void OnDestroy()
		{
			GameUniverse.Triggers.Off("Tick", Tick);
		}

		private void Awake()
		{
			GameUniverse.Triggers.On("Tick", Tick);
		}

		private void Tick()
		{
			if (!Deps.Radar.Exists)
			{
				return;
			}

			if (!Deps.Radar.Get.IsAvailable)
			{
				return;
			}

			if (!Deps.Universe.Exists)
			{
				return;
			}

			if (signalsWindowView)
			{
				signalsWindowView.TryShow();
			}
		}
	}
}
