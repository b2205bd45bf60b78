/*
 * Adds an editable text box to a bubble decal. Initialize places an InputField inside the decal
 * using the rates in decalInfo.text_field, and a double-click hands input focus to it. Each frame,
 * Update turns the text box 180 degrees when the decal's axes are flipped and hides its text when
 * the box is too small.
 */
using System;
using UnityEngine;

using UnityEngine.UI;
using UnityEngine.EventSystems;

[Serializable]
public class TextField
{
    public float pos_rate_x;
    public float pos_rate_y;

    public float size_rate_w;
    public float size_rate_h;

    public string text;
}


public class TextBubbleDecal : Decal
{

    public InputField InputScript;
    public RectTransform InputRectTransform;
    static float MinThreshold = 15;
    public override void Initialize()
    {
        base.Initialize();
        InputScript = GameObject.Instantiate<GameObject>(Resources.Load<GameObject>("InputField")).GetComponent<InputField>();
        InputRectTransform = InputScript.GetComponent<RectTransform>();
        InputScript.transform.SetParent(this.transform);
        InputScript.transform.localScale = Vector3.one;

        // Text field rates measure y from the top, while anchors measure from the bottom:
        // pos_rate_y 0.2 and size_rate_h 0.3 give an anchor y range of 0.5 to 0.8.
        InputRectTransform.anchorMin = new Vector2(decalInfo.text_field.pos_rate_x, (1 - decalInfo.text_field.pos_rate_y - decalInfo.text_field.size_rate_h));
        InputRectTransform.anchorMax = new Vector2(decalInfo.text_field.pos_rate_x + decalInfo.text_field.size_rate_w, (1 - decalInfo.text_field.pos_rate_y));

        InputRectTransform.offsetMax = Vector2.zero;
        InputRectTransform.offsetMin = Vector2.zero;

        // The text stops catching raycasts after editing, so touches go to the decal until a
        // double-click turns raycasts back on.
        InputScript.onEndEdit.AddListener(t =>
        {
            UnityLogManager.Logger.Log("SSSF:" + t);
            InputScript.textComponent.raycastTarget = false;
        });
        InputScript.text = string.Empty;

        OnDoubleClickDecal = () =>
        {
            InputScript.textComponent.raycastTarget = true;

            EventSystem.current.SetSelectedGameObject(InputScript.gameObject, null);
            InputScript.OnPointerClick(new PointerEventData(EventSystem.current));
        };
    }

    static Vector3 RightSide = new Vector3(1, 0, 0);
    static Vector3 UpSide = new Vector3(0, 1, 0);

    static Vector3 currentRightSide;
    static Vector3 currentUp;
    protected override void Update()
    {
        currentRightSide = transform.rotation * RightSide;
        currentUp = transform.rotation * UpSide;

        // When the decal's right axis has no positive x, the input turns 180 degrees about Y; when
        // its up axis has no positive y, it turns 180 degrees about X.
        int rotationY = currentRightSide.x > 0 ? 0 : 180;
        int rotationX = currentUp.y > 0 ? 0 : 180;

        InputScript.transform.localRotation = Quaternion.Euler(rotationX, rotationY, 0);

        // Below 15 units in either dimension the text is hidden, not shrunk.
        if (InputRectTransform.rect.width < MinThreshold || InputRectTransform.rect.height < MinThreshold)
        {
            InputScript.textComponent.enabled = false;
        }
        else
        {
            InputScript.textComponent.enabled = true;
        }
    }

    public override void Rotate(Vector3 axis, float angle, Space space)
    {
        base.Rotate(axis, angle, space);
    }
}
