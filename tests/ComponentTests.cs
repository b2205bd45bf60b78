/*
 * Drives the parts directly, with no host message, and advances the frame loop by hand with
 * PlayerLoop.RunFrame so that each assertion sees a known number of frames. Most cases run inside
 * a Session, which builds the scene; the touch case resets the player loop itself and feeds finger
 * positions through Input. Animation is checked by sampling the first UV of a mesh once per frame,
 * so each expected list reads as the order of the sheet cells shown. Other cases check camera
 * choice, the CurrentSelection singleton and how the control panel is clamped.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>The parts that have no host message of their own, used as the program would use them.</summary>
public class ComponentTests
{
    /// <summary>
    /// A 2×2 sheet of 10-pixel cells with 4 frames over 0.4 s, so each cell covers 0.1 s and cell
    /// UVs step by 0.5. The top-left cell starts at (0, 0.5) because v grows upward.
    /// </summary>
    const string Sheet = "\"cell_width\":10,\"cell_height\":10,\"numX\":2,\"numY\":2,\"totalframe\":4,\"duration\":0.4";

    /// <summary>The first UV of each new cell that the frames show, in turn.</summary>
    static List<Vector2> Cells(System.Func<Vector2> uv, int frames)
    {
        var seen = new List<Vector2>();
        for (int i = 0; i < frames; i++)
        {
            // A value is recorded only when it differs from the last one recorded, so a held cell
            // counts once and a cell shown again after another is recorded again. The first sample
            // is taken before any frame runs.
            if (seen.Count == 0 || !seen.Last().Equals(uv())) seen.Add(uv());
            PlayerLoop.RunFrame(Host.FrameTime);
        }
        return seen;
    }

    static Vector2 V(float x, float y) { return new Vector2(x, y); }

    [Fact]
    public void AnimationDecalPlaysItsCellsStopsWhileSelectedAndLoops()
    {
        using (var s = new Session())
        {
            // Id 6 plays the sheet across rows and does not loop; id 7 plays down columns and
            // loops.
            s.Send("InitUnityScene [{\"id\":6,\"type\":6,\"size_rate_w\":0.2,\"sequence\":{" + Sheet + ",\"isvertical\":0,\"isloop\":0}},"
                + "{\"id\":7,\"type\":6,\"size_rate_w\":0.2,\"sequence\":{" + Sheet + ",\"isvertical\":1,\"isloop\":1}}]");
            var sheet = s.Image("sheet.png", 20, 20);
            // This decal is made straight from the stored info and stands outside the photo, so
            // the decals added by message below still sit at layer indexes 0 and 1.
            var idle = new GameObject("idle").AddComponent<AnimationDecal>();
            idle.decalInfo = DecalManager.Instance.DecalInfoDic[6];
            idle.Initialize();
            PlayerLoop.RunFrame(Host.FrameTime);
            s.Send("AddSubImage 6," + sheet, "wait 0.2", "touch 540 100", "release");
            var horizontal = (AnimationDecal)SceneManager.Instance.Photo.layers[0].DecalScript;
            // Thirty frames cover far more than 0.4 s, yet only the four cells appear, in row
            // order, so the non-looping decal stays on its last cell.
            Assert.Equal(new[] { V(0, 0.5f), V(0.5f, 0.5f), V(0, 0), V(0.5f, 0) }, Cells(() => horizontal.workerMesh.uv[0], 30));
            // m_UVRect is private, so it is read by reflection. It holds the last cell: x 0.5, y
            // 0, with a size of half the sheet each way.
            var uvRect = (Rect)typeof(Decal).GetField("m_UVRect", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(horizontal);
            Assert.Equal(new Rect(0.5f, 0, 0.5f, 0.5f), uvRect);

            s.Send("AddSubImage 7," + sheet, "wait 0.2", "touch 540 100", "release");
            var vertical = (AnimationDecal)SceneManager.Instance.Photo.layers[1].DecalScript;
            // The column order is (0,0.5), (0,0), (0.5,0.5), (0.5,0), and the fifth entry shows
            // the loop wrapping back to the first cell.
            Assert.Equal(new[] { V(0, 0.5f), V(0, 0), V(0.5f, 0.5f), V(0.5f, 0), V(0, 0.5f) }, Cells(() => vertical.workerMesh.uv[0], 17));
            ControlPanel.Instance.SelectOne(vertical);
            // While the decal is selected it holds one cell for all 12 frames.
            Assert.Single(Cells(() => vertical.workerMesh.uv[0], 12));
            ControlPanel.Instance.SelectOne(null);
            Assert.Equal(new[] { V(0, 0.5f), V(0, 0) }, Cells(() => vertical.workerMesh.uv[0], 5));
            ControlPanel.Instance.SelectOne(vertical);
            ControlPanel.Instance.SelectOne(null);
            // Selecting and then deselecting with no frame in between: the first sample still
            // shows the cell from before, (0,0). The next samples run from (0,0.5) on, so the
            // animation started from its first cell again.
            Assert.Equal(new[] { V(0, 0), V(0, 0.5f), V(0, 0), V(0.5f, 0.5f) }, Cells(() => vertical.workerMesh.uv[0], 12));
        }
    }

    [Fact]
    public void SimpleSequenceFramePlaysAWideSheetLikeAnimationDecalPausesAndStops()
    {
        using (new Session())
        {
            // A 4×2 sheet with 8 frames over 0.8 s, so u steps by 0.25 and each cell lasts 0.1 s.
            const string wide = "\"cell_width\":10,\"cell_height\":10,\"numX\":4,\"numY\":2,\"totalframe\":8,\"duration\":0.8,\"isloop\":0";
            string json = "{" + wide + ",\"isvertical\":0}";
            var all = new[] { V(0, 0.5f), V(0.25f, 0.5f), V(0.5f, 0.5f), V(0.75f, 0.5f), V(0, 0), V(0.25f, 0), V(0.5f, 0), V(0.75f, 0) };
            // The same JSON is supplied three ways: as a deserialized sequence on the DecalInfo,
            // as the sequenceInfo string, and as a TextAsset. Each way must lead to the same
            // playback below.
            var sources = new System.Action<SimpleSequenceFrame>[]
            {
                f => f.Initialize(new DecalInfo { sequence = Newtonsoft.Json.JsonConvert.DeserializeObject<SequenceFrameInfo>(json) }, new Texture2D(40, 20)),
                f => { f.sequenceInfo = json; f.Initialize(new DecalInfo(), new Texture2D(40, 20)); },
                f => { f.textAsset = new TextAsset(json); f.Initialize(new DecalInfo(), new Texture2D(40, 20)); },
            };
            foreach (var initialize in sources)
            {
                var frame = Sprite(initialize, out var mesh);
                // The 40-pixel width shows that the texture given to Initialize is the one on the
                // renderer.
                Assert.Equal(40, frame.GetComponent<Renderer>().material.mainTexture.width);
                frame.Play();
                Assert.Equal(new[] { V(0, 0.5f), V(0.25f, 0.5f) }, Cells(() => mesh.uv[0], 5));
                frame.Pause();
                Assert.Single(Cells(() => mesh.uv[0], 6));
                frame.Play();
                // After the pause, playback resumes from the second cell and ends on the last one
                // without looping.
                Assert.Equal(all.Skip(1), Cells(() => mesh.uv[0], 30));
                frame.Stop();
                frame.Play();
                // Stop followed by Play starts again from the first cell.
                Assert.Equal(all.Take(3), Cells(() => mesh.uv[0], 10));
                frame.Stop();
                frame.Play();
                Assert.Equal(all, Cells(() => mesh.uv[0], 34));
                frame.Play();
                // Calling Play after the sequence has finished sets the first cell at once, before
                // any frame runs.
                Assert.Equal(V(0, 0.5f), mesh.uv[0]);
            }
            Sprite(f => { f.sequenceInfo = "{" + wide + ",\"isvertical\":1}"; f.Initialize(new DecalInfo(), new Texture2D(40, 20)); }, out var down).Play();
            // When the sheet is vertical, the order runs down each column before moving to the
            // next column.
            Assert.Equal(new[] { V(0, 0.5f), V(0, 0), V(0.25f, 0.5f), V(0.25f, 0), V(0.5f, 0.5f), V(0.5f, 0), V(0.75f, 0.5f), V(0.75f, 0) }, Cells(() => down.uv[0], 30));
        }
    }

    static SimpleSequenceFrame Sprite(System.Action<SimpleSequenceFrame> initialize, out Mesh mesh)
    {
        // The renderer and mesh filter are added before SimpleSequenceFrame, so they already exist
        // when it initializes. The returned mesh is the one whose UVs the tests sample.
        var obj = new GameObject("sprite");
        obj.AddComponent<MeshRenderer>();
        mesh = obj.AddComponent<MeshFilter>().mesh;
        var frame = obj.AddComponent<SimpleSequenceFrame>();
        initialize(frame);
        return frame;
    }

    [Fact]
    public void WebCamManagerOpensThePickedCameraAndWebCameraScriptTheFront()
    {
        using (new Session())
        {
            WebCamTexture opened = null;
            // OpenCamera runs as a coroutine, so the callback has fired only after the next frame.
            // With no second argument it opens the back camera at a requested width of 1080.
            Pelrivo.CoroutineManager.Instance.DoAction(WebCamManager.Instance.OpenCamera(t => opened = t));
            PlayerLoop.RunFrame(Host.FrameTime);
            Assert.Equal("Back Camera", opened.deviceName);
            Assert.True(WebCamManager.Instance.IsPlaying);
            Assert.Equal(1080, opened.requestedWidth);
            // Passing false opens the front camera, and Texture then refers to that new texture.
            Pelrivo.CoroutineManager.Instance.DoAction(WebCamManager.Instance.OpenCamera(t => opened = t, false));
            PlayerLoop.RunFrame(Host.FrameTime);
            Assert.Same(opened, WebCamManager.Instance.Texture);
            Assert.Equal("Front Camera", opened.deviceName);
            WebCamManager.Instance.Pause();
            Assert.False(WebCamManager.Instance.IsPlaying);
            WebCamManager.Instance.Play();
            Assert.True(WebCamManager.Instance.IsPlaying);
            WebCamManager.Instance.Stop();
            Assert.False(WebCamManager.Instance.IsPlaying);

            var view = new GameObject("camera view");
            view.AddComponent<MeshRenderer>();
            view.AddComponent<WebCameraScript>();
            // One frame lets WebCameraScript put a playing front-camera texture on the renderer's
            // material.
            PlayerLoop.RunFrame(Host.FrameTime);
            var front = (WebCamTexture)view.GetComponent<Renderer>().material.mainTexture;
            Assert.Equal("Front Camera", front.deviceName);
            Assert.True(front.isPlaying);
        }
    }

    [Fact]
    public void CurrentSelectionCreateMakesTheFrame()
    {
        using (new Session())
        {
            // Both arguments are null here. The result must be named CurrentSelection, be findable
            // by that name and be the registered Instance.
            var obj = CurrentSelection.Create(null, null);
            Assert.Equal("CurrentSelection", obj.name);
            Assert.Same(obj.GetComponent<CurrentSelection>(), CurrentSelection.Instance);
            Assert.Same(obj, GameObject.Find("CurrentSelection"));
        }
    }

    [Fact]
    public void DetectTouchMovementReportsPanPinchAndTurn()
    {
        PlayerLoop.Reset();
        // The zoom and rotate handlers are cleared, so the two-finger calls below run while no
        // handler is attached for them. OnMove keeps whatever it held.
        DetectTouchMovement.OnZoom = DetectTouchMovement.OnRotate = null;
        Input.SetTouches(V(0, 0), V(100, 0));
        DetectTouchMovement.Calculate();
        Input.SetTouches(V(0, 0), V(0, 200));
        DetectTouchMovement.Calculate();
        PlayerLoop.Reset();
        DetectTouchMovement.Calculate();
        Vector2 moved = Vector2.zero;
        float zoom = 0, turn = 0;
        DetectTouchMovement.OnMove = v => moved += v;
        DetectTouchMovement.OnZoom = f => zoom += f;
        DetectTouchMovement.OnRotate = f => turn += f;
        Input.SetTouches(V(100, 100));
        DetectTouchMovement.Calculate();
        Input.SetTouches(V(130, 140));
        // A single finger moving from (100,100) to (130,140) sums to a pan of (30,40).
        DetectTouchMovement.Calculate();
        Assert.Equal(V(30, 40), moved);
        Input.SetTouches(V(130, 140), V(330, 140));
        DetectTouchMovement.Calculate();
        Input.SetTouches(V(130, 140), V(430, 140));
        // The distance between the fingers grows from 200 to 300, and the summed zoom is expected
        // to be 1.
        DetectTouchMovement.Calculate();
        Assert.Equal(1f, zoom, 4);
        Input.SetTouches(V(130, 140), V(130, 440));
        DetectTouchMovement.Calculate();
        // The line between the two fingers turns a quarter turn, from +x to +y, at a fixed
        // distance of 300. The pan is still (30,40), so two-finger moves add no pan.
        Assert.Equal(90 * Mathf.PI / 2, turn, 3);
        Assert.Equal(V(30, 40), moved);
        // The touches are released so that no fingers are left for later cases.
        Input.ReleaseTouches();
    }

    [Fact]
    public void DetectCollideKeepsTheFrameInsideTheMoveArea()
    {
        using (new Session())
        {
            var panel = ControlPanel.Instance;
            panel.transform.localPosition = Vector3.zero;
            // A point past the right edge is clamped to x = 540 − 178 = 362. The point given with
            // false is built in world space from the parent's local point, and it is clamped to
            // −362. A point inside the area is kept as it is.
            panel.DetectCollide(new Vector3(500, 100), true);
            Assert.Equal(new Vector3(540 - 178, 100, 0).ToString(), panel.transform.localPosition.ToString());
            panel.DetectCollide(panel.transform.parent.TransformPoint(new Vector3(-500, 100)), false);
            Assert.Equal(new Vector3(-540 + 178, 100, 0).ToString(), panel.transform.localPosition.ToString());
            panel.DetectCollide(new Vector3(10, 20), true);
            Assert.Equal(new Vector3(10, 20, 0).ToString(), panel.transform.localPosition.ToString());
        }
    }
}
