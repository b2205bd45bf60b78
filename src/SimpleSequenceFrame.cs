using System.Collections;
using System.Collections.Generic;
using UnityEngine;


using Pelrivo;
using Newtonsoft.Json;
public class SimpleSequenceFrame : MonoBehaviour 
{
    /// <summary>
    /// json文件
    /// </summary>
    public string sequenceInfo;
    /// <summary>
    /// 雪碧图参数文件
    /// </summary>
    public TextAsset textAsset;
    /// <summary>
    /// 雪碧图
    /// </summary>
    public Texture2D texture;
    /// <summary>
    /// 配置文件信息
    /// </summary>
    SequenceFrameInfo _sfInfo;
    
    /// <summary>
    /// 所有贴图拆分对应的每一张贴图的矩形
    /// </summary>
    Rect[] rects;
    /// <summary>
    /// 每一副贴图的矩形对应相应的贴图的uv坐标
    /// </summary>
    List<List<Vector2>> uvs;
    /// <summary>
    /// 每一副贴图等待时间
    /// </summary>
    float interval = 0f;

    private bool isStop = true;
    private bool isPause = false;
    /// <summary>
    /// Counts the Play calls that start a coroutine; an older coroutine sees the change and ends.
    /// </summary>
    int playCount;

    Renderer _RenderTarget;
    MeshFilter _RenderMesh;

    /// <summary>
    /// Pausing holds the current frame but keeps waiting each interval. With isloop 1 it wraps to
    /// frame 0 after the last frame; otherwise the coroutine ends after totalframe frames, stopped.
    /// </summary>
    IEnumerator RenderAnimation()
    {
        int i = 0;
        int play = playCount;
        while (i < _sfInfo.totalframe && !isStop && play == playCount)
        {
            if (!isPause)
            {
                _RenderMesh.mesh.SetUVs(0, uvs[i]);
                i++;
            }
            yield return new WaitForSeconds(interval);
            if (i == _sfInfo.totalframe && _sfInfo.isloop == 1)
            {
                i = 0;
            }
        }
        if (play == playCount)
        {
            isStop = true;
        }
    }

    public void Initialize(DecalInfo decalInfo, Texture2D texture2D)
    {
        _sfInfo = decalInfo.sequence;
        texture = texture2D;
        // Source order is the decal's sequence, then sequenceInfo, then textAsset. If none yields
        // info, nothing is set up.
        if (_sfInfo == null)
        {
            if (!string.IsNullOrEmpty(sequenceInfo))
            {
                _sfInfo = JsonConvert.DeserializeObject<SequenceFrameInfo>(sequenceInfo);
            }
            if (textAsset && _sfInfo == null)
            {
                _sfInfo = JsonConvert.DeserializeObject<SequenceFrameInfo>(textAsset.text);
            }
            if (_sfInfo == null)
            {
                return;
            }

        }

        // Seconds per frame: the whole duration split evenly across totalframe frames.
        interval = _sfInfo.duration / _sfInfo.totalframe;
        rects = new Rect[_sfInfo.totalframe];
        uvs = new List<List<Vector2>>();
        for (int i = 0; i < rects.Length; i++)
        {
            int x = 0, y = 0;
            // As in AnimationDecal: vertical sheets run down each column, others along each row,
            // top row first (UV y grows upward). For example, in a 4 x 2 horizontal sheet frame 5
            // gives x 1, y 0, and each cell is 0.25 wide.
            if (_sfInfo.isvertical == 1)
            {
                x = i / _sfInfo.numY;
                y = _sfInfo.numY - i % _sfInfo.numY - 1;
            }
            else
            {
                x = i % _sfInfo.numX;
                y = _sfInfo.numY - i / _sfInfo.numX - 1;
            }

            float w = 1.0f / _sfInfo.numX;
            float h = 1.0f / _sfInfo.numY;
            rects[i] = new Rect(x * w, y * h, w, h); //tex的坐标是从左下角开始
            // The corner order must match the order of the mesh's four vertices, or the frame
            // shows twisted.
            uvs.Add(new List<Vector2>() {
             new Vector2(x * w, y * h),
             new Vector2((x+1) * w, (y+1) * h),
             new Vector2((x+1) * w, y*h),
             new Vector2(x*w, (y+1)*h)
            });
            UnityLogManager.Logger.Log(x + "  " + y + "  " + rects[i]);
        }

        // _RenderMesh is only assigned when a Renderer exists on this object.
        _RenderTarget = GetComponent<Renderer>();
        if (_RenderTarget)
        {
            _RenderTarget.material.mainTexture = texture;
            _RenderMesh = _RenderTarget.GetComponent<MeshFilter>();
        }
    }

    /// <summary>
    /// Starts again from frame 0 only when stopped or never played. A paused animation resumes from
    /// its current frame.
    /// </summary>
    public void Play()
    {
        if (isStop)
        {
            isStop = false;
            isPause = false;
            playCount++;
            CoroutineManager.Instance.DoAction(RenderAnimation());
        }
        else
            isPause = false;
    }

    public void Pause()
    {
        isPause = true;
    }

    public void Stop()
    {
        isStop = true;
    }
}
