// Stand-in for NGUI (global namespace): widgets hold their text, sprite, colour and size; panels their depth;
// grids line up their active children; the tweeners move their object over time in the player loop.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public Color color = Color.white;
    public int width = 100;
    public int height = 100;
}

public class UILabel : UIWidget
{
    public string text = string.Empty;
}

public class UISprite : UIWidget
{
    public string spriteName = string.Empty;
}

public class UITexture : UIWidget
{
}

public class UIPanel : MonoBehaviour
{
    public int depth;
    public Vector2 clipOffset;

    /// <summary>Back to the top: the clipped content scrolls to its start.</summary>
    public void FirstReset()
    {
        clipOffset = Vector2.zero;
    }
}

public class UIScrollView : MonoBehaviour
{
    public Vector3 startPosition;

    void Awake()
    {
        startPosition = transform.localPosition;
    }

    public void ResetPosition()
    {
        transform.localPosition = startPosition;
    }
}

/// <summary>
/// Only holds its scroll view, so drags on this object move nothing here, whereas NGUI's
/// UIDragScrollView passes presses, drags and scroll-wheel input on to that scroll view.
/// </summary>
public class UIDragScrollView : MonoBehaviour
{
    public UIScrollView scrollView;
}

public class UIGrid : MonoBehaviour
{
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public bool vertical;

    void Update()
    {
        Reposition();
        enabled = false;
    }

    /// <summary>Lines up the active children, centred, one cell apart.</summary>
    public void Reposition()
    {
        var active = new System.Collections.Generic.List<Transform>();
        for (int i = 0; i < transform.childCount; i++)
        {
            if (transform.GetChild(i).gameObject.activeSelf)
                active.Add(transform.GetChild(i));
        }
        for (int i = 0; i < active.Count; i++)
        {
            float offset = i - (active.Count - 1) / 2f;
            active[i].localPosition = vertical ? new Vector3(0, -offset * cellHeight, 0) : new Vector3(offset * cellWidth, 0, 0);
        }
    }
}

/// <summary>
/// Empty in this stub, so no hover, press or click delegates ever fire, unlike NGUI's
/// UIEventTrigger.
/// </summary>
public class UIEventTrigger : MonoBehaviour
{
}

public abstract class UITweener : MonoBehaviour
{
    public float duration = 1f;
    public bool loop;
    float factor;

    protected abstract void Apply(float t);

    public void ResetToBeginning()
    {
        factor = 0;
        Apply(0);
    }

    public void PlayForward()
    {
        enabled = true;
    }

    void Update()
    {
        factor += duration > 0 ? Time.unscaledDeltaTime / duration : 1f;
        if (factor >= 1f)
        {
            Apply(1f);
            if (!loop)
            {
                enabled = false;
                return;
            }
            factor -= 1f;
        }
        Apply(factor);
    }
}

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    protected override void Apply(float t)
    {
        transform.localPosition = Vector3.Lerp(from, to, t);
    }
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    protected override void Apply(float t)
    {
        transform.localScale = Vector3.Lerp(from, to, t);
    }
}
