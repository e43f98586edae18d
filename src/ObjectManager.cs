using UnityEngine;

/// <summary>
/// The one place where the game creates and destroys objects at run time.
/// </summary>
public static class ObjectManager
{
    // Position and rotation are in world space; a null parent puts the copy at the root.
    public static T Instantiate<T>(T aPrefab, Transform aParent, Vector3 aPosition, Quaternion aRotation) where T : Component
    {
        return Object.Instantiate<T>(aPrefab, aPosition, aRotation, aParent);
    }

    public static GameObject Instantiate(GameObject aPrefab, Transform aParent, Vector3 aPosition, Quaternion aRotation)
    {
        return Object.Instantiate<GameObject>(aPrefab, aPosition, aRotation, aParent);
    }

    // The copy keeps the prefab's local position, rotation and scale under the parent.
    public static T Instantiate<T>(T aPrefab, Transform aParent) where T : Component
    {
        return Object.Instantiate<T>(aPrefab, aParent);
    }

    public static void Destroy(GameObject anObject)
    {
        if (anObject != null)
        {
            Object.Destroy(anObject);
        }
    }

    // Destroying a component through here removes its whole object.
    public static void Destroy(Component aComponent)
    {
        if (aComponent != null)
        {
            Object.Destroy(aComponent.gameObject);
        }
    }

    public static void DestroyWithDelay(GameObject anObject, float delaySeconds)
    {
        if (anObject != null)
        {
            Object.Destroy(anObject, delaySeconds);
        }
    }
}
