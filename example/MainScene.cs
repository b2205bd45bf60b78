// The host's part: the scene "Main" built in code, with the objects and wiring that the scene
// file would hold.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class MainScene
{
    /// <summary>
    /// Each call creates a new camera, event system and canvas tree from nothing. Host calls it
    /// once at start and also registers it as the "Main" scene, so loading that scene runs it again
    /// after the non-persistent roots are destroyed.
    /// </summary>
    public static void Build()
    {
        var cam = new GameObject("Main Camera").AddComponent<Camera>();
        cam.transform.localPosition = new Vector3(0, 0, -10);
        new GameObject("EventSystem").AddComponent<EventSystem>();

        var canvas = new GameObject("Canvas");
        canvas.AddComponent<RectTransform>();
        // Anchors from 0 to 1 stretch this graphic over the whole canvas, and the clear colour
        // keeps it invisible while it still covers every point.
        var touch = Child(canvas, "GlobalTouch").AddComponent<GlobalTouch>();
        touch.rectTransform.anchorMin = Vector2.zero;
        touch.rectTransform.anchorMax = Vector2.one;
        touch.color = Color.clear;

        var basePhoto = new GameObject("BasePhoto");
        basePhoto.transform.SetParent(canvas.transform, false);
        // The four corners are listed bottom-left, top-left, top-right, bottom-right and form a
        // unit square centred on the origin. Only the vertices are set, so the mesh has no UVs.
        basePhoto.AddComponent<MeshFilter>().mesh.vertices = new[] { new Vector3(-0.5f, -0.5f), new Vector3(-0.5f, 0.5f), new Vector3(0.5f, 0.5f), new Vector3(0.5f, -0.5f) };
        // Resources.Load gives null when no file matches the path, so the material can end up with
        // a null shader.
        basePhoto.AddComponent<MeshRenderer>().material = new Material(Resources.Load<Shader>("Shaders/UnlitPhoto"));
        var photoRoot = Child(canvas, "PhotoRoot");

        var panel = Child(canvas, "ControlPanel");
        panel.AddComponent<BoxCollider>();
        Child(panel, "Container");
        var buttonPanel = Child(panel, "ButtonPanel");
        var controlPanel = panel.AddComponent<ControlPanel>();
        // Left top, right top, right bottom, left bottom, bottom centre; the right bottom one turns and zooms.
        UnityEngine.Events.UnityAction[] clicks = { controlPanel.OnClickDelete, controlPanel.OnClickHorizontal, null, controlPanel.OnClickVertical, controlPanel.OnClickEnterText };
        // This builds five buttons named "1" to "5", all at local position (0, 0). The third entry
        // is null, so that button gets no click listener and is the only one marked draggable.
        for (int i = 0; i < clicks.Length; i++)
        {
            var button = Button<ButtonElement>(buttonPanel, (i + 1).ToString(), Vector2.zero, clicks[i]);
            button.isDrageable = clicks[i] == null;
        }

        var scene = canvas.AddComponent<SceneManager>();
        scene.PhotoRoot = photoRoot;
        scene.BasePhoto = basePhoto;
        // The open button and Front share (440, 860). Front sits in the panel that is hidden
        // below, so only one of them shows at a time.
        scene.ChangeDepthOpenBtn = Button<Button>(canvas, "ChangeDepthOpenBtn", new Vector2(440, 860), scene.OnClickChangeDepthOpenBtn).gameObject;
        scene.ChangeDepthPanel = Child(canvas, "ChangeDepthPanel");
        scene.Front = Button<Button>(scene.ChangeDepthPanel, "Front", new Vector2(440, 860), scene.OnClickChangeDepthFront);
        scene.Back = Button<Button>(scene.ChangeDepthPanel, "Back", new Vector2(440, 760), scene.OnClickChangeDepthBack);
        Button<Button>(scene.ChangeDepthPanel, "Close", new Vector2(440, 660), scene.OnClickChangeDepthCloseBtn);
        // The panel is deactivated only after its three buttons exist, so the scene starts with it
        // closed.
        scene.ChangeDepthPanel.SetActive(false);
        scene.CurrSelection = controlPanel;
    }

    /// <summary>
    /// Parenting with worldPositionStays false means any position or size set afterwards is
    /// relative to the parent.
    /// </summary>
    static GameObject Child(GameObject parent, string name)
    {
        var obj = new GameObject(name);
        obj.AddComponent<RectTransform>().SetParent(parent.transform, false);
        return obj;
    }

    /// <summary>
    /// This makes a square Image, ControlPanel.buttonWidth on each side, and adds the button type T
    /// to it. A null onClick adds no listener.
    /// </summary>
    static T Button<T>(GameObject parent, string name, Vector2 position, UnityEngine.Events.UnityAction onClick) where T : Button
    {
        var obj = Child(parent, name);
        var image = obj.AddComponent<Image>();
        image.rectTransform.sizeDelta = new Vector2(ControlPanel.buttonWidth, ControlPanel.buttonWidth);
        image.transform.localPosition = position;
        var button = obj.AddComponent<T>();
        if (onClick != null)
        {
            button.onClick.AddListener(onClick);
        }
        return button;
    }
}
