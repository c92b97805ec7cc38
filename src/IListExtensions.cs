/*
 * Extension methods for IList: an in-place random shuffle, an element swap and an index range
 * check.
 */
using System.Collections.Generic;
using UnityEngine;

public static class IListExtensions
{
    public static void Shuffle<T>(this IList<T> ts)
    {
        var count = ts.Count;
        var last = count - 1;
        // In-place Fisher–Yates shuffle: Random.Range(int, int) excludes its max, so r falls in
        // [i, count-1]. The loop stops before the last slot, which could only swap with itself,
        // and does nothing on empty or one-item lists.
        for (var i = 0; i < last; ++i)
        {
            var r = Random.Range(i, count);
            var tmp = ts[i];
            ts[i] = ts[r];
            ts[r] = tmp;
        }
    }
    public static void Swap<T>(this IList<T> list, int indexA, int indexB) 
    {
        T tmp = list[indexA];
        list[indexA] = list[indexB];
        list[indexB] = tmp;
    }
    public static bool IsInsideArrayBounds<T>(this IList<T> array, int valueToCheck) 
    {
        // True only for indices 0 through Count-1.
        if (valueToCheck > -1 && valueToCheck < array.Count)
        {
            return true;
        }
        return false;
    }

}
