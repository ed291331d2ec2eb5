/*
 * Base for ScriptableObject singletons: Instance searches loaded assets of type T, caches the
 * first found, returns null if none, and searches again once the cached object is destroyed.
 */
using System.Linq;
using UnityEngine;

public abstract class SingletonScriptableObject<T> : ScriptableObject where T : ScriptableObject
{
    //Singleton implementation
    private static T _instance;
    public static T Instance
    {
        get
        {
            if (!_instance)
            {
                _instance = Resources.FindObjectsOfTypeAll<T>().FirstOrDefault();
            }
            return _instance;
        }
    }
}
