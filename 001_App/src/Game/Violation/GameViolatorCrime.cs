/*
 * Record of one detected crime: the violator's seed and visit uid, the date, the station object,
 * block, block uid and floor, and the goal being pursued, which may be null.
 */
using Common.Ext;
using Common.Unity.Ext;
using App.DataTypes;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.DataTypes.Trait;
using App.Game.Visit.Goal;
using App.Game.World;
using App.Game.World.Component;
using UnityEngine;

namespace App.Game.Violation
{
  public class GameViolatorCrime
  {
    public string Uid;
    public uint ViolatorSeed;
    public string ViolatorVisitUid;
    public GameDate Date;
    public StoryStationObject StationObject;
    public StoryStationBlock StationBlock;
    public string StationBlockUid;
    public int StationFloor;
    public AbstractStationGoal Goal;
  }
}
