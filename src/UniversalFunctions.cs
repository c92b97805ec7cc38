using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class UniversalFunctions
{
    /// <summary>
    /// Every MonoBehaviour in the loaded scenes that implements T; inactive ones too when asked.
    /// </summary>
    public static List<T> FindInterface<T>(bool includeInactive)
    {
        return Object.FindObjectsOfType<MonoBehaviour>(includeInactive).OfType<T>().ToList();
    }
}
