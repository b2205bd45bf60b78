/*
 * Exports the current photo as image files. RenderPhoto derives the frame count from the longest
 * decal sequence, fills in the document's result and sequence paths, builds temporary cameras and
 * queues screenshot coroutines on the shared CoroutineManager. RenderPhotoProcess then captures
 * the decal frames at a fixed interval and runs the after callback once all of them are queued.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Pelrivo;
using UnityEngine;

public class SequencePhoto : MonoBehaviour
{
    /// <summary>
    /// 按照（桌面）分辨率作图
    /// </summary>
    public static void RenderPhoto(PhotoLayer photo, int frameCount, Action before = null, Action after = null)
    {
        float totalDuration = 0;
        for (int i = 0; i < photo.layers.Count; i++)
        {
            PhotoSubLayer subLayer = photo.layers[i];
            // Every layer must have a DecalScript, because it is read without a null check, and
            // only decals with a sequence count toward the duration.
            if (subLayer.DecalScript.decalInfo != null && subLayer.DecalScript.decalInfo.sequence != null &&  subLayer.DecalScript.decalInfo.sequence.duration > totalDuration)
            {
                totalDuration = subLayer.DecalScript.decalInfo.sequence.duration;
            }
        }

        // A 2 s longest sequence with 5 frames gives frames 0.4 s apart, named 0.png to 4.png.
        // With no sequence the interval is 0 and one still frame is taken.
        float interval = totalDuration / frameCount;
        //桌面不固定，帧数必须为1
        if (interval == 0)
        {
            frameCount = 1;
        }
        //桌面资源
        var path = Singleton<PhotoManager>.Instance.GetPhotoPath(photo.pic_root);
        photo.result_path = new string[] { path + "/base_filter.png", path + "/base_filter_decal.png" };
        List<string> sequencePaths = new List<string>();
        for (int i = 0; i < frameCount; i++)
        {
            sequencePaths.Add(path + "/" + i + ".png");
        }
        photo.sequence_path = sequencePaths.ToArray();


        if (before != null)
        {
            before();
        }
        //作底图
        Camera mainCam = Camera.allCameras.First();

        //作特效
        Camera decalCamera = Instantiate(mainCam);
        // This copy of the main camera sees only layer 8 and renders before the main camera
        // because of depth -1.
        decalCamera.cullingMask = 1 << 8;
        decalCamera.depth = -1;
      
        //作想要的底图
        Camera basePhotoCamera = Instantiate(mainCam);
        // This copy sees only layer 9, where only the base clone is placed. Camera and clone are
        // both moved 1000 units along their own x, so the capture happens away from the visible
        // scene.
        basePhotoCamera.cullingMask = 1 << 9;
        basePhotoCamera.depth = -2;

        basePhotoCamera.transform.Translate(-1000,0,0);

        GameObject baseClone = Instantiate(SceneManager.Instance.BasePhoto);
        baseClone.transform.parent = null;
        baseClone.transform.Translate(-1000, 0, 0);
        // The clone sits outside the scaled canvas, so its pixel-sized scale is multiplied by
        // scaleRatio to match the on-screen size.
        baseClone.transform.localScale*=SceneManager.Instance.scaleRatio;
        baseClone.layer = 9;

        Singleton<CoroutineManager>.Instance.DoAction(Screenshot.ShotVByCamera(basePhotoCamera, new Rect(0, 0, Screen.width, Screen.height), path + "/base_filter.png", (t) =>
        {
            // The base camera and clone exist only for this capture and are destroyed when it
            // completes.
            Destroy(baseClone.gameObject);
            Destroy(basePhotoCamera.gameObject);

        }, Screenshot.ScreenShotImageType.PNG));
        // The second result file comes from the main camera itself, so it holds the scene as
        // currently shown.
        Singleton<CoroutineManager>.Instance.DoAction(Screenshot.ShotVByCamera(mainCam, new Rect(0, 0, Screen.width, Screen.height), path + "/base_filter_decal.png", (t) =>
        {
            
        }, Screenshot.ScreenShotImageType.PNG));


        // Added after the caller's callback, so the decal camera is destroyed once that callback
        // has run; a null after becomes just this action.
        after += () => { Destroy(decalCamera.gameObject); };
        Singleton<CoroutineManager>.Instance.DoAction(RenderPhotoProcess(frameCount, interval, decalCamera, path, after));
    }


    static IEnumerator RenderPhotoProcess(int frameCount, float interval, Camera camera, string path, Action after = null)
    {
        for (int i = 0; i < frameCount; i++)
        {
            // Copies the loop variable for the log callback, which may run after i has moved on.
            int index = i;
            Singleton<CoroutineManager>.Instance.DoAction(
                Screenshot.ShotVByCamera(camera, new Rect(0, 0, Screen.width, Screen.height), path + "/" + i + ".png", (t) =>
                 {
                     UnityLogManager.Logger.Log(path + "/" + index + ".png");
                 },Screenshot.ScreenShotImageType.PNG)
                );
            yield return new WaitForSeconds(interval);
        }
        if (after != null)
        {
            after();
        }
    }
}
