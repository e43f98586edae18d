using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Random picks used by the game, all drawn from UnityEngine.Random.
/// </summary>
public static class Randomize
{
    // An integer from min (included) to max (excluded).
    public static int Range(int min, int max)
    {
        return Random.Range(min, max);
    }

    // A duration in seconds between min and max.
    public static float Duration(float min, float max)
    {
        return Random.Range(min, max);
    }

    // An index into a collection of count elements.
    public static int Index(int count)
    {
        return Random.Range(0, count);
    }

    // 1 or -1, with even odds.
    public static int Sign()
    {
        return Random.Range(0, 2) == 0 ? -1 : 1;
    }

    // A random element, or the default value when the list is empty.
    public static T ElementInList<T>(List<T> aList)
    {
        if (aList == null || aList.Count == 0)
        {
            return default(T);
        }
        return aList[Index(aList.Count)];
    }

    public static T ElementInArray<T>(T[] anArray)
    {
        if (anArray == null || anArray.Length == 0)
        {
            return default(T);
        }
        return anArray[Index(anArray.Length)];
    }
}
