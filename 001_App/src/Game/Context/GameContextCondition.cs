/*
 * Defines the leaf conditions a context is built from and the condition that ANDs them together. A
 * GameContextCondition holds optional sub-conditions, each evaluated with the same source object.
 * An unset sub-condition imposes no constraint, so a condition with none set is true. Not inverts
 * the combined result after Never and all sub-conditions are evaluated, so Never together with Not
 * yields true. The data, data-update and date conditions read the current game universe and return
 * false when none exists.
 */
using System;
using App.Systems;
using Common;
using Common.DI;

namespace App.Game.Context {
[Serializable]
public class GameContextCondition : IGameContextCondition {
	public bool     Not;
	public bool     Never;

	public GameContextFlag?          Flag;
	
	public GameContextStats?         Stats;

	public GameContextData?          Data;
	public GameContextHighlight?     Highlight;
	public GameContextDataUpdate?    DataUpdate;
	public GameContextUniverse?      Universe;
	public GameContextStory?         Story;
	public GameContextRandom?        Random;
	public GameContextTime?          Time;
	public GameContextDate?          Date;
	public GameContextScreen?        Screen;
	public GameContextRadio?         Radio;
	public GameContextTech?          Tech;
	public GameContextElement?       Element;
	public GameContextRace?          Race;

	public GameContextStationBlock?  StationBlock;
	public GameContextStationObject? StationObject;
	public GameContextVisit?         Visit;
	public GameContextVisitNature?   VisitNature;
	public GameContextVisitStats?    VisitStats;

	public GameContextMovie?         Movie;
	public GameContextTV?            TV;
	public GameContextIncident?      Incident;
	public GameContextTask?          Task;
	public GameContextRadar?         Radar;
	public GameContextFlight?        Flight;
	public GameContextResource?      Resource;

	/// <summary>
	/// A nested GameContext, checked last. Its own list logic and Not apply inside it, before this
	/// condition's Not is applied.
	/// </summary>
	public GameContext? Context;

	/// <summary>
	/// Checks run in a fixed order, which differs from the field declaration order, and stop at the
	/// first failing sub-condition. Later sub-conditions, including the nested Context, are then
	/// not evaluated at all.
	/// </summary>
	private bool _IsTrue(object? source = null) {
		if (this.Never) return false;
		if (this.Flag is {} && !this.Flag.IsTrue(source)) return false;
		if (this.Data is {} && !this.Data.IsTrue(source)) return false;
		if (this.DataUpdate is {} && !this.DataUpdate.IsTrue(source)) return false;
		if (this.Highlight is {} && !this.Highlight.IsTrue(source)) return false;
		if (this.Universe is {} && !this.Universe.IsTrue(source)) return false;
		if (this.Stats is {} && !this.Stats.IsTrue(source)) return false;
		if (this.Story is {} && !this.Story.IsTrue(source)) return false;
		if (this.Random is {} && !this.Random.IsTrue(source)) return false;
		if (this.Resource is {} && !this.Resource.IsTrue(source)) return false;
		if (this.Task is {} && !this.Task.IsTrue(source)) return false;
		if (this.Time is {} && !this.Time.IsTrue(source)) return false;
		if (this.Date is {} && !this.Date.IsTrue(source)) return false;
		if (this.Flight is {} && !this.Flight.IsTrue(source)) return false;
		if (this.Radar is {} && !this.Radar.IsTrue(source)) return false;
		if (this.Screen is {} && !this.Screen.IsTrue(source)) return false;
		if (this.TV is {} && !this.TV.IsTrue(source)) return false;
		if (this.Movie is {} && !this.Movie.IsTrue(source)) return false;
		if (this.Element is {} && !this.Element.IsTrue(source)) return false;
		if (this.Race is {} && !this.Race.IsTrue(source)) return false;
		if (this.Tech is {} && !this.Tech.IsTrue(source)) return false;
		if (this.VisitStats is {} && !this.VisitStats.IsTrue(source)) return false;
		if (this.VisitNature is {} && !this.VisitNature.IsTrue(source)) return false;
		if (this.Incident is {} && !this.Incident.IsTrue(source)) return false;
		if (this.StationBlock is {} && !this.StationBlock.IsTrue(source)) return false;
		if (this.StationObject is {} && !this.StationObject.IsTrue(source)) return false;
		if (this.Visit is {} && !this.Visit.IsTrue(source)) return false;
		if (this.Radio is {} && !this.Radio.IsTrue(source)) return false;
		if (this.Context is {} && !this.Context.IsTrue(source)) return false;
		return true;
	}

	/// <summary>
	/// The public entry point. Subclasses such as GameContext call it through base.IsTrue and add
	/// their own checks after it.
	/// </summary>
	public virtual bool IsTrue(object? source = null) {
		if (this.Not) return !this._IsTrue(source);
		return this._IsTrue(source);
	}
}

[Serializable]
public class GameContextData : IGameContextCondition {
	public string  Name = null!;
	public string? Value;
	public bool    Not;

	/// <summary>
	/// With Value null, the test is whether the name has any value at all. Otherwise the stored
	/// string must equal Value exactly, using ordinal ==. Without a universe the result is false
	/// even when Not is set.
	/// </summary>
	public bool IsTrue(object? source = null) {
		GameUniverse? universe = Deps.Universe.GetOrDefault;
		if (universe == null) return false;

		bool exists = this.Value == null
			? universe.HasValue(this.Name)
			: universe.GetValue<string>(this.Name) == this.Value;
		if (this.Not) return !exists;
		return exists;
	}
}

[Serializable]
public class GameContextDataUpdate : IGameContextCondition {
	public string   Name = null!;
	public int?     AfterDays;
	public int?     AfterMinutes;

	/// <summary>
	/// AfterDays takes precedence, so AfterMinutes is ignored whenever AfterDays is set. With
	/// neither set, the condition is false.
	/// </summary>
	public bool IsTrue(object? source = null) {
		GameUniverse? universe = Deps.Universe.GetOrDefault;
		if (universe == null) return false;
		
		if (this.AfterDays.HasValue) {
			return universe.IsValueUpdatedAtAfterDays(this.Name, this.AfterDays.Value);
		}

		return this.AfterMinutes.HasValue && universe.IsValueUpdatedAtAfterMinutes(this.Name, this.AfterMinutes.Value);
	}
}

[Serializable]
public class GameContextDate : IGameContextCondition {
	public GameContextCompareKind Compare;

	public int? Year;
	public int? Month;
	public int? Day;
	public int? DayLeft;

	/// <summary>
	/// Each set field is compared on its own against the current date, not as a combined calendar
	/// date, and every set field must pass. For example, GT with Year 2 and Month 6 at year 3,
	/// month 1 fails, because 1 &lt;= 6 even though the year is later. DayLeft is compared with the
	/// universe's DayLeft in the same way. Unset fields are skipped, so with none set the result is
	/// true.
	/// </summary>
	public bool IsTrue(object? source = null) {
		if (!Deps.Universe.Exists) return false;
		GameDate current = Deps.Universe.Apply(it => it.Now);
		int dayLeft = Deps.Universe.Apply(it => it.DayLeft);
		switch (this.Compare) {
			case GameContextCompareKind.GT: {
				if (this.Year.HasValue && current.Year <= this.Year.Value) return false;
				if (this.Month.HasValue && current.Month <= this.Month.Value) return false;
				if (this.Day.HasValue && current.Day <= this.Day.Value) return false;
				if (this.DayLeft.HasValue && dayLeft <= this.DayLeft.Value) return false;
				return true;
			}
			case GameContextCompareKind.GT_EQ: {
				if (this.Year.HasValue && current.Year < this.Year.Value) return false;
				if (this.Month.HasValue && current.Month < this.Month.Value) return false;
				if (this.Day.HasValue && current.Day < this.Day.Value) return false;
				if (this.DayLeft.HasValue && dayLeft < this.DayLeft.Value) return false;
				return true;
			}
			case GameContextCompareKind.LE: {
				if (this.Year.HasValue && current.Year >= this.Year.Value) return false;
				if (this.Month.HasValue && current.Month >= this.Month.Value) return false;
				if (this.Day.HasValue && current.Day >= this.Day.Value) return false;
				if (this.DayLeft.HasValue && dayLeft >= this.DayLeft.Value) return false;
				return true;
			}
			case GameContextCompareKind.LE_EQ: {
				if (this.Year.HasValue && current.Year > this.Year.Value) return false;
				if (this.Month.HasValue && current.Month > this.Month.Value) return false;
				if (this.Day.HasValue && current.Day > this.Day.Value) return false;
				if (this.DayLeft.HasValue && dayLeft > this.DayLeft.Value) return false;
				return true;
			}
			// EQ and any kind not listed require exact equality on every set field. NOT_EQ also
			// lands here, so it behaves like EQ.
			case GameContextCompareKind.EQ:
			default: {
				if (this.Year.HasValue && this.Year.Value != current.Year) return false;
				if (this.Month.HasValue && this.Month.Value != current.Month) return false;
				if (this.Day.HasValue && this.Day.Value != current.Day) return false;
				if (this.DayLeft.HasValue && dayLeft != this.DayLeft.Value) return false;
				return true;
			}
		}
	}
}
}
