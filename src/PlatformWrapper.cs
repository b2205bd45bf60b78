/*
 * Forwards scene events to the Android app by calling the Java method of the same name on
 * UnityPlayer's current activity, passing the arguments in order. Call disposes the UnityPlayer
 * class handle after every call.
 */
using UnityEngine;

/// <summary>
/// Calls from the scene to the phone app, through its current activity.
/// </summary>
public class PlatformWrapper : Pelrivo.Singleton<PlatformWrapper>
{
    PlatformWrapper()
    {
    }

    void Call(string method, params object[] args)
    {
        using (var player = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            player.GetStatic<AndroidJavaObject>("currentActivity").Call(method, args);
        }
    }

    public void EngineInitializedCallback()
    {
        Call("EngineInitializedCallback");
    }

    public void SendError(string msg)
    {
        Call("SendError", msg);
    }

    public void SendResult(string json)
    {
        Call("SendResult", json);
    }

    public void CallSendOnSelectDecal(string type, string id, float ratio)
    {
        Call("CallSendOnSelectDecal", type, id, ratio);
    }
}
