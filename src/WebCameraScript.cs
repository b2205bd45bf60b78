/*
 * Controling Real Time Camera class
 */

using System;
using UnityEngine;

public class WebCameraScript : MonoBehaviour
{

    private WebCamTexture webCameraTexture = null;

  
    
#if UNITY_ANDROID
    // Use this for initialization  
    void Start()
    {

        // Checks how many and which cameras are available on the device  
        for (int cameraIndex = 0; cameraIndex < WebCamTexture.devices.Length; cameraIndex++)
        {

            if (WebCamTexture.devices[cameraIndex].isFrontFacing)
            {
                webCameraTexture = new WebCamTexture(WebCamTexture.devices[cameraIndex].name, Screen.width, Screen.height);
            }
        }

        try
        {
            webCameraTexture.Play();
            GetComponent<Renderer>().material.mainTexture = webCameraTexture;
        }
        catch (Exception exception)
        {
            Debug.LogError("Critical error: " + exception.Message);
            GetComponent<Renderer>().material.mainTexture = null;
        }
    }
#endif


}
