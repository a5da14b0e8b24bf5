/*
 * Delegate shape that takes an instance of T and returns nothing.
 */
namespace Common.DI {
  public delegate void DependencyExistsHandle<T>(T instance);
}
