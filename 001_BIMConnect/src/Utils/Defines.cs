/*
 * Runs a delegate so that any exception yields default(T) instead of propagating. The second
 * overload also calls a failure callback.
 */
using System;

namespace BIMConnect.Utils
{

    public static class Defines
    {
        public static T TryCatch<T>(Func<T> function)
        {
            try
            {
                return function();
            }
            catch (Exception)
            {
            }
            return default(T);
        }

        public static T TryCatch<T, R>(Func<T> function, Func<R> exception)
        {
            try
            {
                return function();
            }
            catch (Exception)
            {
                // The callback's R result is thrown away, and an exception it raises is not caught
                // here.
                exception();
            }
            return default(T);
        }
    }
}
