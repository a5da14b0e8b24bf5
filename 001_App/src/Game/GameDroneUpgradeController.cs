/*
 * Grants persona traits to worker visits once a technology set in the inspector is opened,
 * optionally only for listed alien races. Every option is checked against all current visits on
 * each "Tick", and once more when a "StartVisit" trigger delivers a visit. A newly started visit
 * therefore gets its upgrades without waiting for the next tick.
 */
using System;
using App.DataTypes;
using App.DataTypes.Tech;
using App.DataTypes.Trait;
using Common;
using Common.DI;
using Common.Ext;
using Common.Unity.Ext;
using UnityEngine;

namespace App.Game
{
	[Serializable]
	public class GameDroneUpgradeControllerOption
	{
		[SerializeField]
		private TechSpec tech;
		[SerializeField]
		private AlienRace[] alienRaces;
		[SerializeField]
		private PersonaTrait personaTrait;

		public TechSpec Tech { get => this.tech; set => this.tech = value; }
		public AlienRace[] AlienRaces { get => this.alienRaces; set => this.alienRaces = value; }
		public PersonaTrait PersonaTrait { get => this.personaTrait; set => this.personaTrait = value; }
	}

	public class GameDroneUpgradeController : MonoBehaviour
	{
		[SerializeField]
		private GameDroneUpgradeControllerOption[] upgradeOptions;

		private void Start()
		{
			GameUniverse.Triggers.On("Tick", new SimpleTrigger(this.Tick));
			GameUniverse.Triggers.On("StartVisit", new Common.Trigger(this.StartVisit));
		}

		private void Tick() {
			Deps.Universe.OnExists((instance) => {
				instance.Migration.Visits.ForEach(this.SyncUpgrades);
			});
		}

		private void SyncUpgrades(GamePersonaVisit visit)
		{
			if (!visit.IsWorker)
			{
				return;
			}
			for (int i = 0; i < this.upgradeOptions.Length; i++)
			{
				GameDroneUpgradeControllerOption upgradeOption = this.upgradeOptions[i];
				if (upgradeOption.Tech == null)
				{
					continue;
				}
				AlienRace[] alienRaces = upgradeOption.AlienRaces;
				// A null or empty race list lets the option apply to every race; otherwise the
				// visit's race must appear in it.
				if (alienRaces != null && alienRaces.Length != 0 && Array.IndexOf(upgradeOption.AlienRaces, visit.Race) == -1)
				{
					continue;
				}
				// Apply yields false when there is no universe to ask. Checking HasTrait first
				// keeps repeated ticks from adding the same trait twice.
				if (Deps.Universe.Apply((GameUniverse it) => it.IsOpened(upgradeOption.Tech), false) && 
					!visit.Nature.HasTrait(upgradeOption.PersonaTrait)) {
					EditorDebug.Log(string.Format("Add upgrade trait {0} for {1}", upgradeOption.PersonaTrait, visit.FullName));
					visit.Nature.AddTrait(upgradeOption.PersonaTrait, visit);
				}
			}
		}

		private void StartVisit(string s, object argument)
		{
			// Arguments of any other type are ignored.
			if (argument is GamePersonaVisit visit)
			{
				SyncUpgrades(visit);
			}
		}
	}
}
