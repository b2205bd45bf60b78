/*
 * Spawns the ControlFrame prefab from Resources, names it, puts it under the given parent keeping
 * its local layout, and stores its CurrentSelection component in the static Instance.
 */
using UnityEngine;
using System.Linq;
using Pelrivo;

public class CurrentSelection : MonoBehaviour
{
    public static CurrentSelection Instance;

    Camera camera;

    // Use this for initialization
    void Start()
    {
        camera = Camera.allCameras.First();
    }

    public static GameObject Create(GameObject parent, string iconPath)
    {
        GameObject obj = GameObject.Instantiate(Resources.Load<GameObject>("ControlFrame"));
        obj.gameObject.name = "CurrentSelection";
        if (parent)
            obj.transform.SetParent(parent.transform, false);
        Instance = obj.GetComponent<CurrentSelection>();

        return obj;
    }
}
