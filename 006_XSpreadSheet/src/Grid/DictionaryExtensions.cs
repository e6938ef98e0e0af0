/*
 * Extension helpers for Dictionary and SortedDictionary. GetDefaultedValue does a single
 * TryGetValue lookup and returns the caller's fallback when the key is missing instead of
 * throwing. ApplyValue inserts a new key or overwrites an existing one.
 */
using System.Collections.Generic;

namespace XSpreadSheet.Grid
{
    /// <summary>
    /// Контейнер для расширений словарей
    /// </summary>
    public static class DictionaryExtensions
    {
        public static TValue GetDefaultedValue<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key, TValue defaultValue)
        {
            TValue value;

            if (!dict.TryGetValue(key, out value))
            {
                // A missing key returns defaultValue without adding it, so the dictionary is left
                // unchanged.
                return defaultValue;
            }

            return value;
        }

        public static TValue GetDefaultedValue<TKey, TValue>(this SortedDictionary<TKey, TValue> dict, TKey key, TValue defaultValue)
        {
            TValue value;

            if (!dict.TryGetValue(key, out value))
            {
                return defaultValue;
            }

            return value;
        }

        public static void ApplyValue<TKey, TValue>(this SortedDictionary<TKey, TValue> dict, TKey key, TValue value)
        {
            if (dict.ContainsKey(key)) dict[key] = value;
            else dict.Add(key, value);
        }

    }
}
