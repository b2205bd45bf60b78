/*
 * Controls the editing scene: it sizes the canvas to the screen, holds the current PhotoLayer
 * document, and offers entry points that load photos, set the base image, add decals, switch
 * filters, reorder layer depth and export renders. Start runs after construction, sets Instance
 * and then runs the engine-initialized callbacks, so anything reached through Instance needs Start
 * to have run. LoadPhoto replaces Photo wholesale, so SetCallback runs again after each
 * replacement to keep the depth buttons tied to the current document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelrivo;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public class SceneManager : MonoBehaviour
{
    /// <summary>
    /// ExecuteActions runs these callback lists in list order.
    /// </summary>
    public List<Action> OnEngineInitialized;
    public List<Action> OnEngineDestroy;
    public List<Action> OnSceneInitialized;

    public ControlPanel CurrSelection;

    public GameObject PhotoItemPrefab;
    public GameObject PhotoRoot;
    public GameObject BasePhoto;
    public GameObject ChangeDepthOpenBtn;
    public GameObject ChangeDepthPanel;
    public Button Front;
    public Button Back;

    public PhotoLayer Photo;

    public static SceneManager Instance;

    RectTransform rectTransform;
    /// <summary>
    /// World units per screen pixel, computed in AdjustCanvas and reused by SequencePhoto to size
    /// its base-image clone.
    /// </summary>
    public float scaleRatio;

    /// <summary>
    /// Runs before Start: it builds the callback lists and a default empty Photo with filter "0",
    /// then wires the depth-button callbacks onto that Photo.
    /// </summary>
    public SceneManager()
    {
        UnityLogManager.Logger.IsEnable = true;
        OnEngineInitialized = new List<Action>()
        {
            () =>
            {
                PlatformWrapper.Instance.EngineInitializedCallback();
            },
        };
        OnSceneInitialized = new List<Action>()
        {
            () =>
            {
            },
        };
        Photo = new PhotoLayer
        {
            filter_id = "0",
            layers = new List<PhotoSubLayer>()
        };

        SetCallback();
    }

    // Use this for initialization
    void Start()
    {
        UnityLogManager.Logger.Log("Unity Engine Initialized");

        AdjustCanvas();

        MessageReceiver<CommonApi>.Initialize();

        // Instance is assigned before the engine callbacks run, so anything they reach that uses
        // SceneManager.Instance finds it set.
        Instance = this;

        ExecuteActions(OnEngineInitialized);

        // Sizes the base quad in screen pixels, and the canvas scale from AdjustCanvas turns that
        // into the camera's visible width.
        BasePhoto.transform.localScale = new Vector3(Screen.width, Screen.height);


    }

    void AdjustCanvas()
    {
        // Uses the first listed camera, whose near-plane bottom edge gives the visible world
        // width. With a 10-unit wide view on a 1080 px screen, scaleRatio is about 0.00926.
        Camera cam = Camera.allCameras.First();
        Vector3 WorldLeftDownPoint = cam.ViewportToWorldPoint(new Vector3(0, 0, cam.nearClipPlane));//屏幕左下角
        Vector3 WorldRightDownPoint = cam.ViewportToWorldPoint(new Vector3(1, 0, cam.nearClipPlane));//屏幕右下角
        scaleRatio = (WorldRightDownPoint - WorldLeftDownPoint).magnitude / Screen.width;

        rectTransform = GetComponent<RectTransform>();
        // The rect is sized in pixels and then scaled down, so one local unit under it equals one
        // screen pixel.
        rectTransform.sizeDelta = new Vector2(Screen.width, Screen.height);
        rectTransform.localScale = new Vector3(scaleRatio, scaleRatio, 1);

    }

    // Update is called once per frame
    void Update()
    {



    }

    void ExecuteActions(List<Action> actions)
    {
        // A single try wraps the whole loop, so an exception in one action skips every action
        // after it, and only its message is logged.
        try
        {
            for (int i = 0; i < actions.Count; i++)
            {
                actions[i]();
            }
        }
        catch (Exception ex)
        {
            UnityLogManager.Logger.Log(ex.Message);
        }
    }



    /// <summary>
    /// 装饰初始化信息
    /// </summary>
    /// <param name="decalInfos"></param>
    public void InitUnityScene(string decalInfos)
    {
        // Keys decals by id. A duplicate id in the JSON makes ToDictionary throw, and
        // OnSceneInitialized then does not run.
        DecalManager.Instance.DecalInfoDic = JsonConvert.DeserializeObject<List<DecalInfo>>(decalInfos).ToDictionary(t => t.id);
        ExecuteActions(OnSceneInitialized);
    }

    public void HideUnityScene()
    {
        transform.root.gameObject.SetActive(false);
    }

    public void ShowUnityScene()
    {
        transform.root.gameObject.SetActive(true);
    }


    public void LoadPhoto(string photoLayer)
    {
        // The new document lacks the callbacks set on the old one, so SetCallback runs before
        // Create builds its objects under PhotoRoot.
        Photo = JsonConvert.DeserializeObject<PhotoLayer>(photoLayer);
        SetCallback();
        Photo.Create(PhotoRoot, BasePhoto.GetComponent<Renderer>().material);
    }

    /// <summary>
    /// 设置底图
    /// </summary>
    /// <param name="filePath"></param>
    public void SetBaseImage(string filePath)
    {
        // Errors from setting the path or loading the image are logged and forwarded to the
        // platform rather than thrown to the caller.
        try
        {
            Photo.file_path = filePath;
            Photo.SetBaseImage(BasePhoto.GetComponent<Renderer>().material);
        }
        catch (Exception ex)
        {
            UnityLogManager.Logger.Log(ex.Message);
            PlatformWrapper.Instance.SendError(ex.Message);
        }
    }

    public void SetBaseImage(Texture2D tex)
    {

        // Unlike the path overload, this one lets exceptions reach the caller.
        Photo.SetBaseImage(BasePhoto.GetComponent<Renderer>().material, tex);


    }

    /// <summary>
    /// 添加子图
    /// </summary>
    /// <param name="decalId"></param>
    /// <param name="filePath"></param>
    public void AddSubImage(int decalId, string filePath)
    {
        // An unknown decalId throws KeyNotFoundException at the dictionary lookup below, and the
        // catch logs it and reports it to the platform.
        try
        {
            //子贴图资源
            PhotoSubLayer subLayer = new PhotoSubLayer
            {
                file_path = filePath,
            };
            //子贴图配置
            DecalInfo decalInfo = DecalManager.Instance.DecalInfoDic[decalId];
            //添加子贴图
			DecalManager.Instance.AddDecal(decalInfo, subLayer,
				(decal) =>
				{
					// Decal types not listed here are still added, just without an Initialize
					// call.
					switch (decal.decalInfo.type)
					{
						case DecalType.Text:
						case DecalType.SizeChangeableUI:
						case DecalType.TemplateUI:
						case DecalType.ASEffect:
							decal.Initialize();
							break;
						case DecalType.TextBubbleUI:
							TextBubbleDecal text = decal as TextBubbleDecal;
							text.Initialize();
							break;
						case DecalType.AnimationEffect:
							AnimationDecal animator = decal as AnimationDecal;
							animator.Initialize();
							animator.Play();
							break;
					}

					// Links the sublayer back to its decal, so depth changes and clearing can
					// reach the decal object from Photo.layers.
					decal.owner.DecalScript = decal;
					decal.owner.id = decal.name;
					decal.owner.objectId = decal.decalInfo.id;
					// Appending puts the new decal last in Photo.layers, at the top of the depth
					// order.
					Photo.layers.Add(decal.owner);
					decal.RectTran.SetParent(PhotoRoot.transform);
					// SetParent keeps the world transform by default, so the local scale is reset
					// afterwards to cancel the parent's scaling.
					decal.transform.localScale = Vector3.one;
					decal.RectTran.SetAsLastSibling();

					ControlPanel.Instance.SelectOne(decal);
				},
				(t) =>
				{
					PlatformWrapper.Instance.SendError(t);
				}, false, 10);
        }
        catch (Exception ex)
        {
            UnityLogManager.Logger.Log(ex.Message);
            PlatformWrapper.Instance.SendError(ex.Message);
        }
    }

    public void SaveImageLayer()
    {
		// Renders five frames. The first callback hides the selection and depth controls before
		// any capture. The second runs after the frame sequence and sends Photo as JSON, which by
		// then carries the result and sequence paths that RenderPhoto filled in.
		SequencePhoto.RenderPhoto(Photo, 5,
			() =>
			{
				ControlPanel.Instance.SelectOne(null);
				ChangeDepthOpenBtn.SetActive(false);
				ChangeDepthPanel.SetActive(false);
			},
			() =>
			{
				ChangeDepthOpenBtn.SetActive(true);
				var json = Photo.ToString();
				UnityLogManager.Logger.Log(json);
				PlatformWrapper.Instance.SendResult(json);
			});
    }

    public void SwitchShaderFilter(string filterId)
    {
        var mat = BasePhoto.GetComponent<Renderer>().material;
        ShaderFilterManager.Instance.ChangeShader(mat, filterId);
    }

    #region Depth
    public void OnClickChangeDepthOpenBtn()
    {
        ChangeDepthOpenBtn.SetActive(false);
        ChangeDepthPanel.SetActive(true);
    }
    public void OnClickChangeDepthCloseBtn()
    {
        ChangeDepthOpenBtn.SetActive(true);
        ChangeDepthPanel.SetActive(false);
    }
    public void OnClickChangeDepthFront()
    {
        // Swaps Depth values with the next entry without changing list order, then ResortDepth
        // applies them. With A, B, C at depths 0, 1, 2 and B selected, B takes 2 and C takes 1;
        // the last entry cannot move forward.
        for (int i = 0; i < Photo.layers.Count; i++)
        {
            PhotoSubLayer subLayer = Photo.layers[i];
            if (subLayer.DecalScript == ControlPanel.Instance.editDecal)
            {
                if (i < Photo.layers.Count - 1)
                {
                    var temp = subLayer.Depth;
                    subLayer.Depth = Photo.layers[i + 1].Depth;
                    Photo.layers[i + 1].Depth = temp;
                }
            }
        }
        Photo.ResortDepth();
    }
    public void OnClickChangeDepthBack()
    {
        // Mirror of the front case: swaps with the previous entry, and the first entry stays where
        // it is.
        for (int i = 0; i < Photo.layers.Count; i++)
        {
            PhotoSubLayer subLayer = Photo.layers[i];
            if (subLayer.DecalScript == ControlPanel.Instance.editDecal)
            {
                if (i > 0)
                {
                    var temp = subLayer.Depth;
                    subLayer.Depth = Photo.layers[i - 1].Depth;
                    Photo.layers[i - 1].Depth = temp;
                }
            }
        }
        Photo.ResortDepth();
    }



    #endregion

    /// <summary>
    /// Enables or disables the Front and Back buttons according to whether the selection is the
    /// first, the last or another layer of the current Photo.
    /// </summary>
    public void SetCallback()
    {
        if (Photo != null)
        {
            Photo.OnSelectedFirst = () =>
            {
                Back.interactable = false;
                Front.interactable = true;
            };
            Photo.OnSelectedLast = () =>
            {
                Front.interactable = false;
                Back.interactable = true;
            };
            Photo.OnSelectedOthers = () =>
            {
                Back.interactable = true;
                Front.interactable = true;
            };
        }
    }


    public void ClearAll()
		{
        // Clears the shared managers before reloading the scene named Main.
        Singleton<CoroutineManager>.Instance.Clear();
        Singleton<PhotoManager>.Instance.ClearAll();
        ShaderFilterManager.Instance.Clear();
        Application.LoadLevel("Main");
        UnityLogManager.Logger.Log("ClearAll", "norsaren", UnityLogManager.Loglevels.All);
		}

    public void ClearAllWithOutReloadLevel()
    {

        for (int i = 0; i < Photo.layers.Count; i++)
        {
            PhotoSubLayer subLayer = Photo.layers[i];
            // Unity's object truth test skips layers whose decal is missing or already destroyed.
            if (subLayer.DecalScript)
            {
                Destroy(subLayer.DecalScript.gameObject);
            }
        }

        Photo.Clear();
        Material mat = BasePhoto.GetComponent<Renderer>().material;
        // The filter is reset to id 0 before the manager is cleared, so Clear is the last step and
        // leaves no material held as current.
        ShaderFilterManager.Instance.ChangeShader(mat, "0");
        ShaderFilterManager.Instance.Clear();
        mat.mainTexture = null;
        ControlPanel.Instance.gameObject.SetActive(false);
        Singleton<CoroutineManager>.Instance.Clear();
        Singleton<PhotoManager>.Instance.ClearAll();
        UnityLogManager.Logger.Log("ClearAllWithOutReloadLevel", "norsaren", UnityLogManager.Loglevels.All);

    }
}
