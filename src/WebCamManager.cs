/*
 * Wraps one lazily created, shared WebCamTexture. The OpenCamera coroutine asks for webcam
 * permission, picks a device by facing, starts it and passes it to the callback. Play, Pause, Stop
 * and the getters act on that same texture and do nothing while none exists.
 */
using UnityEngine;
using System.Collections;
using System;

public class WebCamManager
{
    private WebCamTexture webCameraTexture;
    private static WebCamManager _instance;
    private WebCamManager() { }

    public static WebCamManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new WebCamManager();
            }

            return _instance;
        }
    }

    public IEnumerator OpenCamera(Action<WebCamTexture> onFinish, bool isBack = true)
    {
        yield return Application.RequestUserAuthorization(UserAuthorization.WebCam);
        // If permission is refused, the coroutine ends here: the old texture is left as it was and
        // onFinish is not called.
        if (Application.HasUserAuthorization(UserAuthorization.WebCam))
        {
            // A texture left from a previous call is stopped and dropped, so that only a camera of
            // the asked facing is played.
            if (webCameraTexture)
                webCameraTexture.Stop();
            webCameraTexture = null;
            //스마트폰 환경을 위해 전면 후면 선택 
            for (int cameraIndex = 0; cameraIndex < WebCamTexture.devices.Length; cameraIndex++)
            {
                var webCameraDevice = WebCamTexture.devices[cameraIndex];

                // With isBack true, only devices that are not front-facing match. Every match
                // replaces the last one, so the last match wins: for devices [back A, front B,
                // back C], C is used.
                if (webCameraDevice.isFrontFacing != isBack)
                {
                    string cameraName = WebCamTexture.devices[cameraIndex].name;
                    // Stops the earlier match before replacing it.
                    if (webCameraTexture)
                        webCameraTexture.Stop();
                    // The screen size is only requested. The device may deliver another
                    // resolution.
                    webCameraTexture = new WebCamTexture(cameraName)
                    { requestedWidth = Screen.width, requestedHeight = Screen.height};
                }
            }

            if (webCameraTexture)
            {
                webCameraTexture.Play();
                onFinish(webCameraTexture);
            }
            else
            {
                // onFinish is not called here, and Texture stays null.
                Debug.LogError("No what you need camera found");
            }
        }
    }
    public void Play()
    {
        if (webCameraTexture)
            webCameraTexture.Play();
    }
    public void Pause()
    {
        if (webCameraTexture)
            webCameraTexture.Pause();
    }
    public void Stop()
    {
        if (webCameraTexture)
            webCameraTexture.Stop();
    }


    //Getters
    public WebCamTexture Texture
    {
        get { return webCameraTexture; }
    }

    public bool IsPlaying
    {
        get { return webCameraTexture && webCameraTexture.isPlaying; }
    }
}
