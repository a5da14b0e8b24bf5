/*
 * Contract for a future: a state, a value or an error, plus success, error and completion
 * callbacks that each return the future.
 */
using System;

namespace Common
{
	public delegate void FutureCallback<T>(IFuture<T> future);

	public interface IFuture<T>
	{
		FutureState state { get; }
		T value { get; }
		Exception error { get; }
        IFuture<T> OnSuccess(FutureCallback<T> callback);
        IFuture<T> OnError(FutureCallback<T> callback);
		IFuture<T> OnComplete(FutureCallback<T> callback);
	}

	public enum FutureState
	{
		Pending,
		Processing,
		Success,
		Error
	}
}
