using System;
using System.Diagnostics.CodeAnalysis;

namespace Velletra.Base.Core
{
	// Error Union/Error Monad
	// ie. better exceptions (value here known as "ok" when it is not a failure)
	// Success is the default type (first type) to avoid "not assigned" errors when requiring construction
	// Casting to your type of choice is endorsed, though does fail if the success types match
	// ok/fail both available as constructors off the class, or can just use the raw objects themselves
	public readonly struct Result<T, E>
	{
		/// <summary>
		/// default(Result) has _success false and a default Error, so an unset value counts as a
		/// failure.
		/// </summary>
		readonly bool _success;
		public readonly T Value;
		public readonly E Error;

		// Should always produce one
		Result(T v, E e, bool success)
		{
			Value = v;
			Error = e;
			_success = success;
		}

		// True when this holds a value rather than an error
		public bool IsOk => _success;

		// Cheap constructors for the two union cases; can use even if T or E is a primitive
		public static Result<T, E> Ok(T v)
		{
			return new Result<T, E>(v, default(E), true);
		}

		public static Result<T, E> Err(E e)
		{
			return new Result<T, E>(default(T), e, false);
		}

		// Implicit casts also permitted
		public static implicit operator Result<T, E>(T v)
		{
			return new Result<T, E>(v, default(E), true);
		}

		/// <summary>
		/// If T and E are the same type, both implicit operators apply and the cast is ambiguous.
		/// </summary>
		public static implicit operator Result<T, E>(E e)
		{
			return new Result<T, E>(default(T), e, false);
		}

		// Return value: what the chosen function produced
		public R Match<R>(Func<T, R> success, Func<E, R> failure)
		{
			// Exactly one of the two functions is called, chosen by the success flag.
			if (!_success)
				return failure(Error);
			return success(Value);
		}
	}
}
