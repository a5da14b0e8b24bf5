/*
 * Lets the inspector-visit incident spawn only while the space station screen is shown and the
 * cabin comparison counters show repeated invalid results with almost no failures or successes.
 */
using App.Systems;
using Common;

namespace App.Game.Incident.Impl.Support {
  [GameIncidentInfo("InspectorVisitWhenManyIncorrectsInCabin")]
  public class InspectorVisitWhenManyIncorrectsInCabinIncidentImpl : AbstractIncidentImpl {
    public InspectorVisitWhenManyIncorrectsInCabinIncidentImpl(GameIncident incident) : base(incident) { }
    public override bool CanSpawn(App.DataTypes.Incident.IncidentSpawnerSpec spawner) {
      if (Deps.Universe && SingletonPerScene<Navigator>.Exists && SingletonPerScene<Navigator>.Current.CurrentScreen.Name == "space_station") {
        var executeInvalidCount = Deps.Universe.Get.Stats.GetCounter(GameStatCounter.CABIN_CATCH_COMPARE_INVALID);
        var executeFailedCount = Deps.Universe.Get.Stats.GetCounter(GameStatCounter.CABIN_CATCH_COMPARE_FAILED);
        var executeSuccessCount = Deps.Universe.Get.Stats.GetCounter(GameStatCounter.CABIN_CATCH_COMPARE_SUCCESS);
        // For example, 3 invalid, 1 failed and 0 successful spawn the incident; a second failure
        // or a second success blocks it while those counts stand.
        if (executeInvalidCount >= 3 && executeFailedCount <= 1 && executeSuccessCount <= 1) {
          return true;
        }
      }

      return false;
    }
  }
}
