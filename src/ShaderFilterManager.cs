/*
 * Manages the selectable image filters for a material. A fixed table maps string ids to shader
 * resources and, for some entries, to one float property with a min and max. ChangeShader swaps a
 * material's shader and records both as current, and TweenEffect and currentRatio then convert
 * between a 0-to-1 slider value and that property. Shaders load on first use and are cached on the
 * shared ShaderInfo entries, so they outlive Clear, which resets only the current selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelrivo;
using UnityEngine;

public class ShaderFilterManager : Singleton<ShaderFilterManager>
{
    /// <summary>
    /// Ids must be unique because the constructor builds a dictionary from this list; entries
    /// without tweenFieldName leave Min and Max at 0.
    /// </summary>
    static List<ShaderInfo> shaderList = new List<ShaderInfo>()
    {
        new ShaderInfo
        {
            id= "0",
            effectName = "原图",
            loadPath = "Shaders/UnlitPhoto",
        },
        new ShaderInfo
        {
            id= "1",
            effectName = "黑白",
            loadPath = "Shaders/Saturation",
            tweenFieldName = "_Saturation",
            Min = 0,Max = 1,
        },
        new ShaderInfo
        {
            id= "2",
            effectName = "对比度",
            loadPath = "Shaders/Contrast",
            tweenFieldName = "_Contrast",
            Min = 0,Max = 2,
        },
        new ShaderInfo
        {
            id= "3",
            effectName = "曝光",
            loadPath = "Shaders/Exposure",
            tweenFieldName = "_Exposure",
            Min = -1,Max = 1.5f,
        },
        new ShaderInfo
        {
            id= "4",
            effectName = "边缘",
            loadPath = "Shaders/Sharpen",
            tweenFieldName = "sharpness",
            Min = 0,Max = 6,
        },
        new ShaderInfo
        {
            id= "5",
            effectName = "博物馆",
            loadPath = "Shaders/ToneCurve",
        },
        new ShaderInfo
        {
            id= "6",
            effectName = "反转",
            loadPath = "Shaders/ColorInvert",
        },
        new ShaderInfo
        {
            id= "7",
            effectName = "灰度",
            loadPath = "Shaders/Grayscale",
        },
        new ShaderInfo
        {
            id= "8",
            effectName = "黑板画",
            loadPath = "Shaders/Edge",
        },
        new ShaderInfo
        {
            id= "9",
            effectName = "素描",
            loadPath = "Shaders/Sketch",
        },
        new ShaderInfo
        {
            id= "10",
            effectName = "油画",
            loadPath = "Shaders/UnlitDecal",
        },
        new ShaderInfo
        {
            id= "11",
            effectName = "暗角",
            loadPath = "Shaders/Vignette",
            tweenFieldName = "_VignetteStart",
            Min = -0.3f,Max = 0.3f,
        },
        new ShaderInfo
        {
            id= "12",
            effectName = "浮雕",
            loadPath = "Shaders/Embossing_kaku",
            tweenFieldName = "intensity",
            Min = 3,Max = 12,
        },
    };
    /// <summary>
    /// Static lookup, rebuilt from shaderList by the constructor.
    /// </summary>
    static Dictionary<string,ShaderInfo> effectInfoDic = new Dictionary<string, ShaderInfo>();

    Material currentMat;
    public ShaderInfo currentShader;

    /// <summary>
    /// Maps the current property value back to 0..1 as (value - Min) / (Max - Min), so exposure at
    /// 0.25 over -1..1.5 gives 0.5. It returns 0.5 with no current filter, no material or a zero
    /// range.
    /// </summary>
    public float currentRatio
    {
        get
        {
            if (currentShader != null && currentMat != null)
            {
                float dValue = currentShader.Max - currentShader.Min;
                if (dValue != 0)
                    return (currentMat.GetFloat (currentShader.tweenFieldName) - currentShader.Min)
                        / dValue;
                else
                    return 0.5f;
            }
            return 0.5f;
        }
    }

    ShaderFilterManager()
    {
        effectInfoDic = shaderList.ToDictionary(t=>t.id);

        // Starts with the id "0" entry as current and no material yet.
        currentShader = shaderList.First();
    }

    /// <summary>
    /// Looks up filterId. The first call for an id loads a Shader copy and stores it on
    /// the shared ShaderInfo; later calls reuse it.
    /// </summary>
    public ShaderInfo GetShader (string filterId)
    {
        if (effectInfoDic.ContainsKey (filterId)) {
            ShaderInfo shaderInfo = effectInfoDic [filterId];
            if (!shaderInfo.shader)
                shaderInfo.shader = UnityEngine.Object.Instantiate<Shader>(Resources.Load<Shader>(shaderInfo.loadPath));
            return shaderInfo;
        }
        return null;
    }

    /// <summary>
    /// 替换滤镜
    /// </summary>
    /// <param name="mat"></param>
    /// <param name="filterId"></param>
    public void ChangeShader (Material mat, string filterId)
    { 
        ShaderInfo shaderInfo = GetShader(filterId);
        // On an unknown id, currentMat and currentShader stay as they were, and the material gets
        // the shader of id "0".
        if (shaderInfo != null && shaderInfo.shader)
        {
            mat.shader = shaderInfo.shader;
            // The material is kept as current, so later TweenEffect and currentRatio calls act on
            // it.
            currentMat = mat;
            currentShader = shaderInfo;

            // Shaders that declare texture size properties receive the main texture's pixel size.
            // Such a material needs _MainTex set, since its width is read directly.
            if (currentMat.HasProperty("_texWidth") && currentMat.HasProperty("_texHeight"))
                {
                Texture tex = currentMat.GetTexture("_MainTex");
                    currentMat.SetFloat("_texWidth", tex.width);
                    currentMat.SetFloat("_texHeight", tex.height);
                }
        }
        else
        {
            mat.shader = GetShader("0").shader;
        }
    }

    public void TweenEffect (float percent)
    {
        if (currentShader != null && currentMat != null) {
            // Linear map with no clamping: contrast over 0..2 at 0.25 gives 0.5, and a percent
            // above 1 goes past Max.
            float v = (currentShader.Max - currentShader.Min) * percent + currentShader.Min; 
            currentMat.SetFloat (currentShader.tweenFieldName, v);
        }
    }

    public override void Clear ()
    {
        //不能销毁第一个shader，否则第一次就找不到了
        currentShader= shaderList.First(); 
        // Shaders cached on the ShaderInfo entries are kept; only the current pairing is reset.
        currentMat = null;
    }
}
/// <summary>
/// Filter table entry. GetShader fills in shader on first use and reuses it afterwards.
/// </summary>
public class ShaderInfo
{
    public string id;
    public string effectName;
    public string loadPath ;
    public string tweenFieldName;
    public float Min;
    public float Max;

    public Shader shader;
}
