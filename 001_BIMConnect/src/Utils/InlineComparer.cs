using System;
using System.Collections.Generic;

namespace BIMConnect.Utils
{
    /// <summary>
    /// An equality comparer made of two functions, for Distinct and the like. The hash function
    /// must give equal codes to items the equality function matches; a constant hash makes every
    /// pair go through the equality function.
    /// </summary>
    public class InlineComparer<T> : IEqualityComparer<T>
    {
        private readonly Func<T, T, bool> _equals;
        private readonly Func<T, int> _hash;

        public InlineComparer(Func<T, T, bool> equals, Func<T, int> hash)
        {
            _equals = equals ?? throw new ArgumentNullException("equals");
            _hash = hash ?? throw new ArgumentNullException("hash");
        }

        public bool Equals(T x, T y)
        {
            // Two nulls are equal; one null with a non-null item is not.
            if (x == null || y == null)
                return x == null && y == null;
            return _equals(x, y);
        }

        public int GetHashCode(T obj)
        {
            return obj == null ? 0 : _hash(obj);
        }
    }
}
