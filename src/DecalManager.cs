/*
 * Turns a decal id into a placed Decal component. DecalInfoDic maps ids to DecalInfo records, and
 * AddDecalByID looks one up and hands it to AddDecal. AddDecal takes the owner layer's texture
 * from PhotoManager's cache by file name, or loads it from owner.file_path. CreateDecalGameObject
 * then clones the DecalItem prefab, adds the Decal subclass that matches the info type, sizes it
 * and links it to its owner. Depending on the cache, onReturn runs either before AddDecal returns
 * or later from the loader's callback.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

public class DecalManager : Pelrivo.Singleton<DecalManager>
{
    /// <summary>
    /// Keyed by DecalInfo.id; AddDecalByID reads decal definitions only from here.
    /// </summary>
    public Dictionary<int, DecalInfo> DecalInfoDic = new Dictionary<int, DecalInfo>();
    DecalManager()
    {
    }

    /// <summary>
    /// 通过ID添加贴纸到图层下
    /// </summary>
    /// <param name="decalId"></param>
    public void AddDecalByID(int decalId, PhotoSubLayer owner, Action<Decal> onReturn, Action<string> onError, bool isRetry, int retryMax)
    {
        // An unknown id goes to onError and onReturn is not called on this path, so a caller
        // waiting on onReturn gets no decal.
        if (!DecalInfoDic.ContainsKey(decalId))
        {
            onError("不存在这个贴纸：" + decalId);
            return;
        }
        var decalInfo = DecalInfoDic[decalId];
        this.AddDecal(decalInfo, owner, (t) => { onReturn(t); }, onError, isRetry, retryMax);
    }

    /// <summary>
    /// 添加贴纸到图层下
    /// </summary>
    /// <param name="decalInfo"></param>
    public void AddDecal(DecalInfo decalInfo, PhotoSubLayer owner, Action<Decal> onReturn, Action<string> onError, bool isRetry, int retryMax)
    {
        // The cache lookup uses the file name (owner.pic), while a load on a miss uses the full
        // owner.file_path; the loader stores its result under the file name, so the next lookup
        // hits.
        var tex = PhotoManager.Instance.GetTexture(owner.pic);

        if (!tex)
        {
            PhotoManager.Instance.AsyncAddTexture(owner.file_path, (Texture2D t) =>
            {
                onReturn(CreateDecalGameObject(decalInfo, owner, t));
            }, onError, isRetry, retryMax);
        }
        else
        {
            onReturn(CreateDecalGameObject(decalInfo, owner, tex));
        }
    }

    static Decal CreateDecalGameObject(DecalInfo decalInfo, PhotoSubLayer owner, Texture2D tex)
    {
        var obj = GameObject.Instantiate<GameObject>(Resources.Load<GameObject>("DecalItem"));

        //添加脚本 设置信息
        Decal decal = null;

        float width = 0, height = 0;
        switch (decalInfo.type)
        {

            case DecalType.Text:
            case DecalType.SizeChangeableUI:
            case DecalType.TemplateUI:
            case DecalType.ASEffect:
                decal = obj.AddComponent<Decal>();
                decal.decalInfo = decalInfo;
                // Width is a fraction of screen width and height keeps the texture's aspect: on a
                // 1080-pixel screen with size_rate_w 0.5 and a 400x200 texture, width is 540 and
                // height is 270.
                width = Screen.width * decalInfo.size_rate_w;
                height = width * tex.height / tex.width;
                break;
            case DecalType.TextBubbleUI:
                decal = obj.AddComponent<TextBubbleDecal>();
                decal.decalInfo = decalInfo;


                UnityLogManager.Logger.Log(tex.width + "  " + tex.height + "    " + JsonConvert.SerializeObject(decalInfo));
                width = Screen.width * decalInfo.size_rate_w;
                height = width * tex.height / tex.width;
                break;
            case DecalType.AnimationEffect:
                decal = obj.AddComponent<AnimationDecal>();
                decal.decalInfo = decalInfo;
                width = Screen.width * decalInfo.size_rate_w;
                // Animated decals take their aspect from one sequence cell, not from the whole
                // texture.
                height = width * decalInfo.sequence.cell_height / decalInfo.sequence.cell_width;
                break;
        }

        // Any type outside 1-6 leaves decal null, so this line throws.
        decal.SetSize(width, height, 0);
        UnityLogManager.Logger.Log(width + "   " + height);
        decal.SetTexture(tex);

        decal.owner = owner;
        // The tick suffix keeps two decals of one id apart; the name is saved as PhotoSubLayer.id.
        obj.name = decal.decalInfo.id.ToString() + DateTime.Now.Ticks;
        return decal;
    }
}

[Serializable]
public class DecalInfo
{
    public int id;
    public int type;
    public SequenceFrameInfo sequence;
    public float size_rate_w;
    public string alpha_color;
    public TextField text_field;

    public bool chroma_enable;
}

[JsonObject]
public struct MiniVector
{
    [SerializeField]
    public float x;
    [SerializeField]
    public float y;
    [SerializeField]
    public float z;

    public MiniVector(Vector3 position)
    {
        x = position.x;
        y = position.y;
        z = position.z;
    }
}
