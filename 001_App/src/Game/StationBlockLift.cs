/*
 * Steps a lift through its idle, moving and filling states once per Tick, driven by three request
 * lists. CleanUp runs first on each tick. In the idle state, a pending request sends the lift
 * towards the first request's pickup floor. In the moving state, the lift advances one floor at a
 * time and calls Fill at each floor, stopping when it reaches the target or when its state leaves
 * MOVING. In the filling state, the door stays open for a limited number of ticks and then closes,
 * after which the lift either moves on or goes idle.
 */
using System.Linq;
using App.BehaviourX;
using App.DB.Data;
using App.DB.Support;
using App.View.Space;
using Common.Unity.Ext;
using UnityEngine;

namespace App.Game
{
	public partial class GameSpaceStation
	{
		public partial class StationBlockLift : ILoadableData<GameSpaceStationData.StationBlockLiftData>
		{
			public void Tick(GameUniverse gameUniverse)
			{
				CleanUp();

				switch (state)
				{
					case StationBlockLiftState.IDLE:
					{
						if (requests.Count > 0)
						{
							var subjectFloor = requests.First().currentFloor;
							state = StationBlockLiftState.MOVING;
							// The lift heads for the first request's pickup floor, or for its
							// destination if it is already there. For example, at floor 2 a
							// request waiting on 5 gives target 5, while one waiting on 2 bound
							// for 7 gives target 7. The target is then clamped to Floor..EndFloor.
							targetFloor = subjectFloor == currentFloor ? requests.First().targetFloor : subjectFloor;
							if (targetFloor > EndFloor) targetFloor = EndFloor;
							if (targetFloor < Floor) targetFloor = Floor;

							Common.Execution.RunSafe(() => Fill(gameUniverse));

							EditorDebug.Log($"Lift start to moving, floor = {currentFloor}, target floor = {targetFloor}, subject floor = {subjectFloor} ...");
						}
						break;
					}
					case StationBlockLiftState.MOVING:
					{
						if (currentFloor == targetFloor)
						{
							Common.Execution.RunSafe(() => Fill(gameUniverse));
							if (state == StationBlockLiftState.MOVING)
							{
								state = StationBlockLiftState.IDLE;
							}
							break;
						}
						do
						{
							// The step direction comes from targetDown, and the new floor is
							// clamped to the lift's floor range.
							currentFloor += targetDown ? 1 : -1;
							if (currentFloor < Floor) currentFloor = Floor;
							if (currentFloor > EndFloor) currentFloor = EndFloor;
							Common.Execution.RunSafe(() => Fill(gameUniverse));
							Common.Execution.RunSafe(() =>
							{
								if (fillingRequests.Count > 0)
								{
									// If no boarded request is bound for the current target, the
									// lift retargets to the first boarded request's destination.
									if (fillingRequests.All(request => request.targetFloor != targetFloor))
									{
										targetFloor = fillingRequests.First().targetFloor;
									}
								}
							});
							if (targetFloor > EndFloor) targetFloor = EndFloor;
							if (targetFloor < Floor) targetFloor = Floor;
							if ((currentFloor == targetFloor)) break;
						} while (state == StationBlockLiftState.MOVING);

						break;
					}
					case StationBlockLiftState.FILLING:
					{
						// The floor is converted into an index into blocks; an index out of range
						// gives a null block.
						var index = currentFloor - Floor;
						var blockInfo = index < 0 || index >= blocks.Count ? null : blocks[index];
						fillTickLeft++;
						summaryFillTickLeft++;
						Common.Execution.RunSafe(() => Fill(gameUniverse));
						if (nowFillingRequests.Count != 0) break;
						// The door stays open while this floor has had at most 6 ticks, the whole
						// stop at most 25, the block exists, and either the view's door flag is
						// set or at most 3 ticks have passed. For example, 4 ticks with the door
						// flag off closes the door.
						if (fillTickLeft <= 6 && summaryFillTickLeft <= 25 &&
						    blockInfo != null && (blockInfo.View.LiftDoor || fillTickLeft <= 3)) break;

						fillTickLeft = 0;
						summaryFillTickLeft = 0;
						CloseDoor(() =>
						{
							// Once the door has closed, the lift goes idle with target -1 if
							// nobody is aboard; otherwise it resumes moving.
							if (fillingRequests.Count == 0)
							{
								state = StationBlockLiftState.IDLE;
								targetFloor = -1;
								return;
							}

							state = StationBlockLiftState.MOVING;
						});
						break;
					}
				}
			}

			/// <summary>
			/// Drops requests whose owner is free. Because the floor test does not depend on the
			/// request, every request is dropped when the current floor has no block. The finally
			/// block resets the lift to idle once all three lists are empty.
			/// </summary>
			private void CleanUp()
			{
				bool Match(StationBlockLiftRequest request)
				{
					if (request.owner.IsFree) return true;
					var index = currentFloor - Floor;
					if ((index >= 0 && index < blocks.Count ? blocks[index] : null) == null) return true;
					return false;
				}

				try
				{
					requests.RemoveAll(Match);
					fillingRequests.RemoveAll(Match);
					nowFillingRequests.RemoveAll(Match);
				}
				finally
				{
					if (requests.Count == 0 && fillingRequests.Count == 0 && nowFillingRequests.Count == 0)
						state = StationBlockLiftState.IDLE;
				}
			}

			/// <summary>
			/// Matches requests by reference to their owner and removes them from all three lists.
			/// </summary>
			public void RemoveRequest(object owner)
			{
				try
				{
					requests.RemoveAll(request => ReferenceEquals(request.owner, owner));
					fillingRequests.RemoveAll(request => ReferenceEquals(request.owner, owner));
					nowFillingRequests.RemoveAll(request => ReferenceEquals(request.owner, owner));
				}
				finally
				{
					if (requests.Count == 0 && fillingRequests.Count == 0 && nowFillingRequests.Count == 0)
						state = StationBlockLiftState.IDLE;
				}
			}

			/// <summary>
			/// Saves the current floor and the block uids in the order of blocks.
			/// </summary>
			public GameSpaceStationData.StationBlockLiftData ToData() =>
				new()
				{
					CurrentFloor = currentFloor,
					BlockUids = blocks.Select(info => info.Uid).ToList()
				};
		}
	}
}
