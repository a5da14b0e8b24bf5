/*
 * Shows a wanted button with a typed count label when the violator manager holds at least one
 * wanted entry. The observable reads the manager's Version each frame and calls Render when it
 * changes. Render stops tweens and hides both widgets first, then re-enables and fills them only
 * if entries exist. The button's tooltip is pointed at the entry with the largest money award.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using Common.Unity;
using Common.Unity.Views;
using Common.Types;
using App.Game.Violation;
using Common.Unity.Ext;
using Common.Unity.Attributes;
using DG.Tweening;
using TMPro;
using App.Game.Support;
using App.BehaviourX;
using App.DataTypes.Story;
using Common;
using Common.View;
using Common.UX;
using Common.DI;
using App.Systems;
using System.Linq;
using Game;

namespace App.View.Violator
{
	[UseInjectionOnlyInEditor]
	public class GameWantedCanvasController : AbstractComponent
	{
		[Member("WantedButton"), SerializeField]
		private Button? uiWantedButton = null;

		[Member("WantedButton.Text"), SerializeField]
		private TMP_Text? uiWantedText = null;

		/// <summary>
		/// Last seen manager version; Update polls it so Render runs only when the version changes.
		/// </summary>
		private ObservableValue<ulong>? obsVersion = null;

		protected override void Awake()
		{
			base.Awake();

			obsVersion = ObservableValue<ulong>.Create(
				() => Deps.ViolatorManager.Apply(instance => instance.Version),
				Render);
		}

		private void Update() => obsVersion?.Update();

		private void Render(ulong version)
		{
			if (uiWantedButton)
			{
				uiWantedButton!.onClick.SetSingleListener(() =>
				{
					Windows.ShowByTemplate("Wanted");
				});
			}

			// Completing before killing jumps any running tween to its end state and then removes
			// it, so the new DOText below does not run alongside an old one.
			if (uiWantedButton)
			{
				uiWantedButton!.DOComplete();
			}

			if (uiWantedButton)
			{
				uiWantedButton!.DOKill();
			}

			if (uiWantedText)
			{
				uiWantedText!.DOComplete();
			}

			if (uiWantedText)
			{
				uiWantedText!.DOKill();
			}

			if (uiWantedButton)
			{
				uiWantedButton!.gameObject.SetActive(false);
			}

			if (uiWantedText)
			{
				uiWantedText!.gameObject.SetActive(false);
			}

			// With a count of zero nothing is re-enabled, so both widgets stay hidden from the
			// reset above.
			Deps.ViolatorManager.OnExists(bank =>
			{
				int counter = bank.ViolatorWanteds.Count;

				if (counter > 0)
				{
					// Clearing to a space makes the DOText typing effect start from an almost
					// blank label instead of the previous count text.
					uiWantedText!.text = " ";
					uiWantedText!.gameObject.SetActive(true);
					uiWantedButton!.gameObject.SetActive(true);

					string wantedText = L18N.T("gm.wanted.what.label", counter.Bolded());

					// The typing takes half the text's read time at a constant rate.
					uiWantedText!.DOText(wantedText, wantedText.GetReadTime() * 0.5f).SetEase(Ease.Linear).OnComplete(() =>
					{
					});

					if (uiWantedButton!.TryGetComponent(out Tooltip? tooltip))
					{
						// Orders entries by money award, highest first; an entry with no money
						// award counts as 0, so awards of 50, none and 120 pick the 120 entry.
						GameViolatorWanted? worstWanted = bank.ViolatorWanteds.OrderByDescending(wanted => {
							if (GameCosts.AwardOf(wanted).TryGet(StoryResource.Money, out GameResource? awardAmount))
							{
								return awardAmount.Value;
							}
							else
							{
								return 0;
							}
						}).FirstOrDefault();

						if (worstWanted != null)
						{
							// The tooltip keeps a delegate to the chosen entry, so its text is
							// produced when the tooltip asks for it.
							tooltip.TextGetter = worstWanted.ToRichText;
						}
					}
				}
			});
		}
	}
}
