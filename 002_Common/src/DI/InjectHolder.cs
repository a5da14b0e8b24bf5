namespace Common.DI {
  /// <summary>
  /// A shared handle on the instance of T that Dependency finds. Unlike Dependency.OnExists, OnExists here
  /// runs only when the instance exists now: nothing is kept for later.
  /// </summary>
  public class InjectHolder<T> {
    /// <summary>
    /// Default when there is none.
    /// </summary>
    public T Get => Dependency.Get<T>();
    public T GetOrDefault => Dependency.GetOrDefault<T>();
    public bool Exists => Dependency.Exists<T>();

    public bool Try(out T instance) => Dependency.TryGet(out instance);

    public void OnExists(DependencyExistsHandle<T> handle) => OnExists<T>(handle);

    /// <summary>
    /// Runs when the instance exists and is a TInstance.
    /// </summary>
    public void OnExists<TInstance>(DependencyExistsHandle<TInstance> handle) where TInstance : T {
      if (Try(out var instance) && instance is TInstance typed) handle(typed);
    }

    public void OnExistsApply(DependencyExistsHandle<T> handle) => OnExists(handle);

    public TResult Apply<TResult>(DependencyExistsApplyHandle<TResult, T> handle, TResult defaultValue = default) =>
      Try(out var instance) ? handle(instance) : defaultValue;

    public TResult Resolve<TResult>(DependencyExistsApplyHandle<TResult, T> handle) => Apply(handle);

    public static implicit operator bool(InjectHolder<T> holder) => holder is not null && holder.Exists;
  }
}
