/*
 * Flight categories: charter, regular, transit or cargo.
 */
namespace App.Game.Flight
{
   public enum GameFlightKind
    {
        CHARTER,
        REGULAR,
        TRANSIT,
        CARGO
    }
}
