// Stand-in for the Unity engine: the web request, the phone's camera device and the bridge to the
// phone app. The stand-in app prints each call it gets as one line on standard output.
using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>An HTTP GET that a coroutine waits on.</summary>
    public class WWW : CustomYieldInstruction
    {
        static readonly HttpClient client = new HttpClient();
        readonly Task<byte[]> request;

        public WWW(string url) { request = Get(url); }

        static async Task<byte[]> Get(string url)
        {
            using (var response = await client.GetAsync(url))
            {
                if (!response.IsSuccessStatusCode) throw new HttpRequestException((int)response.StatusCode + " " + response.ReasonPhrase);
                return await response.Content.ReadAsByteArrayAsync();
            }
        }

        public bool isDone { get { return request.IsCompleted; } }
        public override bool keepWaiting { get { return !isDone; } }
        public string error { get { return request.IsFaulted ? request.Exception.InnerException.Message : null; } }
        public byte[] bytes { get { return request.IsCompletedSuccessfully ? request.Result : new byte[0]; } }

        public Texture2D texture
        {
            get
            {
                var tex = new Texture2D(2, 2);
                tex.LoadImage(bytes);
                return tex;
            }
        }
    }

    public struct WebCamDevice
    {
        public string name { get; internal set; }
        public bool isFrontFacing { get; internal set; }
    }

    /// <summary>The stand-in phone has a back and a front camera; they deliver no pictures.</summary>
    public class WebCamTexture : Texture
    {
        public static WebCamDevice[] devices
        {
            get { return new[] { new WebCamDevice { name = "Back Camera" }, new WebCamDevice { name = "Front Camera", isFrontFacing = true } }; }
        }

        public WebCamTexture(string deviceName)
        {
            if (devices.All(d => d.name != deviceName)) throw new ArgumentException("No camera named " + deviceName);
            this.deviceName = deviceName;
        }

        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight) : this(deviceName)
        {
            this.requestedWidth = requestedWidth;
            this.requestedHeight = requestedHeight;
        }

        public string deviceName { get; private set; }
        public int requestedWidth { get; set; }
        public int requestedHeight { get; set; }
        public bool isPlaying { get; private set; }
        public override int width { get { return requestedWidth; } }
        public override int height { get { return requestedHeight; } }

        public void Play() { isPlaying = true; }
        public void Pause() { isPlaying = false; }
        public void Stop() { isPlaying = false; }
    }

    /// <summary>The stand-in phone app: a call it gets is printed as its name and arguments.</summary>
    public class AndroidJavaObject : IDisposable
    {
        public void Call(string methodName, params object[] args)
        {
            var words = args.Select(a => Convert.ToString(a, CultureInfo.InvariantCulture));
            Console.Out.WriteLine(string.Join(" ", new[] { methodName }.Concat(words)));
            Console.Out.Flush();
        }

        public T GetStatic<T>(string fieldName) { return (T)(object)new AndroidJavaObject(); }

        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { }
    }
}
