/*
 * Models an edited photo as JSON-serializable data: a base image with a filter, plus a list of
 * PhotoSubLayer decals. Create applies the base texture and filter, then a coroutine builds the
 * sublayers one after another through DecalManager. SyncValue pulls the filter settings from
 * ShaderFilterManager, and each decal's position, rotation, size and hierarchy order, back into
 * the fields. ToString re-sorts and syncs before serializing. Selection is read from
 * ControlPanel.Instance.editDecal, and PhotoSubLayer.Depth keeps the depth field tied to the
 * decal's sibling index.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Newtonsoft.Json;
using System.IO;
using System;

public class PhotoLayer
{
    /// <summary>
    /// base_pic and file_name both derive from file_path; only base_pic is written to JSON.
    /// </summary>
    [JsonProperty]
    public string base_pic
    {
        get { return Path.GetFileName(this.file_path); }
    }

    [JsonIgnore]
    public string file_name
    {
        get { return Path.GetFileName(this.file_path); }
    }

    [JsonIgnore]
    public string pic_root;

    public string file_path;

    public string filter_id;
    public float filter_rate;

    public List<PhotoSubLayer> layers;

    public string[] result_path;

    public string[] sequence_path;

    [JsonIgnore]
    public Dictionary<Decal, PhotoSubLayer> LayerDic
    {
        get
        {
            return layers.ToDictionary(t => t.DecalScript);
        }
    }

    [JsonIgnore]
    public Decal CurrentSelected
    {
        get
        {
            Decal editDecal = null;
            for (int j = 0; j < layers.Count; j++)
            {

                if (layers[j].DecalScript == ControlPanel.Instance.editDecal)
                {
                    editDecal = layers[j].DecalScript;
                }
            }
            return editDecal;
        }
    }

    [JsonIgnore]
    public int CurrentSelectedIndex
    {
        // Index of the layer holding editDecal; when no layer holds it, the result is 0, the same
        // as a match on the first layer.
        get
        {
            int editDecalIndex = 0;
            for (int j = 0; j < layers.Count; j++)
            {

                if (layers[j].DecalScript == ControlPanel.Instance.editDecal)
                {
                    editDecalIndex = j;
                }
            }
            return editDecalIndex;
        }
    }

    public void ChangeEffect(Shader shader)
    {
        foreach (var item in layers)
        {
            item.ChangeEffect(shader);
        }
    }

    /// <summary>
    /// 按图层深度排序
    /// </summary>
    public void ResortDepth()
    {
        // Depth reads each decal's live sibling index, so the list ends up in hierarchy order.
        this.layers.Sort((t1, t2) =>
        {
            if (t1.Depth == t2.Depth)
            {
                return 0;
            }
            else if (t1.Depth > t2.Depth)
            {
                return 1;
            }
            else if (t1.Depth < t2.Depth)
            {
                return -1;
            }
            return t1.Depth.CompareTo(t2.Depth);
        });

        // The checks run in order, so with one layer (or none) index 0 counts as first and
        // OnSelectedFirst fires, not OnSelectedLast.
        var index = CurrentSelectedIndex;
        if (index == 0)
        {
            OnSelectedFirst();
        }
        else if (index == layers.Count - 1)
        {
            OnSelectedLast();
        }
        else
        {
            OnSelectedOthers();
        }
      
    }

    /// <summary>
    /// 创建贴图
    /// </summary>
    public void Create(GameObject parent, Material basePicMat)
    {
        // Only synchronous failures reach the catch, which reloads the Main scene. Sublayer load
        // errors arrive later through errorHandler, which clears the scene without a reload and
        // reports the message.
        try
        {
            SetBaseImage(basePicMat);
            Action<string> errorHandler = (t) =>
            {
                SceneManager.Instance.ClearAllWithOutReloadLevel();
                PlatformWrapper.Instance.SendError(t);
            };
            Pelrivo.CoroutineManager.Instance.DoAction(CreateSubLayer(parent, errorHandler));
        }
        catch (Exception e)
        {
            UnityLogManager.Logger.Log(e.Message);
            PlatformWrapper.Instance.SendError(e.Message);
            Application.LoadLevel("Main");
        }

    }

    IEnumerator CreateSubLayer(GameObject parent, Action<string> onError)
    {
        // Each sublayer starts only after the previous one has set isCreateCompleted, so decals
        // are parented, and therefore stacked, in list order.
        for (int i = 0; i < layers.Count; i++)
        {
            layers[i].Create(parent, onError, true, 10);
            while (!layers[i].isCreateCompleted)
            {
                yield return null;
            }
        }

        PlatformWrapper.Instance.CallSendOnSelectDecal("1", ShaderFilterManager.Instance.currentShader.id, ShaderFilterManager.Instance.currentRatio);
    }

    public void SetBaseImage(Material basePicMat)
    {
        var tex = PhotoManager.Instance.GetTexture(this.file_name);
        if (tex)
        {
            basePicMat.mainTexture = tex;
        }
        else
        {
            PhotoManager.Instance.AsyncAddTexture(file_path, (t) =>
            {
                basePicMat.mainTexture = t;
            }, (t) =>
            {
                PlatformWrapper.Instance.SendError(t);
            }, true, 10);
        }

        // The filter is applied right away, even while the texture is still loading.
        ShaderFilterManager.Instance.ChangeShader(basePicMat, filter_id);
        ShaderFilterManager.Instance.TweenEffect(filter_rate);
    }

    public void SetBaseImage(Material basePicMat, Texture2D tex)
    {
        basePicMat.mainTexture = tex;
    }

    public void SyncValue()
    {
         filter_id = ShaderFilterManager.Instance.currentShader.id;
         filter_rate = ShaderFilterManager.Instance.currentRatio;
        for (int i = 0; i < layers.Count; i++)
        {
            layers[i].SyncValue();
        }
    }

    /// <summary>
    /// Not read-only: serializing first re-sorts the layers, which fires a selection callback, and
    /// overwrites fields from the live scene.
    /// </summary>
    public override string ToString()
    {
        ResortDepth();
        SyncValue();
        return JsonConvert.SerializeObject(this);
    }

    public void Clear()
    {
        filter_id = string.Empty;
        layers.Clear();
    }

    [JsonIgnore]
    public Action OnSelectedFirst;
    [JsonIgnore]
    public Action OnSelectedLast;
    [JsonIgnore]
    public Action OnSelectedOthers;
}
public class PhotoSubLayer
{
    [JsonProperty]
    public string pic
    {
        get { return Path.GetFileName(this.file_path); }
    }
    public string id;
    public int type;
    public float pic_size_rate_w;
    public MiniVector pos;
    public MiniVector rotation;

    public string filterId;
    public float filterRate;
    public int objectId;
    public string text;
    public int depth;
    [JsonIgnore]
    public int Depth
    {
        get
        {
            if (DecalScript)
            {
                depth = DecalScript.rectTransform.GetSiblingIndex();
            }
            return depth;
        }
        set
        {
            if (DecalScript)
            {
                DecalScript.rectTransform.SetSiblingIndex(value);
            }
            depth = value;
        }
    }

    public string filter_id;
    public float filter_rate;


    public string file_path;


    [JsonIgnore]
    public Decal DecalScript;

    [JsonIgnore]
    public bool isCreateCompleted;




    /// <summary>
    /// On success, the callback initializes the decal for its type, parents it, and restores
    /// position, rotation and size. It then sets isCreateCompleted, which CreateSubLayer waits on;
    /// errors go to onError instead.
    /// </summary>
    public void Create(GameObject parent, Action<string> onError, bool isRetry = false, int retryMax = 10)
    {
        DecalManager.Instance.AddDecalByID(this.objectId, this, delegate (Decal t)
        {
            this.DecalScript = t;
            switch (DecalScript.decalInfo.type)
            {
                case DecalType.Text:
                case DecalType.SizeChangeableUI:
                case DecalType.TemplateUI:
                case DecalType.ASEffect:

                    DecalScript.Initialize();
                    break;
                case DecalType.TextBubbleUI:
                    var textBubble = DecalScript as TextBubbleDecal;
                    textBubble.Initialize();

                    textBubble.InputScript.text = this.text ?? string.Empty;
                    break;
                case DecalType.AnimationEffect:
                    var animationDecal = DecalScript as AnimationDecal;
                    animationDecal.Initialize();
                    animationDecal.Play();
                    break;
            }
            this.DecalScript.transform.SetParent(parent.transform);
            // All three position axes are stored as fractions of screen width: pos.x 0.25 on a
            // 1080-pixel screen places the decal at x 270.
            this.DecalScript.transform.localPosition = new Vector3(this.pos.x * Screen.width, this.pos.y * Screen.width, this.pos.z * Screen.width);
            this.DecalScript.transform.localRotation = Quaternion.Euler(this.rotation.x, this.rotation.y, this.rotation.z);
            this.DecalScript.transform.localScale = Vector3.one;
            var width = pic_size_rate_w * Screen.width;
            var height = width * DecalScript.HWRatio;


            this.DecalScript.rectTransform.sizeDelta = new Vector2(width, height);


            isCreateCompleted = true;
        }, onError, isRetry, retryMax);
    }


    public override string ToString()
    {
        SyncValue();


        return JsonConvert.SerializeObject(this);
    }

    public void ChangeEffect(Shader shader)
    {
        if (DecalScript)
        {
            // Reading Renderer.material gives this decal its own material instance before the
            // shader is swapped.
            DecalScript.GetComponent<Renderer>().material.shader = shader;
        }
    }

    public void SyncValue()
    {
        if (DecalScript)
        {
            // The inverse of Create: dividing by Screen.width stores position and width as
            // screen-width fractions. id takes the GameObject name that DecalManager built from
            // the decal id and the tick count.
            pos = new MiniVector(DecalScript.transform.localPosition / Screen.width);
            rotation = new MiniVector(DecalScript.transform.localEulerAngles);
            pic_size_rate_w = DecalScript.RectTran.rect.width / Screen.width;
            this.objectId = DecalScript.decalInfo.id;
            var textBubble = DecalScript as TextBubbleDecal;
            if (textBubble)
            {
                this.text = textBubble.InputScript.text;
            }
            this.id = DecalScript.name;
            this.depth = Depth;
        }
    }
}
