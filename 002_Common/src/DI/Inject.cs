using System;

namespace Common.DI {
  /// <summary>
  /// A field that resolves T on each use: through its getter or holder when given one, else through
  /// Dependency. Left unassigned (or assigned null) it is ready to use.
  /// </summary>
  public readonly struct Inject<T> {
    private readonly InjectHolder<T> holder;
    private readonly Func<T> getter;

    public Inject(Func<T> getter) {
      this.getter = getter;
      holder = null;
    }

    public Inject(InjectHolder<T> holder) {
      this.holder = holder;
      getter = null;
    }

    /// <summary>
    /// Default when there is none.
    /// </summary>
    public T Get => Try(out var instance) ? instance : default;
    public T Value => Get;
    public bool Exists => Try(out _);

    public bool Try(out T instance) {
      if (getter != null) {
        instance = getter();
        return Dependency.IsAlive(instance);
      }
      if (holder != null) return holder.Try(out instance);
      return Dependency.TryGet(out instance);
    }

    /// <summary>
    /// Runs only when the instance exists now.
    /// </summary>
    public void OnExists(DependencyExistsHandle<T> handle) {
      if (Try(out var instance)) handle(instance);
    }

    public TResult Resolve<TResult>(DependencyExistsApplyHandle<TResult, T> handle) =>
      Try(out var instance) ? handle(instance) : default;

    public static implicit operator bool(Inject<T> inject) => inject.Exists;

    public static implicit operator Inject<T>(InjectHolder<T> holder) => new Inject<T>(holder);
  }
}
