using System.Collections.Generic;

namespace SolmeNex.Core
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// The stored value of key, or defaultValue when the key is missing. Takes any dictionary,
        /// so where XSpreadSheet.Grid is imported as well its Dictionary overload is the closer one.
        /// </summary>
        public static TValue GetDefaultedValue<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key, TValue defaultValue)
        {
            TValue value;
            return dict.TryGetValue(key, out value) ? value : defaultValue;
        }

        /// <summary>Adds the key or replaces its value.</summary>
        public static void SetKeyValue<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key, TValue value)
        {
            dict[key] = value;
        }
    }
}
