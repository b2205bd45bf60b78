// The host's part: runs the player loop and plays the phone app, its touch screen and keyboard
// from standard input, a line at a time. Standard output is what the stand-in app receives.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Host
{
    /// <summary>A binary fraction, so that frame times add up exactly.</summary>
    public const float FrameTime = 1f / 32;
    const int MaxFinishFrames = 960;

    public static void Main()
    {
        Start();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Line(line);
        }
        Finish();
    }

    /// <summary>A phone-sized screen and the scene "Main", run for its first frame.</summary>
    public static void Start()
    {
        Screen.SetResolution(1080, 1920, true);
        UnityEngine.SceneManagement.SceneManager.Register("Main", MainScene.Build);
        MainScene.Build();
        PlayerLoop.RunFrame(FrameTime);
    }

    /// <summary>
    /// "touch x y [x y]", "release", "type text", "wait seconds", or "method [message]" sent to
    /// CommonApi; every line but wait is followed by one frame, release by the frame that lifts
    /// the fingers and one without them.
    /// </summary>
    public static void Line(string line)
    {
        line = line.Trim();
        if (line.Length == 0)
        {
            return;
        }
        int space = line.IndexOf(' ');
        string word = space < 0 ? line : line.Substring(0, space);
        string rest = space < 0 ? "" : line.Substring(space + 1);
        switch (word)
        {
            case "touch":
                var n = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                Input.SetTouches(Enumerable.Range(0, n.Length / 2).Select(i => new Vector2(n[2 * i], n[2 * i + 1])).ToArray());
                break;
            case "release":
                Input.ReleaseTouches();
                PlayerLoop.RunFrame(FrameTime);
                break;
            case "type":
                var selected = EventSystem.current.currentSelectedGameObject;
                var field = selected ? selected.GetComponent<InputField>() : null;
                if (field && field.isFocused)
                {
                    field.text = rest;
                    field.DeactivateInputField();
                }
                break;
            case "wait":
                Frames(float.Parse(rest, CultureInfo.InvariantCulture));
                return;
            default:
                var api = GameObject.Find("CommonApi");
                if (api)
                {
                    api.SendMessage(word, rest);
                }
                else
                {
                    Debug.LogError("No object CommonApi for " + word);
                }
                break;
        }
        PlayerLoop.RunFrame(FrameTime);
    }

    /// <summary>Lets the seconds pass in real time, a frame each FrameTime, as the phone's frames do.</summary>
    public static void Frames(float seconds)
    {
        var watch = System.Diagnostics.Stopwatch.StartNew();
        for (int i = 0; i < Math.Round(seconds / FrameTime); i++)
        {
            PlayerLoop.RunFrame(FrameTime);
            System.Threading.Thread.Sleep(TimeSpan.FromSeconds(Math.Max(0, (i + 1) * FrameTime - watch.Elapsed.TotalSeconds)));
        }
    }

    /// <summary>Runs frames until no coroutine is pending, or a looping animation has run long enough.</summary>
    public static void Finish()
    {
        for (int i = 0; i < MaxFinishFrames && PlayerLoop.HasPendingCoroutines; i++)
        {
            PlayerLoop.RunFrame(FrameTime);
        }
    }
}
