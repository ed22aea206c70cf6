/*
 * Extension helpers for lists and arrays. They shuffle in place with Unity's global random state,
 * a caller's System.Random or a seed. They also join elements into separated strings and log them,
 * remove the first match, count matches and build an order-sensitive hash of a list's contents.
 * The print methods only hand the joined string to Debug.Log, so all formatting rules live in the
 * ToString methods.
 */
using QuateVia;
using System;
using System.Text;
using UnityEngine;
using System.Collections.Generic;

public static class CollectionExtensions
{
    private const string DEFAULT_SEPARATOR = ",";

    /// <summary>
    /// Walks n down from the last index and swaps each slot with a random index at or below it.
    /// Unity's integer Range excludes its upper bound, hence n + 1. For three items, n=2 picks k in
    /// 0..2, then n=1 picks k in 0..1, and the loop stops with one item left.
    /// </summary>
    public static void Shuffle<T>(this IList<T> list)
    {
        int n = list.Count;
        while (n > 1)
        {
            n--;
            int k = UnityEngine.Random.Range(0, n + 1);
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }

    /// <summary>
    /// Same walk as the parameterless overload, but a null random falls back to Unity's global
    /// random, so that order is not repeatable.
    /// </summary>
    public static void Shuffle<T>(this IList<T> list, System.Random random)
    {
        int n = list.Count;
        while (n > 1)
        {
            n--;
            int k;
            if (random != null)
                k = random.Next(n + 1);
            else
                k = UnityEngine.Random.Range(0, n + 1);
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }

    /// <summary>
    /// Builds a fresh System.Random on each call, so the same seed and list length always give the
    /// same order.
    /// </summary>
    public static void Shuffle<T>(this IList<T> list, int seed)
    {
        Shuffle(list, new System.Random(seed));
    }

    public static void PrintList<T>(this IList<T> list, string separator = DEFAULT_SEPARATOR)
    {
        Debug.Log(list.ListToString(separator));
    }

    /// <summary>
    /// A null list yields an empty string. The separator is chosen by index and goes before every
    /// element after the first, so elements that print as empty still keep their separators.
    /// </summary>
    public static string ListToString<T>(this IList<T> list, string separator = DEFAULT_SEPARATOR)
    {
        StringBuilder stringBuilder = new StringBuilder();
        if (list != null)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (i > 0)
                    stringBuilder.Append(separator);

                stringBuilder.Append(list[i]);
            }
        }
        return stringBuilder.ToString();
    }

    public static void PrintArray<T>(this T[] array, string separator = DEFAULT_SEPARATOR)
    {
        Debug.Log(array.ArrToString(separator));
    }

    public static void PrintArrayObject(this Array array, string separator = DEFAULT_SEPARATOR)
    {
        Debug.Log(array.ArrayObjToString(separator));
    }

    public static string ArrayObjToString(this Array array, string separator = DEFAULT_SEPARATOR)
    {
        StringBuilder stringBuilder = new StringBuilder();
        for (int i = 0; i < array.Length; i++)
        {
            if (i > 0)
                stringBuilder.Append(separator);

            stringBuilder.Append(array.GetValue(i));
        }
        return stringBuilder.ToString();
    }

    public static string ArrToString<T>(this T[] array, string separator = DEFAULT_SEPARATOR)
    {
        if (array == null)
            return String.Empty;

        StringBuilder stringBuilder = new StringBuilder();
        for (int i = 0; i < array.Length; i++)
        {
            if (i > 0)
                stringBuilder.Append(separator);

            stringBuilder.Append(array[i]);
        }
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Removes only the first element the comparer matches, and leaves the list unchanged when none
    /// matches.
    /// </summary>
    public static void Remove<T>(this IList<T> list, T target, IEqualityComparer<T> comparator)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (comparator.Equals(list[i], target))
            {
                list.RemoveAt(i);
                return;
            }
        }
    }

    public static int CountHowMany<T>(this IList<T> list, Predicate<T> query)
    {
        int count = 0;
        for (int i = 0; i < list.Count; i++)
        {
            if (query(list[i]))
                count++;
        }
        return count;
    }

    /// <summary>
    /// Each step triples the running value and adds the element's hash, so order matters: [a, b]
    /// and [b, a] usually differ. Null and empty lists both give 17, and overflow wraps unless the
    /// build enables checked arithmetic.
    /// </summary>
    public static int GetHashForContents<T>(this List<T> input)
    {
        int hash = 17; // this setup basically comes from the wikipedia article on implementing a hash function
        if (input != null && input.Count > 0)
            foreach (T item in input)
                hash = (hash << 1) + hash + item.GetHashCode();

        return hash;
    }
}
