using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Downloads images over HTTP in a coroutine.
/// </summary>
public class Downloader : Pelrivo.Singleton<Downloader>
{
    Downloader()
    {
    }

    /// <summary>
    /// With isRetry a failed download is tried again, up to retryMax more times; onError gets the
    /// last error.
    /// </summary>
    public void GetData(string url, Action<Texture2D> onSucc, Action<string> onError, bool isRetry = false, int retryMax = 10)
    {
        Pelrivo.CoroutineManager.Instance.DoAction(Download(url, onSucc, onError, isRetry ? retryMax : 0));
    }

    IEnumerator Download(string url, Action<Texture2D> onSucc, Action<string> onError, int retries)
    {
        for (int i = 0; ; i++)
        {
            var www = new WWW(url);
            yield return www;
            if (string.IsNullOrEmpty(www.error))
            {
                onSucc(www.texture);
                yield break;
            }
            UnityLogManager.Logger.Log("download " + url + " failed: " + www.error);
            if (i >= retries)
            {
                onError(www.error);
                yield break;
            }
        }
    }
}
