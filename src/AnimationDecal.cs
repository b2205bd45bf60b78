/*
 * Plays a sprite-sheet animation on a decal by changing which cell of the texture is shown.
 * Initialize reads the sequence settings and works out a UV quad and a Rect for every frame. Play
 * starts a coroutine that steps through those frames at a fixed interval and writes the current
 * one into _currentUV and m_UVRect. Update marks the vertices dirty every frame, so OnPopulateMesh
 * applies them. Selecting the decal stops the animation and losing the selection plays it again;
 * isPause, isStop and playCount are the state the coroutine checks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Pelrivo;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 序列图动画纹理
/// </summary>
public class AnimationDecal : Decal
{
    /// <summary>
    /// One entry per frame, indexed by frame number; rects and uvs describe the same cell of the
    /// sheet.
    /// </summary>
    Rect[] rects;
    List<List<Vector2>> uvs;
    float interval;

    private SequenceFrameInfo _sfInfo;

    [SerializeField]
    private float deltaX;
    [SerializeField]
    private float deltaY;

    private bool isPause;
    private bool isStop = true;
    /// <summary>
    /// Counts the Play calls that start a coroutine; an older coroutine sees the change and ends.
    /// </summary>
    int playCount;
    
    private List<Vector2> _currentUV;

    protected override void Update()
    {
        base.Update();
        // Rebuilds the mesh every frame so OnPopulateMesh picks up the frame the coroutine last
        // chose.
        SetVerticesDirty();
    }

    public override void Initialize(string jsonInfo)
    {
        base.Initialize(jsonInfo);
        _sfInfo = decalInfo.sequence;
        InitializeMesh();
    }

    public void Play()
    {
        if(isStop)
        {
            isStop = false;
            isPause = false;
            playCount++;
            Pelrivo.CoroutineManager.Instance.DoAction(RenderAnimation());
            
        }
        else
        {
            isPause = false;
        }
        
    }

    public void Pause()
    {
        isPause = true;
    }

    public void Stop()
    {
        // Stop only sets the flag; the coroutine ends at its next check, after the current wait.
        // A Play before then starts a new coroutine, and the old one still ends at that check.
        isStop = true;
    }
    
    public override void OnLostSelect()
    {
        base.OnLostSelect();
        Play();
    }

    public override void OnSelected()
    {
        base.OnSelected();
        Stop();
    }

    void InitializeMesh()
    {
        // A float divided by an int gives a float, e.g. duration 2 over 8 frames shows each frame
        // for 0.25 s.
        interval = _sfInfo.duration / _sfInfo.totalframe;

        rects = new Rect[_sfInfo.totalframe];
        uvs = new List<List<Vector2>>();
        //由上至下
        for(int i = 0;i < rects.Length;i++)
        {
            int x, y;
            //纵列排列
            if (_sfInfo.isvertical == 1)
            {
                // Vertical sheets fill each column top to bottom, then move right, e.g. numY 2 and
                // frame 3 give x 1, y 0.
                x = i / _sfInfo.numY;
                y = _sfInfo.numY - i % _sfInfo.numY - 1;
            }
            else //横列排列
            {
                // Rows fill left to right from the top, and y is flipped because UV origin is
                // bottom left, e.g. numX 4, numY 2 and frame 5 give x 1, y 0 and Rect (0.25, 0,
                // 0.25, 0.5).
                x = i % _sfInfo.numX;
                y = _sfInfo.numY - i / _sfInfo.numX - 1;
            }
            deltaX = 1f / _sfInfo.numX;
            deltaY = 1f / _sfInfo.numY;
            rects[i] = new Rect(x * deltaX, y * deltaY, deltaX, deltaY);
            //一个图元由一个四边形构成
            uvs.Add(new List<Vector2>()
            {
                new Vector2(x * deltaX, y * deltaY),
                new Vector2(x * deltaX, (y + 1)*deltaY),
                new Vector2((x + 1) * deltaX,(y +1)*deltaY),
                new Vector2((x + 1)*deltaX, y * deltaY)
            });
            UnityLogManager.Logger.Log(x + "  " + y + "  " + rects[i], null, UnityLogManager.Loglevels.All);
        }
    }

    protected override void OnPopulateMesh(Mesh m)
    {
        base.OnPopulateMesh(m);
        // Before the first Play there is no current frame, and the base UVs stay.
        if (_currentUV != null)
        {
            m.SetUVs(0,_currentUV);
        }
    }

    IEnumerator RenderAnimation()
    {
        int i = 0;
        int play = playCount;
        while(i < _sfInfo.totalframe && !isStop && play == playCount)
        {
            // While paused the index holds, so the same frame stays and the loop keeps waiting one
            // interval at a time.
            if(!isPause)
            {
                _currentUV = uvs[i];
                this.m_UVRect = rects[i];
                i++;
            }
            yield return new WaitForSeconds(interval);
            // Looping restarts only after the last frame's wait; without looping, the while
            // condition ends the coroutine.
            if(i == _sfInfo.totalframe && _sfInfo.isloop == 1)
            {
                i = 0;
            }
        }
    }
}

[Serializable]
public class SequenceFrameInfo
{
    public int width;
    public int height;
    public int cell_width;
    public int cell_height;
    public int numX;
    public int numY;
    public int totalframe;
    public int isvertical;
    public float duration;
    public int isloop;
}
