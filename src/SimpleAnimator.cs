using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Plays the frames of a SimpleAnimation at fps on its SpriteRenderer (or UI Image), forwards or
/// reversed. finished turns true when the last frame of a pass has been shown; a looping animator
/// then starts again, otherwise it holds that frame.
/// </summary>
public class SimpleAnimator : MonoBehaviour
{
    public SimpleAnimation simpleAnimation;
    /// <summary>
    /// Frame source of subclasses that pick frames by index.
    /// </summary>
    public Sprite[] sprites;
    /// <summary>
    /// Playback rate: the animation's when unset at Awake and on every Reset; callers change it
    /// freely (0 holds the frame).
    /// </summary>
    public float fps;
    public bool reverse;
    public bool loop = true;
    public SpriteRenderer sprite;

    public bool finished { get; private set; }

    private Image _image;
    private float _timer;
    private int _frame;

    private void Awake()
    {
        FindRenderer();
        if (fps == 0f && simpleAnimation) fps = simpleAnimation.fps;
    }

    protected virtual Sprite[] GetFrames()
    {
        return simpleAnimation ? simpleAnimation.sprites : null;
    }

    protected virtual float GetFPS()
    {
        return simpleAnimation.fps;
    }

    /// <summary>
    /// Setting the animation already playing leaves it running instead of restarting it.
    /// </summary>
    public void SetAnimation(SimpleAnimation anim)
    {
        if (simpleAnimation != anim)
        {
            simpleAnimation = anim;
            ResetAndSetFrame();
        }
    }

    /// <summary>
    /// Back to the first frame (the last when reversed) at the animation's rate; the frame is
    /// shown on the next update.
    /// </summary>
    public void Reset()
    {
        fps = GetFPS();
        _timer = 0f;
        _frame = 0;
        finished = false;
    }

    public void ResetAndSetFrame()
    {
        Reset();
        Sprite[] frames = GetFrames();
        if (frames != null && frames.Length > 0) ShowFrame(frames);
    }

    private void Update()
    {
        Sprite[] frames = GetFrames();
        if (frames == null || frames.Length == 0) return;

        _timer += Time.deltaTime;
        float frameTime = 1f / fps;
        while (_timer >= frameTime)
        {
            _timer -= frameTime;
            if (_frame + 1 < frames.Length)
            {
                _frame++;
            }
            else
            {
                finished = true;
                if (loop) _frame = 0;
                else _timer = 0f;
            }
        }
        ShowFrame(frames);
    }

    private void ShowFrame(Sprite[] frames)
    {
        // A shorter animation set mid-play shows its last frame until the pass wraps.
        int i = Mathf.Min(_frame, frames.Length - 1);
        if (reverse) i = frames.Length - 1 - i;
        if (!sprite && !_image) FindRenderer();
        if (sprite) sprite.sprite = frames[i];
        else _image.sprite = frames[i];
    }

    private void FindRenderer()
    {
        if (!sprite) sprite = GetComponent<SpriteRenderer>();
        if (!sprite) _image = GetComponent<Image>();
    }
}
