/*
 * Owns the hired work contracts, keyed by visit Uid, and the set of unlocked work specs.
 * CreateContract builds a contract for an unlocked spec with a jittered, trait-adjusted salary.
 * Hire validates the contract, then applies its effects to the visit and stores it. Fire reverses
 * the goal and removes the contract. LoadData and ToData round-trip only the contracts; the
 * unlocked set is not part of the data.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using App.BehaviourX;
using App.DataTypes.Trait;
using App.DataTypes.Work;
using App.DB.Data;
using App.DB.Support;
using App.Game.Audit;
using Common.DI;
using Common.Ext;
using Unity.Mathematics;
using UnityEngine;
using Utils = Common.Ext.Utils;

namespace App.Game.Work {
	public class GameWorkHumanResources : ILoadableData<GameWorkHumanResourcesData> {
		/// <summary>
		/// Keyed by visit Uid, so a visit holds at most one contract.
		/// </summary>
		readonly IDictionary<string, GameWorkContract> contracts =
			new ConcurrentDictionary<string, GameWorkContract>();


		/// <summary>
		/// Replaced as a whole by SetUnlockedWorks and consulted by CreateContract and the
		/// locked/unlocked listings.
		/// </summary>
		readonly ISet<WorkSpec> unlockedWorks = new HashSet<WorkSpec>();

		public GameWorkHumanResources() { }

		/// <summary>
		/// Clears existing contracts before loading. Null data or a null list leaves none.
		/// Contracts whose visit can't be resolved are skipped, and repeated visit Uids keep the
		/// last entry.
		/// </summary>
		public void LoadData(GameWorkHumanResourcesData data) {
			contracts.Clear();
			if (data?.Contracts == null) return;

			foreach (GameWorkContractData contractData in data.Contracts) {
				GameWorkContract contract = new GameWorkContract(contractData);
				if (contract.Visit == null) continue;
				contracts[contractData.Visit] = contract;
			}
		}

		public void SetUnlockedWorks(IEnumerable<WorkSpec> specs) {
			unlockedWorks.Clear();
			foreach (WorkSpec spec in specs) {
				unlockedWorks.Add(spec);
			}
		}

		public bool IsAvailable()
			=> GetUnlockedWorks().Any();

		/// <summary>
		/// Only specs listed in the story universe's Works are returned, even if other specs are in
		/// the unlocked set.
		/// </summary>
		public IEnumerable<WorkSpec> GetUnlockedWorks()
			=> Deps.StoryUniverse.Get.Works.Where(IsUnlockedWork);

		public IEnumerable<WorkSpec> GetLockedWorks()
			=> Deps.StoryUniverse.Get.Works.Where(spec => !IsUnlockedWork(spec));

		bool IsUnlockedWork(WorkSpec spec)
			=> unlockedWorks.Contains(spec);

		public GameWorkContract CreateContract(GamePersonaVisit visit, WorkSpec workSpec) {
			// Only unlocked specs can produce a contract. Hire itself does not check this.
			if (!IsUnlockedWork(workSpec)) {
				throw new ArgumentException($"Work '{workSpec.name}' is locked", nameof(workSpec));
			}

			Unity.Mathematics.Random random = Deps.Faker.Get.NewRandomOf(visit, 787);
			GameWorkContract contract = new GameWorkContract {
				Visit = visit,
				Spec = workSpec,
				Salary = new GameResources(workSpec.Salary),
				Days = 0,
			};

			// Each salary resource moves by its value times a random factor in [-0.1, 0.1),
			// rounded. For example, 100 with a factor of 0.07 becomes 107. SALARY_EFFECT traits
			// then adjust the result.
			contract.Salary.Each(resource => {
				resource.Inc(Mathf.RoundToInt(resource.Value * random.NextFloat(-.1f, .1f)));
				return true;
			});

			visit.Nature.ApplyEffects(contract.Salary, PersonaTraitEffectKind.SALARY_EFFECT, null, false);

			return contract;
		}

		/// <summary>
		/// All checks run before any change, so a rejected contract leaves the visit untouched.
		/// HasContractFor reads the visit's Uid, which is why the null check on Visit comes first.
		/// </summary>
		public void Hire(GameWorkContract contract) {
			if (contract.Visit == null) {
				throw new NullReferenceException("contract.Visit is null");
			}

			if (contract.Spec == null) {
				throw new NullReferenceException("contract.Spec is null");
			}

			if (HasContractFor(contract.Visit)) {
				throw new ArgumentException("contract.Visit already has contact", nameof(contract));
			}

			if (contract.Visit.IsKickedOut) {
				throw new ArgumentException("contract.Visit is kicked out", nameof(contract));
			}

			GameAuditor.Record("Hire", contract.Visit, new Dictionary<string, object> {
				{ "work", contract.Spec },
			});

			contract.Visit.Audit.Record("WasHired", null, new Dictionary<string, object> {
				{ "work", contract.Spec },
			});

			// The "Co-worker" trait is added only when a story universe exists and defines that
			// trait.
			Deps.StoryUniverse.OnExists(instance => {
				PersonaTrait trait = instance.GetTrait("Co-worker");
				if (trait) {
					contract.Visit.Nature.AddTrait(trait, contract.Visit);
				}
			});

			if (contract.Spec.WorkerTrait != null) {
				contract.Visit.Nature.AddTrait(contract.Spec.WorkerTrait, contract.Visit);
				PersonaTraitInitialStats resources = contract.Spec.WorkerTrait.InitialStats;
				if (resources != null) {
					contract.Visit.Resources.Inc(resources.Resources);
				}
			}

			// Days is 0 for contracts made by CreateContract unless the caller changes it before
			// hiring.
			contract.Visit.AddVisitDays(contract.Days);

			contract.Visit.Nature.AddGoal(contract.Spec.WorkerGoal);

			// HireAt is set only when a universe exists. The contract is stored even if it is not.
			Deps.Universe.OnExists(instance => contract.HireAt = instance.Now);
			contracts[contract.Visit.Uid] = contract;
		}

		public void Fire(GameWorkContract contract) {
			// Firing requires that the contract stored for the visit is this one. Any other
			// contract, including one for an unhired visit, throws.
			if (FindContractOf(contract.Visit) == contract) {
				contract.Visit.Audit.Record("WasFired", null, new Dictionary<string, object> {
					{ "work", contract.Spec },
				});
				Deps.Universe.OnExists(instance => { contract.FireAt = instance.Now; });
				contract.Visit.Nature.RemoveGoal(contract.Spec.WorkerGoal);
				contracts.Remove(contract.Visit.Uid);
			} else {
				throw new ArgumentException("Contract is not hired to fired.", nameof(contract));
			}
		}

		public IEnumerable<GameWorkContract> FindAllContracts()
			=> contracts.Values;

		public IEnumerable<GameWorkContract> FindContractsOf(WorkSpec spec)
			=> contracts.Values.Where(contract => contract.Spec == spec);

		/// <summary>
		/// Adds every stored contract's salary into a fresh total. With no contracts the total is
		/// empty.
		/// </summary>
		public GameResources CalculateSalarySum() {
			GameResources sum = new GameResources();
			foreach (GameWorkContract contract in contracts.Values) {
				sum.Inc(contract.Salary);
			}

			return sum;
		}

		/// <summary>
		/// A null visit returns null instead of throwing.
		/// </summary>
		public GameWorkContract FindContractOf(GamePersonaVisit visit) {
			if (visit == null) return null;
			return contracts.TryGetValue(visit.Uid, out GameWorkContract contract) ? contract : null;
		}

		/// <summary>
		/// Unlike FindContractOf, the visit must be non-null.
		/// </summary>
		public bool HasContractFor(GamePersonaVisit visit)
			=> contracts.ContainsKey(visit.Uid);

		public GameWorkHumanResourcesData ToData()
			=> new GameWorkHumanResourcesData {
				Contracts = contracts.Values
					.Select(contract => contract.ToData()).ToList(),
			};
	}
}
