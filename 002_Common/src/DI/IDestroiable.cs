namespace Common.DI {
  /// <summary>
  /// Told when it leaves the container: unbound, replaced by another instance, or its scene unloaded.
  /// </summary>
  public interface IDestroiable {
    void OnDestroyInstance();
  }
}
