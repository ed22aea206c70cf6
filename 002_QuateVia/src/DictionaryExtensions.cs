/*
 * Copies every entry of otherDict into dict, overwriting the values of keys already present.
 */
using System.Collections.Generic;

public static class DictionaryExtensions
{
    public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> dict, IDictionary<TKey, TValue> otherDict)
    {
        foreach (var pair in otherDict)
            dict[pair.Key] = pair.Value;
    }
}
