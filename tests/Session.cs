using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A fresh run of example/'s host: the engine stand-in and the image caches cleared, the scene
/// "Main" started, and what the stand-in app receives collected.
/// </summary>
public class Session : IDisposable
{
    readonly StringWriter app = new StringWriter();
    readonly TextWriter stdout = Console.Out;
    public readonly string Dir = Path.Combine(Path.GetTempPath(), "decor-tests", Guid.NewGuid().ToString("N"));

    public const string Decals = "[{\"id\":1,\"type\":1,\"size_rate_w\":0.2},"
        + "{\"id\":5,\"type\":5,\"size_rate_w\":0.4,\"text_field\":{\"pos_rate_x\":0.1,\"pos_rate_y\":0.2,\"size_rate_w\":0.8,\"size_rate_h\":0.5}},"
        + "{\"id\":6,\"type\":6,\"size_rate_w\":0.2,\"sequence\":{\"cell_width\":10,\"cell_height\":10,\"numX\":2,\"numY\":2,\"totalframe\":4,\"isvertical\":0,\"duration\":0.4,\"isloop\":0}}]";

    public Session()
    {
        PlayerLoop.Reset();
        PhotoManager.Instance.ClearAll();
        Directory.CreateDirectory(Dir);
        Console.SetOut(app);
        Host.Start();
    }

    public string[] AppCalls { get { return app.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => l.TrimEnd('\r')).ToArray(); } }

    public void Send(params string[] lines)
    {
        foreach (var line in lines) Host.Line(line);
    }

    /// <summary>Sends SaveImageLayer and waits for the Photo JSON that reaches the app.</summary>
    public Newtonsoft.Json.Linq.JObject Save()
    {
        Send("SaveImageLayer");
        this.Until(() => AppCalls.Any(c => c.StartsWith("SendResult")));
        return Newtonsoft.Json.Linq.JObject.Parse(AppCalls.Last().Substring("SendResult ".Length));
    }

    /// <summary>A PNG of w x h whose pixels are opaque where the function says so.</summary>
    public string Image(string name, int w, int h, Func<int, int, bool> opaque = null)
    {
        var tex = new Texture2D(w, h);
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
                tex.SetPixel(x, y, opaque == null || opaque(x, y) ? new Color32(200, 100, 50, 255) : new Color32(0, 0, 0, 0));
        var path = Path.Combine(Dir, name);
        File.WriteAllBytes(path, tex.EncodeToPNG());
        return path;
    }

    public void Dispose()
    {
        Console.SetOut(stdout);
        Directory.Delete(Dir, true);
    }
}

public static class SessionExtensions
{
    /// <summary>Runs frames, giving background work real time, until the condition holds (at most 10 s).</summary>
    public static void Until(this Session s, Func<bool> condition)
    {
        var watch = System.Diagnostics.Stopwatch.StartNew();
        while (!condition() && watch.Elapsed.TotalSeconds < 10)
        {
            PlayerLoop.RunFrame(Host.FrameTime);
            System.Threading.Thread.Sleep(5);
        }
        Assert.True(condition());
    }
}
