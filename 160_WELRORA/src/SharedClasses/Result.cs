/*
 * A success-or-error value. IsOk alone decides which case applies, and ErrWithResult carries both
 * a value and an error while still counting as failure.
 */
using System;

namespace WELRORA.SharedClasses
{
    public readonly struct Result<T, E>
    {
        private readonly bool _success;
        public readonly T Value;
        public readonly E Error;
        private Result(T v, E e, bool success)
        {
            Value = v; Error = e; _success = success;
        }
        public bool IsOk => _success;

        public static Result<T, E> Ok(T v) => new Result<T, E>(v, default, true);
        public static Result<T, E> Err(E e) => new Result<T, E>(default, e, false);

        public static Result<T, E> ErrWithResult(T v, E e) => new Result<T, E>(v, e, false);

        /// <summary>
        /// Lets a plain T be returned where a Result is expected, always as success.
        /// </summary>
        public static implicit operator Result<T, E>(T v) => new Result<T, E>(v, default, true);
        public static implicit operator Result<T, E>(E e) => new Result<T, E>(default, e, false);

        /// <summary>
        /// Dispatches on the success flag only, so an ErrWithResult goes to failure and its Value
        /// is not passed on.
        /// </summary>
        public R Match<R>(Func<T, R> success, Func<E, R> failure) => _success ? success(Value) : failure(Error);
    }
}
