/*
 * Touch-editing tests that feed the host touch, release, wait and type lines through Session, then
 * check decal transforms, ControlPanel selection and frame, ButtonElement buttons and the layer
 * order in SceneManager.Photo. Tests build their scene with With, and each disposes its session
 * afterwards.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Touch editing through the host's touch, release and type lines; points are given from the screen's centre.</summary>
public class TouchTests
{
    /// <summary>
    /// Even indices are x and get 540, odd ones are y and get 960, so Touch(0, -700) gives "touch
    /// 540 260" and Touch(-100, 0, 100, 0) gives two fingers, "touch 440 960 640 960".
    /// </summary>
    static string Touch(params float[] xy) { return "touch " + string.Join(" ", xy.Select((v, i) => v + (i % 2 == 0 ? 540 : 960))); }

    static void Tap(Session s, float x, float y) { s.Send(Touch(x, y), "release"); }

    /// <summary>A scene with the given decals added in turn (a round sticker for type 1); the last is selected.</summary>
    static Session With(out Decal[] decals, params int[] ids)
    {
        var s = new Session();
        s.Send("InitUnityScene " + Session.Decals);
        // Pixels inside the circle of radius 20 (400 = 20²) about the image centre are opaque; the
        // corners are transparent.
        var round = s.Image("round.png", 40, 40, (x, y) => (x - 19.5f) * (x - 19.5f) + (y - 19.5f) * (y - 19.5f) < 400);
        var square = s.Image("square.png", 40, 40);
        foreach (var id in ids) s.Send("AddSubImage " + id + "," + (id == 1 ? round : square));
        // Read after all adds, so the array follows the layer order.
        decals = SceneManager.Instance.Photo.layers.Select(l => l.DecalScript).ToArray();
        return s;
    }

    [Fact]
    public void TapSelectsADecalAndPassesThroughItsTransparentPixels()
    {
        using (var s = With(out var d, 1, 1))
        {
            d[0].transform.localPosition = new Vector3(150, 150);
            // A tap on empty space first clears the selection that With left on d[1], so the next
            // tap must be resolved by hit testing.
            Tap(s, 0, -700);
            // This point is inside d[1]'s square but 141 from its centre, in a transparent corner
            // of the round image, so the tap reaches d[0] underneath.
            Tap(s, 100, 100);
            Assert.Same(d[0], ControlPanel.Instance.editDecal);
            d[1].transform.localRotation = Quaternion.Euler(0, 0, 45);
            Tap(s, 0, 0);
            Assert.Same(d[1], ControlPanel.Instance.editDecal);
            // 216·√2 + 64 ≈ 369.47, checked to two decimal places.
            Assert.Equal(216 * System.Math.Sqrt(2) + 64, ControlPanel.Instance.RectTran.sizeDelta.x, 2);
        }
    }

    [Fact]
    public void FrameKeepsItsButtonsOnScreen()
    {
        using (var s = With(out var d, 1))
        {
            // This places the decal near the bottom-right corner, where the frame buttons would
            // otherwise fall off screen.
            d[0].transform.localPosition = new Vector3(520, -950);
            s.Send("wait 0.1");
            foreach (var button in ButtonElement.Buttons.Take(4))
            {
                var p = button.transform.localPosition + ControlPanel.Instance.transform.localPosition;
                Assert.InRange(p.x, -540 + 48, 540 - 48);
                Assert.InRange(p.y, -960 + 48, 960 - 48);
            }
            // Button 1's x plus the decal's 520 lands exactly on the 48-pixel right margin, 492.
            Assert.Equal(540 - 48, ButtonElement.Buttons[1].transform.localPosition.x + 520);
            Assert.Equal(-960 + 144, ButtonElement.Buttons[0].transform.localPosition.y - 950);
        }
    }

    [Fact]
    public void SmallDecalGetsTheMinimumFrame()
    {
        using (var s = With(out var d, 1))
        {
            // Even a 50 × 100 decal gets a 239 × 239 frame, which is 175 + 64 on both sides.
            d[0].SetSize(50, 100);
            s.Send("wait 0.1");
            Assert.Equal(new[] { 175f + 64, 175f + 64 }, new[] { ControlPanel.Instance.width, ControlPanel.Instance.height });
        }
    }

    [Fact]
    public void OneFingerDragMovesTheSelectedDecalByItsTravelAndTapsMoveNothing()
    {
        using (var s = With(out var d, 1))
        {
            // The finger moves a total of (60, 80) from its first point, and both the decal and
            // the frame follow by that amount.
            s.Send(Touch(0, 0), Touch(30, 40), Touch(60, 80), "release");
            Assert.Equal(new Vector2(60, 80), (Vector2)d[0].transform.localPosition);
            Assert.Equal(60, ControlPanel.Instance.transform.localPosition.x);
            // These taps land 150 above and below the decal's new centre, and the decal stays put.
            Tap(s, 60, 230);
            Tap(s, 60, -70);
            Assert.Equal(new Vector2(60, 80), (Vector2)d[0].transform.localPosition);
        }
    }

    [Fact]
    public void PinchZoomsAndTwistTurns()
    {
        using (var s = With(out var d, 1))
        {
            // The two fingers go from 200 apart to 300 apart.
            s.Send(Touch(-100, 0, 100, 0), Touch(-150, 0, 150, 0));
            Assert.Equal(216 * 2, d[0].width, 3);
            // c and n keep the fingers 300 apart, but on a line turned 10 degrees.
            float c = 150 * (float)System.Math.Cos(10 * Mathf.Deg2Rad), n = 150 * (float)System.Math.Sin(10 * Mathf.Deg2Rad);
            s.Send(Touch(-c, -n, c, n), "release");
            Assert.Equal(10 * Mathf.PI / 2, d[0].transform.localEulerAngles.z, 2);
        }
    }

    [Fact]
    public void PinchNeverZoomsUnder35Pixels()
    {
        using (var s = With(out var d, 1))
        {
            d[0].SetSize(40, 40);
            // The last step, to 150 apart, would make the 40-pixel side 30, below 35, so the size
            // stays where the second step left it.
            s.Send(Touch(-100, 0, 100, 0), Touch(-99, 0, 99, 0), Touch(-75, 0, 75, 0));
            Assert.Equal(40 * 0.98f, d[0].width, 3);
            Assert.Equal(40 * 0.98f, d[0].height, 3);
        }
    }

    [Fact]
    public void DraggingTheCornerButtonTurnsAndZoomsAboutTheCentre()
    {
        using (var s = With(out var d, 1))
        {
            // The first touch is on the corner button at (108, -108). Dragging it to (162, -162)
            // moves it 54·√2 further from the centre.
            s.Send("wait 0.1", Touch(108, -108), Touch(162, -162));
            Assert.Equal(216 * (1 + 0.54 * System.Math.Sqrt(2)), d[0].width, 2);
            // Swinging the button from -45° to +45° about the centre turns the decal by 90°, and
            // its position stays at zero.
            s.Send(Touch(162, 162), "release");
            Assert.Equal(90 * Mathf.PI / 2, d[0].transform.localEulerAngles.z, 2);
            Assert.Equal(Vector3.zero, d[0].transform.localPosition);
        }
    }

    [Fact]
    public void QuickTapOnEmptySpaceClearsTheSelection()
    {
        using (var s = With(out var d, 1))
        {
            // A held touch of one second on empty space keeps the selection. Only the quick tap
            // that follows clears it.
            s.Send(Touch(0, -700), "wait 1", "release");
            Assert.Same(d[0], ControlPanel.Instance.editDecal);
            Tap(s, 0, -700);
            Assert.Null(ControlPanel.Instance.editDecal);
            Assert.False(ControlPanel.Instance.gameObject.activeSelf);
        }
    }

    [Fact]
    public void FrameButtonsFlipAndDelete()
    {
        using (var s = With(out var d, 1, 1))
        {
            s.Send("wait 0.1");
            // The upper-right button flips the selected decal by 180° about y.
            Tap(s, 108, 108);
            Assert.Equal(180, d[1].transform.localEulerAngles.y, 3);
            Tap(s, -108, -108);
            Assert.False(ButtonElement.Buttons[4].gameObject.activeSelf);
            var rotation = s.Save()["layers"][1]["rotation"];
            // The saved JSON reports the flip as rotation (0, 0, 180), rounded to three places.
            Assert.Equal(new[] { 0f, 0f, 180f }, new[] { "x", "y", "z" }.Select(a => (float)System.Math.Round((float)rotation[a], 3)));
            Tap(s, 0, 0);
            s.Send("wait 0.1");
            Tap(s, -108, 108);
            // Unity's bool conversion of a destroyed object is false.
            Assert.False(d[1]);
            Assert.Single(SceneManager.Instance.Photo.layers);
        }
    }

    [Fact]
    public void TextButtonAndDoubleTapStartTextEntry()
    {
        using (var s = With(out var d, 5))
        {
            s.Send("wait 0.1");
            // (0, -216) is where this decal's text button sits.
            Tap(s, 0, -216);
            s.Send("type Hello");
            Assert.Equal("Hello", (string)s.Save()["layers"][0]["text"]);
            // The one-second wait keeps the two following taps apart from the earlier one, so they
            // count as a double tap.
            s.Send("wait 1");
            Tap(s, 0, 0);
            Tap(s, 0, 0);
            s.Send("type Again");
            Assert.Equal("Again", ((TextBubbleDecal)d[0]).InputScript.text);
        }
    }

    [Fact]
    public void DepthPanelOrdersTheSelectedLayer()
    {
        using (var s = With(out var d, 1, 1))
        {
            var scene = SceneManager.Instance;
            // (440, 860) first opens the panel. Once it is open, 860 moves the layer to the front,
            // 760 to the back, and 660 closes the panel.
            Tap(s, 440, 860);
            Assert.True(scene.ChangeDepthPanel.activeSelf);
            Assert.False(scene.ChangeDepthOpenBtn.activeSelf);
            Tap(s, 440, 760);
            Assert.Equal(new[] { d[1], d[0] }, scene.Photo.layers.Select(l => l.DecalScript));
            Assert.False(scene.Back.interactable);
            // A second back tap leaves the order unchanged.
            Tap(s, 440, 760);
            Assert.Same(d[1], scene.Photo.layers[0].DecalScript);
            Tap(s, 440, 860);
            Assert.Equal(new[] { d[0], d[1] }, scene.Photo.layers.Select(l => l.DecalScript));
            Assert.False(scene.Front.interactable);
            Tap(s, 440, 660);
            Assert.False(scene.ChangeDepthPanel.activeSelf);
            Assert.True(scene.ChangeDepthOpenBtn.activeSelf);
        }
    }

    [Fact]
    public void ButtonElementPressesAndLongPressesOnce()
    {
        using (var s = With(out _, 1))
        {
            int presses = 0, longPresses = 0;
            // Button 2 is the corner handle at (108, -108).
            var handle = ButtonElement.Buttons[2];
            handle.onPress.AddListener(() => presses++);
            handle.onLongPress.AddListener(() => longPresses++);
            // Half a second of holding is not yet a long press. By 1.5 s exactly one long press
            // has fired.
            s.Send("wait 0.1", Touch(108, -108), "wait 0.5");
            Assert.Equal(0, longPresses);
            s.Send("wait 1");
            Assert.Equal(1, longPresses);
            s.Send("release");
            int held = presses;
            s.Send("wait 0.5");
            // Presses repeat while the handle is held, between 45 and 50 of them, and none arrive
            // after the release.
            Assert.InRange(held, 45, 50);
            Assert.Equal(held, presses);
        }
    }
}
