/*
 * Visit script variants that decide, for each kind of persona visit, which station controller
 * drives it and which goals it may pursue. Most subclasses override CreateStationController and
 * DetermineGoals from AbstractVisitScript. WorkerVisitScript also ends any open session on wake-up
 * and returns false for PersonaNatureNotSavable, and the simple and police worker scripts inherit
 * both while replacing the goal list. InspectorVisit overrides the visit hooks with fixed results
 * instead.
 */
using System;
using App.BehaviourX;
using App.Game.AI;
using App.Game.Visit.Goal;
using UnityEngine;

namespace App.Game.Visit
{
	#region Inspector

	/// <summary>
	/// Each of OnVisit, OnStartReject and OnStartAccept returns false here, and the invalid level
	/// is always NONE whatever originInvalidLevel was passed in.
	/// </summary>
	public class InspectorVisit : AbstractVisitScript
	{
		bool hay;
		public override bool OnVisit(GamePersonaVisit visit)
		{
			return false;
		}
		public override PersonaRequestInvalidLevel GetDocInvalidLevel(GamePersonaVisit visit, PersonaRequestInvalidLevel originInvalidLevel)
		{
			return PersonaRequestInvalidLevel.NONE;
		}

		public override bool OnStartReject(GamePersonaVisit visit)
		{
			return false;
		}

		public override bool OnStartAccept(GamePersonaVisit visit)
		{
			return false;
		}

		/// <summary>
		/// Empty body, so a cabin cycle changes nothing for this visit whatever timeLeft is.
		/// </summary>
		public override void OnCabinCycle(GamePersonaVisit visit, GameUniverse universe, float timeLeft)
		{
		}
	}

	#endregion

	public class SimpleVisitScript : AbstractVisitScript
	{
		public SimpleVisitScript()
		{
		}
	}
	/// <summary>
	/// Keeps the worker controller and wake-up behaviour but narrows the goals to idling and
	/// exiting.
	/// </summary>
	public class SimpleWorkerVisitScript : WorkerVisitScript
	{
		public override AbstractStationGoal[] DetermineGoals(GamePersonaVisit visit)
		{
			return new[]
			{
				Goals.IDLE, Goals.EXIT_TO_DESTROY,
			};
		}
	}
	/// <summary>
	/// Police workers inherit WakeUp from WorkerVisitScript but get their own controller and add
	/// the two alarm goals to idle and exit.
	/// </summary>
	public class PoliceWorkerVisitScript : WorkerVisitScript
	{
		public override AbstractStationVisitController CreateStationController(GamePersonaVisit visit)
		{
			return new PoliceStationVisitController(visit);
		}
		public override AbstractStationGoal[] DetermineGoals(GamePersonaVisit visit)
		{
			return new[]
			{
				Goals.IDLE, Goals.EXIT_TO_DESTROY, Goals.ALARM, Goals.ALARM_KILL
			};
		}
	}
	public class WorkerVisitScript : SimpleVisitScript
	{
		public override AbstractStationVisitController CreateStationController(GamePersonaVisit visit) => new WorkerStationVisitController(visit);

		public override bool PersonaNatureNotSavable => false;


		public override AbstractStationGoal[] DetermineGoals(GamePersonaVisit visit)
		{
			return new[]
			{
				Goals.LOAD, Goals.CHARGE, Goals.STORE, Goals.IDLE, Goals.EXIT_TO_DESTROY,
			};
		}
		public override void WakeUp(GamePersonaVisit visit, GameUniverse universe)
		{
			// The null check means EndSession runs only when a session object exists.
			if (visit.Session.Object != null) visit.EndSession(false, true);
		}
	}


	public class ParasiteVisitScript : SimpleVisitScript
	{
		/// <summary>
		/// Returns true, where workers return false.
		/// </summary>
		public override bool PersonaNatureNotSavable => true;

		public override AbstractStationVisitController CreateStationController(GamePersonaVisit visit)
		{
			return new ParasiteStationVisitController(visit);
		}
		public override AbstractStationGoal[] DetermineGoals(GamePersonaVisit visit)
		{
			return new[]
			{
				Goals.IDLE_WALK, Goals.BREAK_SESSION, Goals.DIE, Goals.CALL_TO_BREAD, Goals.BREAD, Goals.BORN, Goals.SLEEP
			};
		}
	}

	
	/// <summary>
	/// Monsters get their own controller and hunting goals alongside idle walking and dying.
	/// </summary>
	public class MonsterVisitScript : SimpleVisitScript
	{
		public override AbstractStationVisitController CreateStationController(GamePersonaVisit visit)
		{
			return new MonsterStationVisitController(visit);
		}
		public override AbstractStationGoal[] DetermineGoals(GamePersonaVisit visit)
		{
			return new AbstractStationGoal[] { Goals.IDLE_WALK, Goals.HUNT, Goals.HUNT_TO_EAT, Goals.DIE };
		}
	}
}
