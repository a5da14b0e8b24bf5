/*
 * Fills a ListView with one item per wanted entry from the violator manager and hides the list
 * when it is empty. Render runs again whenever the manager's Version changes; Update polls it each
 * frame, reading 0 when no manager is registered.
 */
using Common.Unity;
using Common.Unity.Views;
using App.Game.Violation;
using Common.DI;
using System;
using UnityEngine;
using Common.UX;
using System.Linq;
using Common.Unity.Attributes;

namespace App.View.Violator
{
	[UseInjectionOnlyInEditor]
	public class ViolatorWantedsView : AbstractComponent
	{
		[SerializeField]
		private ListView wanteds = null;

		private ObservableValue<ulong>? obsVersion = null;

		private void Start()
		{
			obsVersion = ObservableValue<ulong>.Create(
				() => Deps.ViolatorManager.GetOrDefault?.Version ?? 0,
				(version) =>
				{
					Render();
				});
		}

		private void Update() => obsVersion?.Update();

		private void Render()
		{
			if (wanteds)
			{
				// A missing manager gives an empty array, so the list is hidden.
				wanteds.Items = Deps.ViolatorManager.GetOrDefault?.ViolatorWanteds.Select(wanted => new ListViewItem(wanted)).ToArray() ?? Array.Empty<ListViewItem>();
				wanteds.gameObject.SetActive(wanteds.Items.Length > 0);
			}
		}
	}
}
