using UnityEngine;

namespace Pelrivo
{
    /// <summary>
    /// The object named after T that the app's messages reach; it survives scene loads.
    /// </summary>
    public class MessageReceiver<T> : MonoBehaviour where T : MessageReceiver<T>
    {
        public static T Instance;

        public static void Initialize()
        {
            if (Instance)
            {
                return;
            }
            var obj = new GameObject(typeof(T).Name);
            Instance = obj.AddComponent<T>();
            DontDestroyOnLoad(obj);
        }
    }
}
