using Common.DI;

namespace App.Game.Context {
    /// <summary>
    /// Gives a lambda the type of a handle on an existing T, so Apply calls can be written as
    /// Deps.X.Apply(For&lt;T&gt;.HandleExists(it => ...), fallback).
    /// </summary>
    public static class For<T> {
        public static DependencyExistsApplyHandle<TResult, T> HandleExists<TResult>(DependencyExistsApplyHandle<TResult, T> handle) => handle;
    }
}
