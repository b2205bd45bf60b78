/*
 * Lets objects that are not MonoBehaviours run coroutines. DoAction creates a Runner object that
 * survives scene loads on first use, or again after it has been destroyed, and starts each routine
 * on it. Clear stops all of them but keeps the object.
 */
using System.Collections;
using UnityEngine;

namespace Pelrivo
{
    /// <summary>
    /// Runs coroutines for plain classes on a persistent object.
    /// </summary>
    public class CoroutineManager : Singleton<CoroutineManager>
    {
        class Runner : MonoBehaviour
        {
        }

        Runner runner;

        CoroutineManager()
        {
        }

        public void DoAction(IEnumerator routine)
        {
            if (!runner)
            {
                var obj = new GameObject("CoroutineManager");
                Object.DontDestroyOnLoad(obj);
                runner = obj.AddComponent<Runner>();
            }
            runner.StartCoroutine(routine);
        }

        public override void Clear()
        {
            if (runner)
            {
                runner.StopAllCoroutines();
            }
        }
    }
}
