/*
 * A work contract binding a visit to a work spec, with salary, contracted days, and optional hire
 * and fire dates. It converts to and from save data, storing the visit by Uid and storing absent
 * dates as GameDate.Empty. It also serves as a link whose id is "work:" plus the spec name.
 */
using App.BehaviourX;
using App.DataTypes.Work;
using App.DB.Data;
using App.DB.Support;
using Common.Types;
using UnityEngine;

namespace App.Game.Work {
	public class GameWorkContract : ILoadableData<GameWorkContractData>, ILinkable {
		public WorkSpec Spec;
		public GamePersonaVisit Visit;
		public int Days;
		public GameResources Salary;
		public GameDate? HireAt;
		public GameDate? FireAt;

		public GameWorkContract() { }

		public GameWorkContract(GameWorkContractData data) {
			Spec = data.Spec;
			// The visit is looked up by Uid through the universe's migration data. If it is not
			// found, Visit stays null, and GameWorkHumanResources.LoadData discards such
			// contracts.
			if (!Deps.Universe.Get.Migration.TryGetVisitByUid(data.Visit, out Visit)) {
				Visit = null;
			}

			Days = data.Days;
			Salary = data.Salary;
			// Empty dates in save data become null, the reverse of the ?? GameDate.Empty in
			// ToData.
			FireAt = data.FireAt.IsEmpty() ? null : data.FireAt;
			HireAt = data.HireAt.IsEmpty() ? null : data.HireAt;
		}

		/// <summary>
		/// Visit must be non-null here because its Uid is read. The salary is copied into a new
		/// GameResources.
		/// </summary>
		public GameWorkContractData ToData()
			=> new GameWorkContractData {
				Spec = Spec,
				Visit = Visit.Uid,
				Days = Days,
				Salary = new GameResources(Salary),
				HireAt = HireAt ?? GameDate.Empty,
				FireAt = FireAt ?? GameDate.Empty,
			};

		/// <summary>
		/// Delegates to the current universe's HumanResources.Fire, which throws if this exact
		/// contract is not the one stored for its visit. Nothing happens when no universe exists.
		/// </summary>
		public void Cancel() {
			Deps.Universe.GetOrDefault?.HumanResources.Fire(this);
		}

		public string GetLinkID() => "work:" + Spec.name;

		public string GetLinkName() => Spec.Title;

		public string GetLinkSignName()
			=> GetLinkName();

		public Sprite GetLinkIcon() => Spec.Icon;

		public Color? GetLinkColor() => null;
	}
}
