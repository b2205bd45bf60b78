/*
 * Checks that starting a session creates CommonApi, sends exactly one app call
 * (EngineInitializedCallback), and sets the canvas width and scale.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void SceneManagerStartMakesCommonApiAndTellsTheApp()
    {
        using (var s = new Session())
        {
            Assert.True(GameObject.Find("CommonApi"));
            Assert.Equal(new[] { "EngineInitializedCallback" }, s.AppCalls);
            var canvas = SceneManager.Instance.GetComponent<RectTransform>();
            Assert.Equal(1080, canvas.rect.width);
            Assert.Equal(10f / 1920, canvas.localScale.x, 5);
        }
    }
}
