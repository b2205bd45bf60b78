using UnityEngine;

public class ClickManager : Pelrivo.Singleton<ClickManager>
{
    /// <summary>
    /// Seconds within which a second press counts as a double click.
    /// </summary>
    public static float DoubleClickInterval = 0.3f;

    float lastClickTime = float.NegativeInfinity;

    ClickManager()
    {
    }

    /// <summary>
    /// Call on each press: true when it follows the last press within the interval.
    /// </summary>
    public bool DoubleClick()
    {
        bool isDouble = Time.time - lastClickTime <= DoubleClickInterval;
        lastClickTime = Time.time;
        return isDouble;
    }
}
