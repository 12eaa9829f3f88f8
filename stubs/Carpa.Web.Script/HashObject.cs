// Stand-in for the outside library Carpa.Web.Script (no registry serves it): a string-keyed store
// with only the members that the back end calls.
using System;
using System.Collections.Generic;

namespace Carpa.Web.Script
{
    public interface IHashObject
    {
        object this[string key] { get; set; }

        T GetValue<T>(string key, T defaultValue);
    }

    public class HashObject : Dictionary<string, object>, IHashObject
    {
        /// <summary>
        /// The value under key converted to T, or defaultValue where the key is absent or null.
        /// </summary>
        public T GetValue<T>(string key, T defaultValue)
        {
            object value;
            if (!TryGetValue(key, out value) || value == null)
                return defaultValue;
            if (value is T)
                return (T)value;
            return (T)Convert.ChangeType(value, typeof(T));
        }
    }
}
