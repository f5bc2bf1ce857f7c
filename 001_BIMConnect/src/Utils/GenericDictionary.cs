/*
 * Stores one object per Type key. Add ignores a null key or value, and throws on a duplicate key
 * as Dictionary.Add does. GetValue returns a new T when the key is null, absent, or maps to an
 * object that is not a T.
 */
using System;
using System.Collections.Generic;

namespace BIMConnect.Utils
{
    public class GenericDictionary
    {
        private Dictionary<Type, Object> _dict = new Dictionary<Type, Object>();

        public void Add<T>(Type key, T value) where T : class
        {
            if (key != null && value != null)
            {
                _dict.Add(key, value);
            }
        }

        /// <summary>
        /// Callers cannot tell a stored value from a missing one by the result; ContainsKey answers
        /// that.
        /// </summary>
        public T GetValue<T>(Type key) where T : class, new()
        {
            if (key == null)
            {
                return new T();
            }

            Object val = null;
            if (_dict.TryGetValue(key, out val) && val is T)
            {
                return val as T;
            }

            return new T();
        }
        public bool ContainsKey(Type key)
        {
            if (key == null)
                return false;
            return _dict.ContainsKey(key);
        }

        public void Clear()
        {
            _dict.Clear();
        }
    }
}
