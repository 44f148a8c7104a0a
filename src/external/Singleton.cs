/*
 * Lazy per-type singleton: the first getInstance creates a persistent GameObject named after T and
 * adds T to it; later calls return that instance.
 */
using UnityEngine;

namespace external
{
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T s_Instance;

        public static T getInstance()
        {
            if (s_Instance == null)
            {
                GameObject go = new GameObject(typeof(T).Name);
                s_Instance = go.AddComponent<T>();
                DontDestroyOnLoad(go);
            }
            return s_Instance;
        }
    }
}
