/*
 * Destroys every child object of a transform, leaving the parent itself.
 */
using UnityEngine;

public static class UnityHelper
{
    public static void DestroyAllChildren(Transform parent)
    {
        foreach (Transform child in parent)
        {
            Object.Destroy(child.gameObject);
        }
    }
}
