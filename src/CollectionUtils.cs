using System.Collections.Generic;
using UnityEngine;
using Bellalin;

public class CollectionUtils {

    /// <summary>
    /// Each slot swaps with a random slot from itself to the end, which gives a uniform shuffle.
    /// </summary>
    public static void ShuffleList<T>(List<T> aList) {
        for (int i = 0; i < aList.Count; i++) {
            T temp = aList[i];
            int randomIndex = Random.Range(i, aList.Count);
            aList[i] = aList[randomIndex];
            aList[randomIndex] = temp;
        }
    }


    /**** Remove Swap ****/

    /**
     * Really rips through entities, as there is no need to shift back. Just:
     * take the last element, and assign it to the given index, then remove the
     * last element.
     * 
     * You don't need to worry about captured variables from, say, the List.ForEach
     * method, since the element won't be moved to a lower index anyways.
     */
    public static void RemoveSwapInList<T>(List<T> aList, int anIndex) {
        aList[anIndex] = aList[aList.Count - 1];
        aList.RemoveAt(aList.Count - 1);
    }

    public static bool RemoveSwapInList<T>(List<T> aList, T anElement) {
        int index = aList.IndexOf(anElement);
        // Not found: the list stays as it is and the method returns false.
        if (index < 0) {
            return false;
        }

        RemoveSwapInList(aList, index);
        return true;
    }
}
