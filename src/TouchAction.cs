/// <summary>
/// Five states: None, then move and rotate-and-zoom, each for Single and Double.
/// </summary>
public enum TouchAction
{
    None,
    SingleMove,
    SingleRotateAndZoom,
    DoubleMove,
    DoubleRotateAndZoom,
}
