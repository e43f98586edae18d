/*
 * Hands out shared static lists and arrays so callers can reuse one buffer instead of making their
 * own. Each list getter clears and returns the same instance, so a caller must finish with it
 * before anything else grabs it. The two arrays come back as they are, still holding earlier
 * contents.
 */
using UnityEngine;
using System.Collections.Generic;
using Bellalin;

public class GenericCache {
    static List<string> StringList = new List<string>(100);
    static List<Transform> TransformList = new List<Transform>(100);
    static List<GameObject> GameObjectList = new List<GameObject>(100);
    static RaycastHit[] RaycastHitArray = new RaycastHit[20];
    static Collider[] ColliderArray = new Collider[50];

    public static List<string> GrabStringList() {
        StringList.Clear();
        return StringList;
    }

    public static List<Transform> GrabTransformList() {
        TransformList.Clear();
        return TransformList;
    }

    public static List<GameObject> GrabGameObjectList() {
        GameObjectList.Clear();
        return GameObjectList;
    }

    public static RaycastHit[] GrabRaycastHitArray() {
        return RaycastHitArray;
    }

    public static Collider[] GrabColliderArray() {
        return ColliderArray;
    }

}
