/*
 * Delegate shape that takes an instance of T and returns a TResult.
 */
namespace Common.DI {
  public delegate TResult DependencyExistsApplyHandle<TResult, T>(T instance);
}
