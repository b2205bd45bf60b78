/*
 * Draws and drives the selection frame around the sticker being edited. Start hooks the
 * GlobalTouch gestures to rotate, scale, move and deselect editDecal, finds the Container and
 * ButtonPanel children, publishes the static Instance and hides the panel. SelectOne swaps the
 * edited decal, notifies the old and new ones, and shows the panel only while one is selected.
 * While shown, Update keeps the panel on the decal and sizes it to the decal's rotated bounds with
 * a minimum size. It also places the five ButtonElement.Buttons (four corners, then bottom centre)
 * and clamps the corner ones inside the move area.
 */
using UnityEngine;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ControlPanel : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
{

    protected RectTransform rectTran;

    public static ControlPanel Instance;

    /// <summary>
    /// The move bounds reach half the screen each way around the parent's origin, e.g. a 1080 wide
    /// screen gives move_xMin -540 and move_xMax 540; Start sets them.
    /// </summary>
    public Rect moveArea;
    public float move_xMin, move_xMax, move_yMin, move_yMax;
    private RectTransform Container;
    private RectTransform ButtonPanel;
    /// <summary>
    /// buttonWidth is added to the frame size and used as the collider margin; MinFrameThreshold is
    /// the smallest frame side, and MinDecalThreshold is the smallest decal side a zoom may
    /// produce.
    /// </summary>
    public static int buttonWidth = 64;
    public static int MinFrameThreshold = 175;
    public static int MinDecalThreshold = 35;
    public static int ButtonGap = 32;
    BoxCollider myCollider;
    public Decal editDecal; //当前选中的贴纸对象
    public static int fixedWidth;

    public RectTransform RectTran
    {
        get
        {
            if(rectTran == null)
            {
                rectTran = GetComponent<RectTransform>();
            }
            return rectTran;
        }
    }

    public float width
    {
        get { return RectTran.rect.width; }
        set { RectTran.sizeDelta = new Vector2(value, RectTran.rect.height); }
    }

    public float height
    {
        get { return RectTran.rect.height; }
        set { RectTran.sizeDelta = new Vector2(RectTran.rect.width, value); }
    }

    public float xMin
    {
        get { return transform.localPosition.x - RectTran.rect.width * 0.5f; }
    }

    public float xMax
    {
        get { return transform.localPosition.x + RectTran.rect.width * 0.5f; }
    }

    public float yMin
    {
        get { return transform.localPosition.y - RectTran.rect.height * 0.5f; }
    }

    public float yMax
    {
        get { return transform.localPosition.y + RectTran.rect.height * 0.5f; }
    }

    /// <summary>
    /// Height over width of the edited decal, so above 1 means taller than wide; it needs a
    /// selected decal.
    /// </summary>
    private float HWRatio
    {
        get {return editDecal.height / editDecal.width;}
    }

    private Vector3 offset;
    private Vector3 lastPos;

    void Start()
    {
        // E.g. a 1080 wide screen gives 356, and the panel starts as a square of that size until a
        // decal is selected.
        fixedWidth = (int)(Screen.width *0.33f);

        moveArea = new Rect(0, 0, Screen.width, Screen.height);
        move_xMin = -moveArea.width * 0.5f;
        move_xMax = moveArea.width * 0.5f;
        move_yMin = -moveArea.height * 0.5f;
        move_yMax = moveArea.height * 0.5f;
        RectTran.sizeDelta = new Vector2(fixedWidth, fixedWidth);

        GlobalTouch.OnRotate = delegate(float f)
        {
            if(editDecal)
            {
                // Turning about back by -f is the same as turning about forward by f, in world
                // space.
                editDecal.transform.Rotate(Vector3.back, -f, Space.World);
            }
        };

        GlobalTouch.OnZoom = delegate(float f)
        {
            if (editDecal)
            {
                var size = new Vector2(editDecal.width, editDecal.height);
                // E.g. f 0.1 turns 200 by 100 into 220 by 110; Decal.SetSize drops a result with
                // either side under MinDecalThreshold.
                var newSize = size * (1 + f);
                SetDecalSize(newSize);
            }
        };


        GlobalTouch.OnMove = delegate(Vector2 f)
        {
            if (editDecal)
            {
                // Moves by the raw delta without clamping; the panel follows in
                // UpdateControlPanel.
                editDecal.transform.localPosition += new Vector3(f.x, f.y);
            }
        };

        GlobalTouch.OnSingleTouchUp = delegate()
        {
            if(editDecal)
            {
                SelectOne(null);
            } 
        };

        // First throws if no child has that name, so both children must exist under these names.
        Container = GetComponentsInChildren<RectTransform>().First(t => t.name == "Container");
        ButtonPanel = GetComponentsInChildren<RectTransform>().First(t => t.name == "ButtonPanel");

        Instance = this;
        myCollider = GetComponent<BoxCollider>();
        // Hidden until SelectOne shows it; Instance is already set, so decals can select through
        // it.
        gameObject.SetActive(false);
    }

    void Update()
    {
        // The collider is the panel rect minus buttonWidth on each side, e.g. a 239 square panel
        // gives a 111 square collider.
        myCollider.size = new Vector3(RectTran.rect.width - 2 * buttonWidth, RectTran.rect.height - 2 * buttonWidth, 1);
        UpdateControlPanel();
    }

    void UpdateControlPanel()
    {
        // Assumes a selected decal; the panel is active only while SelectOne holds one.
        transform.localPosition = editDecal.transform.localPosition;
        var finalRect = GetBoundsAfterRotate();
        var sizeForFinalRect = new Vector2(finalRect.width, finalRect.height);
        Container.sizeDelta = new Vector2(sizeForFinalRect.x, sizeForFinalRect.y);

        // Raises any side under MinFrameThreshold to it, e.g. 300 by 100 becomes 300 by 175 and
        // 100 by 90 becomes 175 by 175; Container above keeps the true size.
        if(sizeForFinalRect.x <= MinFrameThreshold && sizeForFinalRect.y <= MinFrameThreshold)
        {
            sizeForFinalRect.x = MinFrameThreshold;
            sizeForFinalRect.y = MinFrameThreshold;
        }
        else if(sizeForFinalRect.x > MinFrameThreshold && sizeForFinalRect.y < MinFrameThreshold)
        {
            sizeForFinalRect.y = MinFrameThreshold;
        }
        else if(sizeForFinalRect.x < MinFrameThreshold && sizeForFinalRect.y > MinFrameThreshold)
        {
            sizeForFinalRect.x = MinFrameThreshold;
        }

        // The panel and button panel are one buttonWidth larger than the frame, which leaves half
        // a button width of room around the frame corners where buttons 0 to 3 sit.
        var rect = new Vector2(sizeForFinalRect.x + buttonWidth, sizeForFinalRect.y + buttonWidth);
        RectTran.sizeDelta = rect;
        ButtonPanel.sizeDelta = rect;

        ButtonElement lt = ButtonElement.Buttons[0];
        lt.transform.localPosition = 0.5f * new Vector2(-sizeForFinalRect.x, sizeForFinalRect.y);

        ButtonElement rt = ButtonElement.Buttons[1];
        rt.transform.localPosition = 0.5f * new Vector2(sizeForFinalRect.x, sizeForFinalRect.y);

        ButtonElement rb = ButtonElement.Buttons[2];
        rb.transform.localPosition = 0.5f * new Vector2(sizeForFinalRect.x, -sizeForFinalRect.y);

        ButtonElement lb = ButtonElement.Buttons[3];
        lb.transform.localPosition = 0.5f * new Vector2(-sizeForFinalRect.x, -sizeForFinalRect.y);

        ButtonElement sc = ButtonElement.Buttons[4];
        sc.transform.localPosition = 0.5f * new Vector2(0, -sizeForFinalRect.y);

        // Clamping runs in the parent's space, so the panel position is added and then taken off
        // again. The masks give extra margin toward the neighbouring buttons: left top 6 (right,
        // bottom), right top 5 (left, bottom), right bottom 9 (left, top), left bottom 10 (right,
        // top).
        lt.transform.localPosition = DetectButtonCollide(lt.transform.localPosition + RectTran.transform.localPosition, 6) - RectTran.transform.localPosition;
        rt.transform.localPosition = DetectButtonCollide(rt.transform.localPosition + RectTran.transform.localPosition, 5) - RectTran.transform.localPosition;
        rb.transform.localPosition = DetectButtonCollide(rb.transform.localPosition + RectTran.transform.localPosition, 9) - RectTran.transform.localPosition;
        lb.transform.localPosition = DetectButtonCollide(lb.transform.localPosition + RectTran.transform.localPosition, 10) - RectTran.transform.localPosition;

        // The bottom centre button sits midway between the clamped bottom corners, so it moves
        // with them.
        sc.transform.localPosition = 0.5f * (rb.transform.localPosition + lb.transform.localPosition);
    }

    /// <summary>
    /// 根据传入的位置调整按钮的最终位置
    /// </summary>
    /// <param name="pos"></param>
    /// <param name="collideMask"></param>
    /// <returns></returns>
    private Vector3 DetectButtonCollide(Vector3 pos, int collideMask)
    {

        Vector3 result = new Vector3(pos.x, pos.y, pos.z);

        // With the defaults gap is 96, so each edge limit sits 48 in from the move bound, or 144
        // when its mask bit is set (1 left, 2 right, 4 bottom, 8 top); e.g. move_xMax 540 with bit
        // 2 gives xMax 396.
        int gap = ButtonGap + buttonWidth;
        float baseShift = 0.5f * gap;
        float lDeltaX = baseShift + gap * (1 & collideMask);
        float rDeltaX = baseShift + gap * ((2 & collideMask) >> 1);
        float bDeltaY = baseShift + gap * ((4 & collideMask) >> 2);
        float tDeltaY = baseShift + gap * ((8 & collideMask) >> 3);
        float xMin = move_xMin + lDeltaX;
        float xMax = move_xMax - rDeltaX;
        float yMin = move_yMin + bDeltaY;
        float yMax = move_yMax - tDeltaY;
        
        bool isReachLeft = pos.x <= xMin;
        bool isReachRight = pos.x >= xMax;
        bool isReachBottom = pos.y <= yMin;
        bool isReachTop = pos.y >= yMax;
        // Right and top are applied after left and bottom, so they win when the limits cross on a
        // small screen.
        if(isReachLeft)
        {
            result.x = xMin;
        }

        if(isReachRight)
        {
            result.x = xMax;
        }

        if(isReachBottom)
        {
            result.y = yMin;
        }

        if(isReachTop)
        {
            result.y = yMax;
        }
        return result;
    }


    public void OnClickHorizontal()
    {
        if(editDecal)
        {
            // A half turn about world up mirrors the decal left to right, and OnClickVertical's
            // turn about right mirrors it top to bottom.
            editDecal.Rotate(Vector3.up, 180, Space.World);
        }
    }

    public void OnClickVertical()
    {
        if(editDecal)
        {
            editDecal.Rotate(Vector3.right, 180, Space.World);
        }
    }

    public void OnClickDelete()
    {
        DeleteDecal();
    }

    public void DeleteDecal()
    {
        if(editDecal)
        {
            // The layer is looked up in LayerDic by the decal and removed first. Destroy takes
            // effect at the end of the frame, so SelectOne below can still call OnLostSelect on
            // the decal.
            SceneManager.Instance.Photo.layers.Remove(SceneManager.Instance.Photo.LayerDic[editDecal]);
            Destroy(editDecal.gameObject);
            SelectOne(null);
        }
    }

    public void OnClickControlButton(ButtonElement button)
    {

    }

    public void OnClickEnterText()
    {
        
        if(editDecal)
        {
            var txt = editDecal as TextBubbleDecal;
            if(txt)
            {
                // Lets the text take pointer input, selects the input object and sends it a
                // made-up click so editing starts at once.
                txt.InputScript.textComponent.raycastTarget = true;
                EventSystem.current.SetSelectedGameObject(txt.InputScript.gameObject, null);
                txt.InputScript.OnPointerClick(new PointerEventData(EventSystem.current));
            }
        }
    }

    /// <summary>
    /// 设置选中框大小
    /// </summary>
    /// <param name="newRect"></param>
    public void SetSizeWithoutDecal(Rect newRect)
    {
        var newSize = new Vector2(newRect.width, newRect.height);
        // A small frame becomes a MinFrameThreshold square, checking height for tall decals and
        // width for wide ones, e.g. HWRatio 1.5 with a 150 high rect gives 175 by 175; Container
        // keeps the real size.
        if(newSize.y < MinFrameThreshold && HWRatio >= 1)
        {
            newSize.x = MinFrameThreshold;
            newSize.y = MinFrameThreshold;
        }
        else if(newSize.x < MinFrameThreshold && HWRatio < 1)
        {
            newSize.x = MinFrameThreshold;
            newSize.y = MinFrameThreshold;
        }
        var rect = new Vector2(newSize.x + buttonWidth, newSize.y + buttonWidth);
        RectTran.sizeDelta = rect;
        ButtonPanel.sizeDelta = rect;
        Container.sizeDelta = new Vector2(newRect.width, newRect.height);
    }

    /// <summary>
    /// 设置选中的对象的贴纸大小
    /// </summary>
    /// <param name="newSize"></param>
    public void SetDecalSize(Vector2 newSize)
    {
        if (editDecal != null)
        {
            editDecal.SetSize(newSize.x, newSize.y, MinDecalThreshold);
        }

    }

    public void SetDecalSize(float x, float y)
    {
        SetDecalSize(new Vector2(x, y));
    }

    public void DetectCollide(Vector3 newPos,bool isLocal)
    {
        // tempPos is the position before the move, and offset is the requested move with z forced
        // to zero.
        Vector3 tempPos;
        if (isLocal)
        {
            tempPos = this.transform.localPosition;
            newPos.z = 0f;
            offset.z = 0;
            offset = newPos - this.transform.localPosition;
            this.transform.localPosition = newPos;
        }
        else
        {
            tempPos = this.transform.position;
            newPos.z = 0f;
            offset.z = 0f;
            offset = newPos - this.transform.position;
            this.transform.position = newPos;
        }
        
        //左测过线
        var isLeftOver = xMin <= move_xMin;
        //右测过线
        var isRightOver = xMax >= move_xMax;
        //底部过线
        var isBottomOver = yMin <= move_yMin;
        //顶部过线
        var isTopOver = yMax >= move_yMax;

        if (isLeftOver)
        {
            // Drops the x part of the move, applies the rest again from tempPos, then pins the
            // left edge on move_xMin, e.g. a 239 wide panel with move_xMin -540 gets x -420.5; the
            // pin always sets localPosition.
            offset.x = 0;
            newPos = tempPos + offset;
            if(isLocal)
            {
                transform.localPosition = newPos;
            }
            else
            {
                transform.position = newPos;
            }

            Vector3 pos = transform.localPosition;
            pos.x = move_xMin + RectTran.rect.width * 0.5f;
            transform.localPosition = pos;
            // Keeps the pin when a bottom or top fallback below rebuilds the position.
            offset.x = (isLocal ? transform.localPosition.x : transform.position.x) - tempPos.x;
            UnityLogManager.Logger.Log("L  " + offset, null, UnityLogManager.Loglevels.All);
        }

        if (isRightOver)
        {
            offset.x = 0;
            newPos = tempPos + offset;
            if (isLocal)
            {
                transform.localPosition = newPos;
            }
            else{
                transform.position = newPos;
            }

            Vector3 pos = transform.localPosition;
            pos.x = move_xMax - RectTran.rect.width * 0.5f;
            transform.localPosition = pos;
            // Keeps the pin when a bottom or top fallback below rebuilds the position.
            offset.x = (isLocal ? transform.localPosition.x : transform.position.x) - tempPos.x;
            UnityLogManager.Logger.Log("R  " + offset, null, UnityLogManager.Loglevels.All);
        }

        if (isBottomOver)
        {
            // Works like the sides but for y: it drops the y move, rebuilds from tempPos plus any
            // pinned x offset, then pins the bottom edge on move_yMin.
            offset.y = 0;
            newPos = tempPos + offset;
            if (isLocal)
            {
                transform.localPosition = newPos;
            }
            else{
                transform.position = newPos;
            }

            Vector3 pos = transform.localPosition;
            pos.y = move_yMin + RectTran.rect.height * 0.5f;
            transform.localPosition = pos;
            UnityLogManager.Logger.Log("B  " + offset, null, UnityLogManager.Loglevels.All);
        }

        if (isTopOver)
        {
            offset.y = 0;
            newPos = tempPos + offset;
            if (isLocal)
            {
                transform.localPosition = newPos;
            }
            else{
                transform.position = newPos;
            }

            Vector3 pos = transform.localPosition;
            pos.y = move_yMax - RectTran.rect.height * 0.5f;
            transform.localPosition = pos;
            UnityLogManager.Logger.Log("T  " + offset, null, UnityLogManager.Loglevels.All);
        }
    }

    /// <summary>
    /// 返回旋转后的边界矩形
    /// </summary>
    /// <returns></returns>
    public Rect GetBoundsAfterRotate()
    {
        if(!editDecal)
        {
            return RectTran.rect;
        }
        var w = editDecal.width;
        var h = editDecal.height;
        var boundPoints = new[]
                {
                    new Vector3(-w * 0.5f, h * 0.5f), //LT
                    new Vector3(w * 0.5f, h * 0.5f), //RT
                    new Vector3(w * 0.5f, -h * 0.5f), //RB
                    new Vector3(-w * 0.5f, -h * 0.5f)
                }; //LB

        var boundPoints_rotated = new Vector3[4];
        // Only localRotation is used, so parent rotation and scale are ignored. E.g. a 200 by 100
        // decal turned 90 degrees about z gives 100 by 200, at 45 degrees each side is about
        // 212.1, and the half-turn flips keep the size.
        var q = editDecal.transform.localRotation;
        Matrix4x4 matrix = Matrix4x4.TRS(Vector3.zero, q, Vector3.one);
        for(int i = 0; i < boundPoints.Length; i++)
        {
            boundPoints_rotated[i] = matrix.MultiplyPoint(boundPoints[i]);
        }

        float min_x = float.MaxValue;
        float min_y = float.MaxValue;
        float max_x = float.MinValue;
        float max_y = float.MinValue;
        for (int i = 0; i < boundPoints_rotated.Length; i++)
        {
            var point = boundPoints_rotated[i];
            if(point.x >= max_x)
            {
                max_x = point.x;
            }
            if (point.x < min_x)
            {
                min_x = point.x;
            }
            if (point.y >= max_y)
            {
                max_y = point.y;
            }
            if(point.y < min_y)
            {
                min_y = point.y;
            }
        }

        // The position is zero; callers use only the size.
        return new Rect(0f, 0f, max_x - min_x, max_y - min_y);
    }

    void EncapsulateDecal(Rect newRect)
    {
        SetSizeWithoutDecal(newRect);
    }
    
    /// <summary>
    /// 选中贴纸
    /// </summary>
    /// <param name="decal"></param>
    public void SelectOne(Decal decal)
    {
        // The old decal gets OnLostSelect before the new one gets OnSelected, so selecting the
        // same decal again runs both on it; an AnimationDecal then gets Play followed by Stop.
        if (editDecal)
        {
            editDecal.OnLostSelect();
            editDecal = null;
        }
        if (decal)
        {
            decal.OnSelected();
            editDecal = decal;

            gameObject.SetActive(true);
            if(ButtonElement.Buttons != null)
            {
                // The bottom centre button is shown only for text bubbles; Buttons may still be
                // null before the buttons are set up.
                ButtonElement.Buttons[4].gameObject.SetActive(decal.decalInfo.type == DecalType.TextBubbleUI);
            }

            // Sizes the frame to the rotated bounds before placing it on the decal.
            EncapsulateDecal(GetBoundsAfterRotate());
            transform.localPosition = decal.transform.localPosition;
        }
        else
        {
            gameObject.SetActive(false);
        }
        // Depth is resorted on every call, both select and deselect.
        SceneManager.Instance.Photo.ResortDepth();

    }

    public void OnPointerDown(PointerEventData eventData)
    {
    }

    public void OnPointerUp(PointerEventData eventData)
    {
    }

    public void OnDrag(PointerEventData eventData)
    {
        // Dragging the panel goes through the same move handler Start installed, so it moves the
        // decal.
        GlobalTouch.OnMove(eventData.delta);
    }
}
