/*
 * Receives string messages and forwards each one to SceneManager.Instance or to the
 * ShaderFilterManager and PlatformWrapper singletons, logging some of them first. Most methods
 * ignore the message or pass it straight through, while SetBaseImage and AddSubImage split it on
 * commas into two fields.
 */
using UnityEngine;

using UnityEngine.SceneManagement;
using Pelrivo;
/// <summary>
/// Common api.app->unity 
/// </summary>
public class CommonApi:MessageReceiver<CommonApi>
{
    /// <summary>
    /// 初始化装饰品3D场景
    /// </summary>
    /// <param name="msg"></param>
    public void InitUnityScene(string msg)
    {
        UnityLogManager.Logger.Log("RECEIVED INIT UNITY:" + msg);
        SceneManager.Instance.InitUnityScene(msg);
    }

    public void HideUnityScene(string msg)
    { 
        // The message argument is unused here, as in ShowUnityScene and SaveImageLayer.
        SceneManager.Instance.HideUnityScene();
    }

    public void ShowUnityScene(string msg)
    { 
        SceneManager.Instance.ShowUnityScene();
    }

    public void ClearUnityScene(string msg)
    { 
        UnityLogManager.Logger.Log(msg);
        SceneManager.Instance.ClearAll();
    }

    public void ClearUnitySceneWithoutReloadLevel(string msg)
    {
        UnityLogManager.Logger.Log(msg);
        SceneManager.Instance.ClearAllWithOutReloadLevel();
    }

    public void LoadPhoto(string msg)
    {
        UnityLogManager.Logger.Log("LoadPhoto:" + msg);
        SceneManager.Instance.LoadPhoto(msg);
    }

    public void SetBaseImage(string msg)
    { 
        UnityLogManager.Logger.Log ("SetBaseImage:" + msg);
        // The message is "root,url": pic_root is set before SetBaseImage runs, only the first two
        // fields are read, and a message with fewer than two fields throws.
        string[] arr = msg.Split(',');
        string pic_root = arr[0];
        string url = arr[1];
        SceneManager.Instance.Photo.pic_root = pic_root;
        SceneManager.Instance.SetBaseImage(url);
    }

    public void AddSubImage(string msg)
    { 
        string[] arr = msg.Split(',');
        // The message is "id,url": for "3,x" the id is 3 and the url is x, and a non-integer id
        // makes int.Parse throw.
        int id = int.Parse(arr[0]);
        string url= arr[1];
        SceneManager.Instance.AddSubImage(id, url);
    }
    public void SaveImageLayer(string msg)
    {
        SceneManager.Instance.SaveImageLayer ();
    }

    /// <summary>
    /// 切换特效
    /// </summary>
    /// <param name="filterId"></param>
    public void SwitchShaderFilter(string filterId)
    {
        SceneManager.Instance.SwitchShaderFilter(filterId);
    }

    /// <summary>
    /// 特效切换tween动画
    /// </summary>
    /// <param name="ratio"></param>
    public void TweenFilter(string ratio)
    { 
        // ratio is parsed with a dot as the decimal separator, whatever the device's culture.
        Pelrivo.Singleton<ShaderFilterManager>.Instance.TweenEffect (float.Parse(ratio, System.Globalization.CultureInfo.InvariantCulture));
    }

    public void GetFilterInfo(string msg)
    {
        // The message is ignored, and the reply carries the literal "1" followed by the current
        // shader's id and the current tween ratio.
        Pelrivo.Singleton<PlatformWrapper>.Instance.CallSendOnSelectDecal ("1", Pelrivo.Singleton<ShaderFilterManager>.Instance.currentShader.id, Pelrivo.Singleton<ShaderFilterManager>.Instance.currentRatio);
    }
}
