/*
 * Exposes the StationInterestPoint that an object owns.
 */
namespace App.Game.Station
{
    public interface IStationInterestPointOwner
    {
        public StationInterestPoint InterestPoint { get; }
    }
}
