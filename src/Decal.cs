/*
 * Renders a sticker as a UI graphic and handles its input and hit testing. Initialize reads
 * DecalInfo from JSON, gives the decal its own copies of the decal material and of a chroma-key or
 * unlit shader, and makes a press select it through ControlPanel.Instance. It also adds an
 * invisible back-face child that passes presses on, so a decal flipped by a half turn still
 * reacts. The raycast filter accepts a point only where the shown texture region is not fully
 * transparent, and OnDestroy frees the copied material and shader.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using Pelrivo;
using Newtonsoft.Json;

[ExecuteInEditMode]
[DisallowMultipleComponent]
public class Decal : MaskableGraphic, IPointerDownHandler, IPointerUpHandler, ICanvasRaycastFilter
{
    protected string json;
    protected bool isInitialized;
    protected RectTransform rectTran;
    public Action OnDoubleClickDecal;
    public Action OnPointerDownAction;
    public PhotoSubLayer owner;

    #region EDITOR_VIEWABLE

    [SerializeField]
    protected Texture m_Texture;
    [SerializeField]
    protected Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);
    [SerializeField]
    public DecalInfo decalInfo;

    #endregion

    #region ATTRIBUTES
    public RectTransform RectTran
    {
        get
        {
            if (rectTran == null)
            {
                rectTran = GetComponent<RectTransform>();
            }
            return rectTran;
        }
    }

    public override Texture mainTexture
    {
        get
        {
            return m_Texture == null ? s_WhiteTexture : m_Texture;
        }
    }

    public float width
    {
        get { return RectTran.rect.width; }
    }
    public float height
    {
        get { return RectTran.rect.height; }
    }

    public float HWRatio
    {
        get {return height / width;}
    }

    #endregion

    #region 初始化和基础设置
    public virtual void Initialize(string jsonInfo)
    {
        json = jsonInfo;
        // With null JSON, decalInfo keeps its serialized value.
        if (json != null)
        {
            decalInfo = JsonConvert.DeserializeObject<DecalInfo>(json);
        }
        material = Instantiate(Resources.Load<Material>("DecalMat"));
        if(material)
        {
            // mainTexture is read now, so a texture set after Initialize is not copied onto the
            // material here.
            material.mainTexture = mainTexture;
            if (decalInfo.chroma_enable)
            {
                this.material.shader = Instantiate(Resources.Load<Shader>("Shaders/ChromaKeyDecal"));
                var color = ParseColor(decalInfo.alpha_color);
                this.material.SetColor("_KeyColor", color);
            }
            else
            {
                this.material.shader = Instantiate(Resources.Load<Shader>("Shaders/UnlitDecal"));
            }
        }

        SetMaterialDirty();

        OnPointerDownAction = delegate()
        {
            ControlPanel.Instance.SelectOne(this);
        };

        //添加一个背面点击捕获
        var image = new GameObject("backSide").AddComponent<Image>();
        var backSideScript = image.gameObject.AddComponent<BackSideTextBubbleDecal>();
        
        // Stretched to fill the decal and turned a half turn about x so its face points the other
        // way; alpha 0 hides it, but it still takes raycasts.
        image.rectTransform.SetParent(rectTransform);
        image.rectTransform.localScale = Vector3.one;
        image.rectTransform.anchorMax = Vector2.one;
        image.rectTransform.anchorMin = Vector2.zero;
        image.rectTransform.offsetMin = Vector2.zero;
        image.rectTransform.offsetMax = Vector2.zero;
        image.rectTransform.localRotation = Quaternion.Euler(180,0,0);

        image.color = new Color(1f, 1f, 1f, 0f);


        backSideScript.OnPointDown = OnPointerDown;
        backSideScript.OnPointUp = OnPointerUp;
        isInitialized = true;
    }

    public static Color32 ParseColor(string colorStr)
    {
        // Reads the first six characters as hex pairs RR GG BB with alpha 255, e.g. FF8000 gives
        // 255, 128, 0; a shorter or non-hex string throws.
        byte r = (byte)Convert.ToInt32(colorStr.Substring(0, 2), 16);
        byte g = (byte)Convert.ToInt32(colorStr.Substring(2, 2), 16);
        byte b = (byte)Convert.ToInt32(colorStr.Substring(4, 2), 16);
        return new Color32(r, g, b, 255);
    }

    public virtual void Initialize()
    {
        Initialize(null);
    }

    /// <summary>
    /// 设置贴纸尺寸
    /// </summary>
    /// <param name="width"></param>
    /// <param name="height"></param>
    /// <param name="threshold"></param>
    public void SetSize(float width, float height, float threshold = 0)
    {
        // The whole change is rejected if either side is under threshold, e.g. 40 by 30 with
        // threshold 35 stays as is; the default 0 rejects only negative sizes.
        if (width < threshold || height < threshold)
        {
            return;
        }
        RectTran.sizeDelta = new Vector2(width, height);
    }

    public void SetTexture(Texture2D tex)
    {
        // Only the first texture sticks; later calls are ignored.
        if (m_Texture == null)
        {
            m_Texture = tex;
        }
    }

    public virtual void OnSelected()
    {

    }

    public virtual void OnLostSelect()
    {

    }

    protected override void Start()
    {
    }

    #endregion

    protected virtual void Update()
    {
    }

    #region EVENTS
    public void OnPointerDown(PointerEventData eventData)
    {
        UnityLogManager.Logger.Log("Clicked:" + Input.touchCount, null, UnityLogManager.Loglevels.All);
        // Selection runs before the double-click check, so a double click also selects the decal.
        if(OnPointerDownAction != null)
        {
            OnPointerDownAction();
        }

        if (ClickManager.Instance.DoubleClick() && OnDoubleClickDecal != null)
        {
            OnDoubleClickDecal();
        }

    }

    public void OnPointerUp(PointerEventData eventData)
    {
        UnityLogManager.Logger.Log("key up:" + Input.touchCount, null, UnityLogManager.Loglevels.All);
    }
    #endregion



    protected override void OnDestroy()
    {
        // The material and shader copies made in Initialize go with the decal.
        if (isInitialized)
        {
            Destroy(material.shader);
            Destroy(material);
        }
        material = null;
    }

    public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
    {
        var rt = (RectTransform)transform;
        Vector2 position;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            rt, sp, eventCamera, out position);
        // Turns the local point into a 0 to 1 fraction from the bottom left using the pivot, e.g.
        // width 200, pivot 0.5 and x 50 give 0.75.
        var positionXFromLeft = (position.x + rt.pivot.x * rt.rect.width) / rt.rect.width;
        var positionYFromBottom = (position.y + rt.pivot.y * rt.rect.height) / rt.rect.height;
        var positionFromBottomLeft = new Vector2(positionXFromLeft, positionYFromBottom);

        // Maps that fraction into the UV region in pixels, e.g. full UVs on a 512 by 256 texture
        // with fraction 0.75, 0.5 give pixel 384, 128.
        var uvRect = new Rect(m_UVRect.x * mainTexture.width, m_UVRect.y * mainTexture.height, m_UVRect.width * mainTexture.width, m_UVRect.height * mainTexture.height);
        var pixel_x = Mathf.FloorToInt(uvRect.x + uvRect.width * positionFromBottomLeft.x);
        var pixel_y = Mathf.FloorToInt(uvRect.y + uvRect.height * positionFromBottomLeft.y);

        try
        {
            // Only texels with alpha above zero count as hits; a texture that can't be read logs
            // an error and the point counts as a miss.
            var color = (mainTexture as Texture2D).GetPixel(pixel_x, pixel_y);
            return color.a > 0;
        }
        catch (UnityException)
        {
            Debug.LogError("Mask texture not readable, set your sprite to Texture Type 'Advanced' and check 'Read/Write Enabled'");
            return false;
        }
    }

    /// <summary>
    /// ControlPanel's flip buttons call this.
    /// </summary>
    public virtual void Rotate(Vector3 axis, float angle, Space space)
    {
        transform.Rotate(axis, angle, space);
    }
}
