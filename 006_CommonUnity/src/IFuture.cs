/*
 * Declares an asynchronous result contract: a state, a value or an error, and callback
 * registrations that return the future so calls can be chained.
 */
using System;

namespace Common.Unity
{
  public delegate void FutureCallback<T>(IFuture<T> future);

  public enum FutureState { Pending, Processing, Success, Error}

  public interface IFuture<T>
  {
    FutureState state { get; }
    T value { get; }
    Exception error { get; }
    IFuture<T> OnSuccess(FutureCallback<T> callback);
    IFuture<T> OnError(FutureCallback<T> callback);
    IFuture<T> OnComplete(FutureCallback<T> callback);
  }
}
