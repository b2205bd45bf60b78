/*
 * Turns raw touches into gestures and broadcasts them through static events. Each frame, Update
 * picks a gesture state from the touch count, sends one-finger drags to OnMove, and sends
 * two-point pinch and twist through DoublePositionToRotateAndZoom to OnZoom and OnRotate. The
 * pointer handlers time each press with duration, which Update advances, so OnSingleTouchUp fires
 * only for short taps. Gesture state and last positions are static, so every instance shares them,
 * and Instance points at the last one started.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GlobalTouch : Image, IPointerDownHandler,IPointerUpHandler,IDragHandler,IPointerClickHandler
{
    /// <summary>
    /// Scales the per-frame angle change, in degrees, before it goes to OnRotate, so a 2 degree
    /// twist is sent as about 3.14.
    /// </summary>
    const float pinchTurnRatio = Mathf.PI / 2;
    const float minTurnAngle = 0;
    /// <summary>
    /// Scales the per-frame pinch distance change, in pixels, before it goes to OnZoom, so
    /// spreading the fingers 20 px sends 0.2.
    /// </summary>
    const float pinchRatio = 0.01f;
    const float minPinchDistance = 0;

    static TouchAction CurrentTouchAction;


     /// <summary>
     /// Longest press, in seconds, that OnPointerUp still treats as a tap.
     /// </summary>
     public static float touchTimeThreshold =0.5f; 


    public static System.Action<float> OnZoom;
    public static System.Action<float> OnRotate;
    public static System.Action<Vector2> OnMove;
    public static System.Action OnSingleTouchUp;
    public static GlobalTouch Instance;

    public static void SetCurrentState(TouchAction newAction)
    {
        // Logs and assigns only on a real change, so staying in one state frame after frame writes
        // no log.
        if (CurrentTouchAction!= newAction)
        {
            UnityLogManager.Logger.Log(CurrentTouchAction+" ==> "+ newAction);
            CurrentTouchAction = newAction;
        }
    }
    // Use this for initialization
    protected override void Start ()
    {
        base.Start();
       Instance = this;
    }

    public static Vector2 lastCenterPos;
    static Vector3 lastPos;

    float duration;
    // Update is called once per frame
    void Update ()
    {
        duration+= Time.deltaTime;
        // SingleRotateAndZoom is entered only through SetCurrentState and lasts until the touch
        // count is no longer one. Every other state is recomputed from the touch count each frame,
        // and three or more touches fall to None.
        if (CurrentTouchAction!= TouchAction.SingleRotateAndZoom)
        {
            // Tracking the pivot every frame here means the first SingleRotateAndZoom frame
            // measures the pivot's motion from the previous frame rather than from a stale value.
            lastCenterPos = ControlPanel.Instance.transform.localPosition + new Vector3(Screen.width * 0.5f, Screen.height * 0.5f);
            if (Input.touchCount == 2)
            {
                SetCurrentState(TouchAction.DoubleRotateAndZoom);
            }
            else if (Input.touchCount == 1 && (CurrentTouchAction!= TouchAction.SingleMove))
            {
                SetCurrentState(TouchAction.SingleMove);
                // Seeds lastPos on the first one-finger frame, so the first OnMove delta is zero
                // instead of a jump from wherever the pointer last was.
                lastPos = Input.mousePosition;
            }
            else if(Input.touchCount == 1)
            {
                SetCurrentState(TouchAction.SingleMove);
            }
            else
            {
                SetCurrentState(TouchAction.None);
            }
        }
      
        switch (CurrentTouchAction)
        {
            case TouchAction.None:
                break;
            case TouchAction.SingleMove:
                // Movement is read from Input.mousePosition, not from the touch itself, as a
                // difference since the previous frame.
                Vector2 delta = Input.mousePosition - lastPos;
                if (OnMove != null)
                {
                    OnMove(delta);
                }
                lastPos = Input.mousePosition;
                break;
            case TouchAction.SingleRotateAndZoom:
                if (Input.touchCount == 1)
                {
                    Touch touch = Input.touches[0];
                    // The ControlPanel's position offset by half the screen serves as the first
                    // point, so moving one finger around it twists and scales like a two-finger
                    // gesture.
                    Vector2 center = ControlPanel.Instance.transform.localPosition + new Vector3(Screen.width * 0.5f, Screen.height * 0.5f);
                    Vector2 deltaCenter = center - lastCenterPos;
                    if (touch.phase == TouchPhase.Moved)
                    {
                        DoublePositionToRotateAndZoom(center, touch.position, deltaCenter, touch.deltaPosition);
                    }
                    lastCenterPos = center;
                }
                else
                {
                    SetCurrentState(TouchAction.None);
                }
                break;
            case TouchAction.DoubleMove:
                break;
            case TouchAction.DoubleRotateAndZoom:
                // Indexing two touches relies on this state having been chosen above in the same
                // frame, which happens only when touchCount is 2.
                Touch t =Input.touches[0];
                Touch t2 =Input.touches[1];
                if (t.phase == TouchPhase.Moved || t2.phase == TouchPhase.Moved)
                {
                    DoublePositionToRotateAndZoom(t.position, t2.position,t.deltaPosition,t2.deltaPosition);
                }
                break;
        }
    }


    public void OnPointerDown(PointerEventData eventData)
    {
       UnityLogManager.Logger.Log("click panel down");
        // Restarts the press timer that Update advances.
        duration = 0;
        
    }
    public void OnPointerUp(PointerEventData eventData)
    {
       UnityLogManager.Logger.Log("click panel up");
       if (OnSingleTouchUp != null) {
        	// A 0.3 s press fires the tap callback and a 0.8 s press does not.
        	if(duration <= touchTimeThreshold){
        		OnSingleTouchUp();
        	}
       }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        
    }

    public void OnDrag(PointerEventData eventData)
    {
    }


    /// <summary>
    /// Returns the direction from pos1 to pos2 as a counterclockwise angle from +x in [0, 360).
    /// Vector2.Angle alone gives 0 to 180, and the cross product's z equals -from.y, so a downward
    /// vector flips: (0, 1) gives 90 and (0, -1) gives 360 - 90 = 270.
    /// </summary>
    private static float Angle(Vector2 pos1, Vector2 pos2)
    {
        Vector2 from = pos2 - pos1;
        Vector2 to = new Vector2(1, 0);

        float angle = Vector2.Angle(from, to);
        Vector3 cross = Vector3.Cross(from, to);

        if (cross.z > 0)
        {
            angle = 360 - angle;
        }
        return angle;
    }

    //玩家两个手指触屏时，会计算出前后两帧的两点距离，得出距离差并给DistanceDelta赋值，这是计算触模两点距离变化的方法
    public static float turnAngleDelta = 0;
    public static float turnAngle = 0;
    public static  float pinchDistanceDelta = 0;
    public static  float pinchDistance = 0;
    private static void DoublePositionToRotateAndZoom(Vector2 pos1, Vector2 pos2,Vector2 deltaPos1,Vector2 deltaPos2)
    {
        pinchDistance = Vector2.Distance(pos1, pos2);
        // Rebuilds the previous frame's positions by subtracting each delta, so the change is
        // measured within one frame. Fingers 300 px apart now and 280 px before give a delta of
        // 20.
        float prevTouchDeltaMag = Vector2.Distance(pos1 - deltaPos1, pos2 - deltaPos2);
        pinchDistanceDelta =pinchDistance - prevTouchDeltaMag;

        if(Mathf.Abs(pinchDistanceDelta) > minPinchDistance)
        {
            pinchDistanceDelta *=pinchRatio;
            if(OnZoom!=null)
            {
                OnZoom(pinchDistanceDelta);
            }
        }else
        {
            // With minPinchDistance at 0, only an exactly unchanged distance reaches this branch,
            // and both public readouts are then zeroed.
            pinchDistance =  pinchDistanceDelta  = 0;
        }

        turnAngle = Angle(pos1, pos2);
        float prevTurnAngle =  Angle(pos1 - deltaPos1, pos2 - deltaPos2);
        // Mathf.DeltaAngle gives the signed shortest difference, so turning from 359 to 1 degree
        // yields +2 rather than -358.
        turnAngleDelta = Mathf.DeltaAngle(prevTurnAngle, turnAngle);

        if(Mathf.Abs(turnAngleDelta) >minTurnAngle )
        {
            turnAngleDelta *= pinchTurnRatio;
            if(OnRotate != null){
                OnRotate(turnAngleDelta);
            }
        }else
        {
            turnAngle = turnAngleDelta = 0;
        }
    }
    

}
