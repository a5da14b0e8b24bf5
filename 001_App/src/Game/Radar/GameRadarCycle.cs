/*
 * Holds one radar cycle's number, status, offered signal uids, chosen signal, timestamps and
 * fallback award, and renders a localized rich-text summary of it. Progress is the radar's current
 * iteration stock divided by the amount the story requires for this cycle's number.
 */
using System.Collections.Generic;
using System.Linq;
using App.BehaviourX;
using App.DataTypes.Story;
using UnityEngine;
using Common;
using Common.Types;
using Common.UX;

namespace App.Game.Radar
{
	public class GameRadarCycle : IToRichText
	{
		public int Number;

		public GameRadarCycleStatus Status;

		public string[] Signals;

		public string ChosenSignal;

		public int MaxIterationAmount => Deps.Story.Apply((Story it) => it.Initial.Radar.GetIterationAmountOf(Number));

		public int IterationAmount => Deps.Radar.Apply((GameRadar it) => it.IterationAmount);

		/// <summary>
		/// Returns 0 when the story requires nothing, and is capped at 1: 30 of 120 gives 0.25, and
		/// 150 of 120 gives 1.
		/// </summary>
		public float Ready
		{
			get
			{
				int maxIterationAmount = MaxIterationAmount;
				int iterationAmount = IterationAmount;

				if (maxIterationAmount == 0)
				{
					return 0f;
				}

				return Mathf.Min((float)iterationAmount / (float)maxIterationAmount, 1f);
			}
		}

		public GameDate StartedAt;

		public GameDate SearchedAt;

		public GameDate DoneAt;

		public GameDate PausedAt;

		public GameResources AwardWithoutChoose = new GameResources();

		public Sprite? Icon => null;

		public string ToRichText()
		{
			List<string> strings = new List<string>
			{
				RichTexts.Bolded(L18N.T("gm.radar.cycle.what.label", Number)),
				RichTexts.Colored(L18N.T("gm.radar.cycle.desc"), Colors.LightGray),
				RichTexts.Colored(L18N.T(Status.ToString().ToLower()), Color.yellow),
				" "
			};

			// Shown as a percentage with two decimals, so a Ready of 0.25 becomes "25.00".
			string formatted = RichTexts.Bolded((Ready * 100).ToString("0.00"));
			strings.Add(L18N.T("progress.ready.what.label", RichTexts.Colored(formatted, Color.cyan)));
			
			// Empty localized lines are dropped; the " " spacer stays because it is not empty.
			return string.Join("\n", strings.Where(delegate(string it)
			{
				return !string.IsNullOrEmpty(it);
			}));
		}

		/// <summary>
		/// Only a searching cycle can pause, and pausing records the current game time.
		/// </summary>
		public void Pause()
		{
			if (Status == GameRadarCycleStatus.SEARCHING)
			{
				Status = GameRadarCycleStatus.PAUSED;

				PausedAt = Deps.Universe.Apply((GameUniverse it) => it.Now);
			}
		}
	}
}
