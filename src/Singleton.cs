using System;

namespace Pelrivo
{
    /// <summary>
    /// One instance per type, made on first use through the type's private constructor.
    /// </summary>
    public class Singleton<T> where T : Singleton<T>
    {
        static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = (T)Activator.CreateInstance(typeof(T), true);
                }
                return instance;
            }
        }

        public virtual void Clear()
        {
        }
    }
}
