/*
 * Loads images into Texture2D objects and keeps two caches keyed by file name: raw bytes in
 * ImageContentDic and textures in TextureDic, each emptied once it grows past CacheMax.
 * AsyncAddTexture routes http paths to the Downloader and local paths to a synchronous file read.
 * The private AddTexture overloads chain from bytes to texture to cache. Creating the singleton
 * also makes sure the camera and user photo folders exist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class PhotoManager : Pelrivo.Singleton<PhotoManager>
{
    private PhotoManager()
    {
        if (!Directory.Exists(CameraPhotoPath))
        {
            Directory.CreateDirectory(CameraPhotoPath);
        }
        if (!Directory.Exists(UserPhotoPath))
        {
            Directory.CreateDirectory(UserPhotoPath);
        }
    }

    public static int CacheMax = 20;


    public static string LayerData = Application.persistentDataPath + "/layer_data.json";
    public static string CameraPhotoPath = Application.persistentDataPath + "/CameraPhoto/";
    public static string UserPhotoPath = Application.persistentDataPath + "/UserPhoto/";

    /// <summary>
    /// Each call makes a new folder named by the current tick count under root, or under
    /// CameraPhotoPath when root is null or empty, and returns its path.
    /// </summary>
    public string GetPhotoPath(string root)
    {
        if (string.IsNullOrEmpty(root))
        {
            root = CameraPhotoPath;
        }

        var path = Path.Combine(root, DateTime.Now.Ticks.ToString());
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        return path;
    }


    public Dictionary<string, Texture2D> TextureDic = new Dictionary<string, Texture2D>();
    public Dictionary<string, byte[]> ImageContentDic = new Dictionary<string, byte[]>();

    byte[] GetImageContent(string fileName)
    {
        if (ImageContentDic.ContainsKey(fileName))
        {
            return ImageContentDic[fileName];
        }
        else
        {
            return null;
        }
    }
    public void ClearAll()
    {
        ImageContentDic.Clear();
        TextureDic.Clear();
    }

    public Texture2D GetTexture(string fileName)
    {
        if (TextureDic.ContainsKey(fileName))
        {
            return TextureDic[fileName];
        }
        else
        {
            return null;
        }
    }

    public Texture2D AddTexture(string filePath)
    {
        // Keyed by file name alone, so two files with the same name in different folders share one
        // cache entry.
        var filename = Path.GetFileName(filePath);
        var bytes = GetImageContent(filename);
        if (bytes == null) { bytes = ReadBytes(filePath); }
        return AddTexture(filename, bytes);
    }

    public Texture2D AddTexture(string fileName, string imgContent)
    {
        var bytes = System.Convert.FromBase64String(imgContent);
        return AddTexture(fileName, bytes);
    }

    Texture2D AddTexture(string fileName, byte[] bytes)
    {
        // With CacheMax 20, a cache can hold 21 entries; adding when 21 are held first empties it,
        // leaving only the new entry.
        if (ImageContentDic.Count > CacheMax)
        {
            ImageContentDic.Clear();
        }
        ImageContentDic[fileName] = bytes;

        // The 2x2 size is a placeholder; LoadImage resizes the texture to the decoded image.
        var texture = new Texture2D(2, 2);
        texture.name = fileName;
        texture.LoadImage(bytes);


        return AddTexture(fileName, texture);
    }

    /// <summary>
    /// Stores the texture in TextureDic, so GetTexture finds it by file name.
    /// </summary>
    Texture2D AddTexture(string fileName, Texture2D texture)
    {
        if (TextureDic.Count > CacheMax)
        {
            TextureDic.Clear();
        }
        TextureDic[fileName] = texture;

        return texture;
    }

    byte[] ReadBytes(string filePath)
    {
        return File.ReadAllBytes(filePath);
    }



    public void AsyncAddTexture(string filePath, Action<Texture2D> onSucc, Action<string> onError, bool isRetry = false, int retryMax = 10)
    {
        if (string.IsNullOrEmpty(filePath))
        {
            onError("数据错误找不到图片");
            return;
        }
        // The check ignores case and also matches https; the file name is taken from the last URL
        // segment.
        if (filePath.ToLower().StartsWith("http"))
        {
            var fileName = filePath.Split('/').LastOrDefault();
            var bytes = GetImageContent(fileName);

            if (bytes == null)
            {

                // A downloaded texture goes into TextureDic, but its bytes are not put in
                // ImageContentDic.
                Downloader.Instance.GetData(filePath, (t) =>
                {
                    t.name = fileName;
                    AddTexture(fileName, t);
                    onSucc(t);
                }, (error) =>
                {
                    onError(error);
                }, isRetry, retryMax);
            }
            else
            {
                // Cached bytes are decoded into a new texture, and onSucc runs before this method
                // returns; the local branch below is synchronous too.
                var tex = this.AddTexture(fileName, bytes);
                onSucc(tex);
            }
        }
        else
        {
            // A local file that can't be read reports through onError.
            Texture2D tex;
            try
            {
                tex = this.AddTexture(filePath);
            }
            catch (Exception e)
            {
                onError(e.Message);
                return;
            }
            onSucc(tex);
        }
    }
}
