/*
 * Extends the UI Button with per-frame press and long-press events, and registers each of five
 * buttons in a static array by its numeric object name. Pointer down starts the press timer and
 * captures the first touch. Pointer up or exit ends the press, and the captured touch decides
 * which GlobalTouch state a drag sets.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
public class ButtonElement : Button,IDragHandler,IPointerDownHandler,IPointerUpHandler,IPointerExitHandler
{
    public bool isDrageable;

    public static ButtonElement[] Buttons;
    [TooltipAttribute("How long must pointer be down on this object to trigger a long press")]
    public float durationThreshold = 1.0f;

    public UnityEvent onLongPress = new UnityEvent();
    public UnityEvent onPress = new UnityEvent();


   protected override void Awake() {
        // The array is created only when it is missing or has another length, so the five buttons
        // share one array as each wakes.
        if (Buttons == null || Buttons.Length != 5)
        {
            Buttons = new ButtonElement[5];
        }

        // The object name must be a number from 1 to 5: a button named 3 fills slot 2, and any
        // other name throws.
        Buttons[int.Parse(this.name)-1] = this;
    }

    private bool isPointerDown = false;
    private bool longPressTriggered = false;
    private float timePressStarted;


    private void Update()
    {
        if (isPointerDown )
        {
            onPress.Invoke();
            // Fires on the first frame strictly past the threshold: pressed at 10.0 s with a
            // threshold of 1.0, it fires once Time.time exceeds 11.0, and the flag stops repeats
            // until the next press.
            if (!longPressTriggered && Time.time - timePressStarted > durationThreshold)
            {
                longPressTriggered = true;
                onLongPress.Invoke();
            }
        }
    }


    public static float RATIO = 1.25f;

    public void OnDrag(PointerEventData eventData)
    {
        if (this.isDrageable)
        {
            if (currentTouch != null && currentTouch.Touch.fingerId == Input.touches[0].fingerId)
            {
                GlobalTouch.SetCurrentState(TouchAction.SingleRotateAndZoom);
            }

            if (currentTouch == null)
            {
                GlobalTouch.SetCurrentState(TouchAction.None);
            }
        }
    }

    internal class TouchInfo
    {
        public Touch Touch;
    }

    TouchInfo currentTouch;

    public override void OnPointerDown(PointerEventData eventData)
    {
        isPointerDown = true;
        timePressStarted = Time.time;
        longPressTriggered = false;
        // Only the first finger to press is kept, so a later press leaves it unchanged.
        if (currentTouch == null)
        {
            currentTouch = new TouchInfo () { Touch = Input.GetTouch (0) };
        }
    }

    /// <summary>
    /// 抬起重置currentTouch
    /// </summary>
    /// <param name="eventData"></param>
    public override void OnPointerUp(PointerEventData eventData)
    {
        isPointerDown = false;
        // Cleared only when the last finger lifts, so OnDrag keeps matching the first finger while
        // others remain down.
        if (Input.touchCount == 1)
        {
            currentTouch = null;
        }

    }

    /// <summary>
    /// 离开按钮取消按下状态
    /// </summary>
    /// <param name="eventData"></param>
    public override void OnPointerExit(PointerEventData eventData)
    {
        isPointerDown = false;
    }
}
