/*
 * Turns raw touches into per-frame gesture callbacks. Calculate runs once per frame and compares
 * this frame's touch count with the count stored from the last frame to detect a new finger. It
 * reads two-finger pinch and twist from each touch's current and previous position, and reports
 * single-finger drag from the change in Input.mousePosition. Results go both into the public
 * static fields and through OnZoom, OnRotate and OnMove. Turning ControlEnable off freezes all of
 * it, including the stored touch count.
 */
using UnityEngine;
using System;

public class DetectTouchMovement
{
    public static bool ControlEnable = true;


    const float pinchTurnRatio = Mathf.PI / 2;
    const float minTurnAngle = 0f;

    /// <summary>
    /// A 50-pixel widening of the gap between two fingers reaches OnZoom as 0.5.
    /// </summary>
    const float pinchRatio = 1f / 100f;
    const float minPinchDistance = 0f;

    const float panRatio = 1f;
    const float minPanDistance = 0f;

    public static float turnAngleDelta;
    public static float turnAngle;
    public static float pinchDistanceDelta;
    public static float pinchDistance;

    public static float touchTimeThreshold = 0.5f;
    public static Vector2 moveDelta;
    public static Vector2 moveVector;

    public static Action<float> OnZoom;
    public static Action<float> OnRotate;
    public static Action<Vector2> OnMove;
    public static Action OnSingleTouchUp;


    public static float touchHoldTime;

    static int lastTouchCount;
    static Vector3 lastPos;
    static bool isMoving;

    /// <summary>
    /// Meant to run once per frame. Deltas reset at the start of each call; each callback is
    /// called only when set.
    /// </summary>
    public static void Calculate()
    {
        if (!ControlEnable)
        {
            return;
        }


        pinchDistance = pinchDistanceDelta = 0f;
        turnAngle = turnAngleDelta = 0f;

        // A touch-down counts only when the touch count rises by exactly one: 0 to 1 starts a
        // drag, 1 to 2 ends it in OnTouchDown, and 0 to 2 in one frame triggers neither. Going
        // back from 2 to 1 does not restart the drag.
        if (Input.touchCount - lastTouchCount == 1)
        {
            OnTouchDown();
        }
        if (Input.touchCount == 2)
        {
            Touch t1 = Input.touches[0];
            Touch t2 = Input.touches[1];

            if (t1.phase == TouchPhase.Moved || t2.phase == TouchPhase.Moved)
            {
                pinchDistance = Vector2.Distance(t1.position, t2.position);
                float prevDistance = Vector2.Distance((t1.position - t1.deltaPosition), (t2.position - t2.deltaPosition));
                pinchDistanceDelta = pinchDistance - prevDistance;

                if (Mathf.Abs(pinchDistanceDelta) > minPinchDistance)
                {
                    pinchDistanceDelta *= pinchRatio;

                    if (OnZoom != null)
                    {
                        OnZoom(pinchDistanceDelta);
                    }
                }
                else
                {
                    pinchDistance = pinchDistanceDelta = 0f;
                }

                turnAngle = Angle(t1.position, t2.position);
                float prevTurn = Angle(t1.position - t1.deltaPosition, t2.position - t2.deltaPosition);
                // DeltaAngle takes the shortest signed difference, so a twist from 359 to 1
                // degrees counts as +2, not -358.
                turnAngleDelta = Mathf.DeltaAngle(prevTurn, turnAngle);

                if (Mathf.Abs(turnAngleDelta) > minTurnAngle)
                {
                    turnAngleDelta *= pinchTurnRatio;


                    if (OnRotate != null)
                    {
                        OnRotate(turnAngleDelta);
                    }
                }
                else
                {
                    turnAngle = turnAngleDelta = 0f;
                }
            }
        }

        if (Input.touchCount == 1 && isMoving)
        {
            // moveDelta is not reset at the top of Calculate, so it keeps its last value on frames
            // without a drag.
            moveDelta = Input.mousePosition - lastPos;
            if (OnMove != null)
            {
                OnMove(moveDelta);
            }

            touchHoldTime += Time.deltaTime;

            lastPos = Input.mousePosition;
        }
        lastTouchCount = Input.touchCount;
    }


    /// <summary>
    /// Returns the direction from pos1 to pos2 in degrees from +x, in the range 0 to 360.
    /// Vector2.Angle is unsigned, and the cross product's z equals -from.y, so a downward vector is
    /// mirrored: (0, -1) gives 90, then 360 - 90 = 270.
    /// </summary>
    static float Angle(Vector2 pos1, Vector2 pos2)
    {
        Vector2 from = pos2 - pos1;
        Vector2 to = new Vector2(1, 0);

        float result = Vector2.Angle(from, to);
        Vector3 cross = Vector3.Cross(from, to);

        if (cross.z > 0)
        {
            result = 360f - result;
        }
        return result;
    }

    static void OnTouchDown()
    {

        if (Input.touchCount == 1)
        {
            lastPos = Input.mousePosition;
            isMoving = true;
        }
        else
        {
            isMoving = false;
        }
    }

    static void OnTouchUp()
    {
        if (Input.touchCount == 1)
        {
            lastPos = Input.mousePosition;
            isMoving = true;
        }

    }
}
