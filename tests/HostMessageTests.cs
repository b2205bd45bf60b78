/*
 * Sends the host's text messages through a Session, each one a message name followed by its
 * arguments, and then checks the scene's singletons and the app calls that the stub app printed,
 * collected in AppCalls. Started gives most cases a scene with the session's decal list and a
 * 30×20 base photo. Cases that involve downloads use a local HttpServer that answers with given
 * statuses and counts requests, and they wait with Until or with a "wait" message. Saving is
 * checked through the JSON returned by Save.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The app's messages to CommonApi, sent through example/'s host.</summary>
public class HostMessageTests
{
    /// <summary>
    /// The material is read again on every call because ClearUnityScene replaces
    /// SceneManager.Instance.
    /// </summary>
    static Material BaseMaterial { get { return SceneManager.Instance.BasePhoto.GetComponent<Renderer>().material; } }

    static Session Started(out string photo)
    {
        var s = new Session();
        photo = s.Image("photo.png", 30, 20);
        s.Send("InitUnityScene " + Session.Decals, "SetBaseImage " + s.Dir + "," + photo);
        return s;
    }

    [Fact]
    public void InitUnitySceneKeepsDecalInfoById()
    {
        using (var s = new Session())
        {
            s.Send("InitUnityScene " + Session.Decals);
            // The decal list is kept by id; id 6 carries a sequence of 4 frames.
            Assert.Equal(new[] { 1, 5, 6 }, DecalManager.Instance.DecalInfoDic.Keys.OrderBy(k => k));
            Assert.Equal(4, DecalManager.Instance.DecalInfoDic[6].sequence.totalframe);
        }
    }

    [Fact]
    public void SetBaseImageFromFileOnAFreshSceneAppliesTheFilter()
    {
        using (var s = Started(out _))
        {
            Assert.Equal(30, BaseMaterial.mainTexture.width);
            Assert.Equal("UnlitPhoto(Clone)", BaseMaterial.shader.name);
            Assert.DoesNotContain(s.AppCalls, c => c.StartsWith("SendError"));
            var tex = new Texture2D(3, 3);
            SceneManager.Instance.SetBaseImage(tex);
            // Passing a texture directly puts that same object on the base material.
            Assert.Same(tex, BaseMaterial.mainTexture);
        }
    }

    [Fact]
    public void SetBaseImageFromHttpRetriesUntilItLoads()
    {
        using (var s = new Session())
        using (var server = new HttpServer(File.ReadAllBytes(s.Image("web.png", 12, 7)), 500, 200))
        {
            s.Send("SetBaseImage " + s.Dir + "," + server.Url + "web.png");
            s.Until(() => BaseMaterial.mainTexture != null);
            Assert.Equal(12, BaseMaterial.mainTexture.width);
            Assert.Equal(2, server.Requests);
        }
    }

    [Fact]
    public void AddSubImageFromHttpLandsWhileTheHostWaits()
    {
        using (var s = Started(out _))
        using (var server = new HttpServer(File.ReadAllBytes(s.Image("web.png", 40, 20)), 200))
        {
            // The 0.5 s wait lets the download finish, and the saved JSON then holds one layer
            // with objectId 1.
            s.Send("AddSubImage 1," + server.Url + "web.png", "wait 0.5");
            Assert.Single(SceneManager.Instance.Photo.layers);
            Assert.Equal(1, (int)s.Save()["layers"][0]["objectId"]);
        }
    }

    [Fact]
    public void AddSubImageMakesEachTypeOnTopAndSelected()
    {
        using (var s = Started(out _))
        {
            var sticker = s.Image("sticker.png", 40, 20);
            s.Send("AddSubImage 1," + sticker, "AddSubImage 5," + sticker, "AddSubImage 6," + sticker);
            var decals = SceneManager.Instance.Photo.layers.Select(l => l.DecalScript).ToArray();
            // Width 216 with the 40×20 image's 2:1 aspect gives a height of 108. The animation
            // decal comes out square at 216.
            Assert.Equal(new[] { 216f, 108f }, new[] { decals[0].width, decals[0].height });
            Assert.IsType<TextBubbleDecal>(decals[1]);
            var field = ((TextBubbleDecal)decals[1]).InputRectTransform;
            Assert.Equal(new Vector2(0.1f, 0.3f), field.anchorMin);
            Assert.Equal(0.9f, field.anchorMax.x, 5);
            Assert.Equal(0.8f, field.anchorMax.y, 5);
            Assert.Equal(new[] { 216f, 216f }, new[] { decals[2].width, decals[2].height });
            // Sibling order follows the order the decals were added, and the last one added is
            // selected.
            Assert.Equal(new[] { 0, 1, 2 }, decals.Select(d => d.transform.GetSiblingIndex()));
            Assert.Same(decals[2], ControlPanel.Instance.editDecal);
            Assert.Equal("UnlitDecal(Clone)", decals[0].material.shader.name);
            Assert.Same(decals[0].mainTexture, decals[1].mainTexture);

            // The file is deleted first, so the chroma-key decal's texture, which is the same
            // object as the first decal's, has to come from the texture cache.
            File.Delete(sticker);
            s.Send("InitUnityScene [{\"id\":2,\"type\":1,\"size_rate_w\":0.2,\"chroma_enable\":true,\"alpha_color\":\"00ff00\"}]", "AddSubImage 2," + sticker);
            var keyed = SceneManager.Instance.Photo.layers[3].DecalScript;
            Assert.Equal("ChromaKeyDecal(Clone)", keyed.material.shader.name);
            Assert.Same(decals[0].mainTexture, keyed.mainTexture);
            PhotoManager.Instance.TextureDic.Clear();
            Texture2D again = null;
            PhotoManager.Instance.AsyncAddTexture(sticker, t => again = t, e => Assert.Fail(e));
            // The callback has already run by the time AsyncAddTexture returns, even after the
            // cache was cleared.
            Assert.Equal(40, again.width);
        }
    }

    [Fact]
    public void SaveImageLayerWritesTheFramesAndSendsThePhoto()
    {
        using (var s = Started(out _))
        {
            s.Send("AddSubImage 5," + s.Image("bubble.png", 20, 20), "AddSubImage 6," + s.Image("sheet.png", 20, 20));
            SceneManager.Instance.Photo.layers[0].DecalScript.transform.localPosition = new Vector3(108, -216);
            var photo = s.Save();
            Assert.Equal(5, photo["sequence_path"].Count());
            foreach (var path in photo["result_path"].Concat(photo["sequence_path"]).Select(p => (string)p))
            {
                var shot = new Texture2D(1, 1);
                Assert.True(shot.LoadImage(File.ReadAllBytes(path)));
                // Every saved result and sequence image is 1080×1920.
                Assert.Equal(new[] { 1080, 1920 }, new[] { shot.width, shot.height });
            }
            var layer = photo["layers"][0];
            // The local position (108, −216) is divided by 1080 to give (0.1, −0.2).
            Assert.Equal(new[] { 0.1f, -0.2f }, new[] { (float)layer["pos"]["x"], (float)layer["pos"]["y"] });
            Assert.Equal(0.4f, (float)layer["pic_size_rate_w"], 4);
            Assert.Equal(new[] { 0, 1 }, photo["layers"].Select(l => (int)l["depth"]));
            Assert.Equal("", (string)layer["text"]);
            Assert.Equal("0", (string)photo["filter_id"]);
        }
    }

    [Fact]
    public void SaveImageLayerWithoutAnimationWritesOneFrame()
    {
        using (var s = Started(out _))
        {
            s.Send("AddSubImage 1," + s.Image("sticker.png", 20, 20));
            Assert.Single(s.Save()["sequence_path"]);
        }
    }

    [Fact]
    public void LoadPhotoBringsBackTheLayersThenTellsTheApp()
    {
        string json;
        using (var s = Started(out _))
        {
            s.Send("AddSubImage 1," + s.Image("a.png", 20, 10), "AddSubImage 5," + s.Image("b.png", 20, 20));
            var first = SceneManager.Instance.Photo.layers[0].DecalScript;
            first.transform.localPosition = new Vector3(54, 108);
            first.transform.localRotation = Quaternion.Euler(0, 0, 30);
            first.SetSize(324, 162);
            ((TextBubbleDecal)SceneManager.Instance.Photo.layers[1].DecalScript).InputScript.text = "hi";
            s.Send("SwitchShaderFilter 3", "TweenFilter 0.25");
            json = SceneManager.Instance.Photo.ToString();

            s.Send("ClearUnityScene", "wait 0.1", "LoadPhoto " + json);
            // The scene loads asynchronously, so the test waits for the app to be told. The 3 and
            // 0.25 come from the filter and tween sent before saving.
            s.Until(() => s.AppCalls.Last().StartsWith("CallSendOnSelectDecal"));
            Assert.Equal("CallSendOnSelectDecal 1 3 0.25", s.AppCalls.Last());
            var layers = SceneManager.Instance.Photo.layers;
            var decal = layers[0].DecalScript;
            Assert.Equal(new Vector2(54, 108), (Vector2)decal.transform.localPosition);
            Assert.Equal(30f, decal.transform.localEulerAngles.z, 3);
            // Position, 30° rotation, the 324×162 size, the bubble's text and the layer order all
            // survive the round trip through the photo JSON.
            Assert.Equal(new[] { 324f, 162f }, new[] { decal.width, decal.height });
            Assert.Equal("hi", ((TextBubbleDecal)layers[1].DecalScript).InputScript.text);
            Assert.Equal(new[] { 0, 1 }, layers.Select(l => l.DecalScript.transform.GetSiblingIndex()));
            Assert.Equal(30, BaseMaterial.mainTexture.width);
        }
    }

    [Fact]
    public void FiltersSwitchTweenAndReportToTheApp()
    {
        using (var s = Started(out _))
        {
            s.Send("SwitchShaderFilter 2", "TweenFilter 0.75", "GetFilterInfo");
            Assert.Equal("Contrast(Clone)", BaseMaterial.shader.name);
            // Filter 2 uses the Contrast shader; after a tween of 0.75 its _Contrast value is
            // expected to be 1.5.
            Assert.Equal(1.5f, BaseMaterial.GetFloat("_Contrast"));
            Assert.Equal("CallSendOnSelectDecal 1 2 0.75", s.AppCalls.Last());
        }
    }

    [Fact]
    public void ClearUnitySceneLoadsMainAgainAndKeepsTheDecalList()
    {
        using (var s = Started(out _))
        {
            var scene = SceneManager.Instance;
            var api = GameObject.Find("CommonApi");
            s.Send("SwitchShaderFilter 2", "ClearUnityScene");
            // The reload completes only after a frame. The old SceneManager then compares false as
            // destroyed, and a second EngineInitializedCallback appears.
            PlayerLoop.RunFrame(Host.FrameTime);
            Assert.False(scene);
            Assert.NotSame(scene, SceneManager.Instance);
            Assert.Equal(2, s.AppCalls.Count(c => c == "EngineInitializedCallback"));
            // CommonApi and the decal list outlive the reload, while the filter goes back to id 0.
            Assert.Same(api, GameObject.Find("CommonApi"));
            Assert.Equal("0", ShaderFilterManager.Instance.currentShader.id);
            Assert.Equal(3, DecalManager.Instance.DecalInfoDic.Count);
        }
    }

    [Fact]
    public void ClearUnitySceneWithoutReloadLevelEmptiesTheScene()
    {
        using (var s = Started(out _))
        {
            s.Send("AddSubImage 1," + s.Image("a.png", 20, 10), "SwitchShaderFilter 2");
            var decal = SceneManager.Instance.Photo.layers[0].DecalScript;
            s.Send("ClearUnitySceneWithoutReloadLevel");
            // Without a reload, the decal is destroyed, the layers empty, the base texture is
            // dropped and the control panel is hidden.
            Assert.False(decal);
            Assert.Empty(SceneManager.Instance.Photo.layers);
            Assert.Equal("0", ShaderFilterManager.Instance.currentShader.id);
            Assert.Null(BaseMaterial.mainTexture);
            Assert.False(ControlPanel.Instance.gameObject.activeSelf);
        }
    }

    [Fact]
    public void HideAndShowUnityScene()
    {
        using (var s = new Session())
        {
            var root = SceneManager.Instance.gameObject;
            s.Send("HideUnityScene");
            Assert.False(root.activeInHierarchy);
            s.Send("ShowUnityScene");
            Assert.True(root.activeInHierarchy);
        }
    }

    [Fact]
    public void ErrorsReachTheApp()
    {
        using (var s = Started(out _))
        using (var server = new HttpServer(new byte[0], 404))
        {
            // Id 99 is not in the decal list, so the app gets a SendError.
            s.Send("AddSubImage 99," + s.Image("a.png", 4, 4));
            Assert.StartsWith("SendError", s.AppCalls.Last());
            string photo = s.Image("p.png", 4, 4);
            System.Action<string> load = layer => s.Send("LoadPhoto {\"file_path\":\"" + photo + "\",\"filter_id\":\"0\",\"layers\":[{\"objectId\":1,\"file_path\":\"" + layer + "\"}]}");
            load(server.Url + "gone.png");
            s.Until(() => s.AppCalls.Count(c => c.StartsWith("SendError")) == 2);
            // A 404 is retried as well: 11 requests in all before the second SendError.
            Assert.Equal(11, server.Requests);
            load(s.Dir + "/gone.png");
            // A missing local file fails at once, with the file-not-found message.
            Assert.StartsWith("SendError Could not find file", s.AppCalls.Last());
        }
    }
}
