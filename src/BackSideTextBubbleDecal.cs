/*
 * Passes pointer presses and releases on this object to whatever actions were assigned and ignores
 * them when none is set; Decal uses it on its back face.
 */
using System;
using UnityEngine.EventSystems;
using UnityEngine;

public class BackSideTextBubbleDecal : MonoBehaviour, IPointerDownHandler,IPointerUpHandler
{
    public Action<PointerEventData> OnPointDown;
    public Action<PointerEventData> OnPointUp;

    public void OnPointerDown(PointerEventData eventData)
    {
        if(OnPointDown != null)
        {
            OnPointDown(eventData);
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if(OnPointUp != null)
        {
            OnPointUp(eventData);
        }
    }
}
