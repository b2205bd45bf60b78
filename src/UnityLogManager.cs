/*
 * Logger writes through Debug.Log only while IsEnable is true, and it starts false. A tag, when
 * given, is put in brackets before the message, and the level is ignored.
 */
using UnityEngine;

public class UnityLogManager
{
    public enum Loglevels
    {
        All,
    }

    public static class Logger
    {
        public static bool IsEnable;

        public static void Log(string msg, string tag = null, Loglevels level = Loglevels.All)
        {
            if (IsEnable)
            {
                Debug.Log(tag == null ? msg : "[" + tag + "] " + msg);
            }
        }
    }
}
