using System;
using System.Collections;
using System.IO;
using UnityEngine;

public static class Screenshot
{
    public enum ScreenShotImageType
    {
        JPG,
        PNG,
    }

    /// <summary>
    /// At the end of the frame renders the camera, reads the rect's pixels, encodes them and writes
    /// path; onDone gets the path.
    /// </summary>
    public static IEnumerator ShotVByCamera(Camera camera, Rect rect, string path, Action<string> onDone, ScreenShotImageType type)
    {
        yield return new WaitForEndOfFrame();
        var renderTexture = new RenderTexture((int)rect.width, (int)rect.height, 24);
        camera.targetTexture = renderTexture;
        camera.Render();
        RenderTexture.active = renderTexture;
        var tex = new Texture2D((int)rect.width, (int)rect.height);
        tex.ReadPixels(rect, 0, 0);
        tex.Apply();
        camera.targetTexture = null;
        RenderTexture.active = null;
        UnityEngine.Object.Destroy(renderTexture);
        File.WriteAllBytes(path, type == ScreenShotImageType.PNG ? tex.EncodeToPNG() : tex.EncodeToJPG());
        onDone(path);
    }
}
