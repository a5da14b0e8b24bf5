/*
 * Holds an observable integer progress value for views to bind to.
 */
using Common.UX.View;

namespace Common.UX.ViewModel {
  public class GameProgressViewModel {
    public readonly ViewValue<int> Progress = new ViewValue<int>();
  }
}
