/*
 * Serializable state of the violator manager: creation date, recorded crimes and the wanted list.
 */
using System.Collections.Generic;

namespace App.Game.Violation
{
  [System.Serializable]
  public class GameViolatorManagerData
  {
    public GameDate CreatedAt;
    public List<GameViolatorCrime> Crimes;
    public List<GameViolatorWanted> ViolatorWanteds;
  }
}
