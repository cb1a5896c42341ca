/*
 * Plays named Spine clips on track 0 of a character, and its completion handler then switches to
 * idle, so every clip falls back to idle. After move_out the handler also deactivates the object,
 * which callers can wait for. OnFade tints the skeleton gray and lowers its sorting order to 51,
 * or restores white at order 53.
 */
using UnityEngine;
using Spine.Unity;

public class NPCAnimation : MonoBehaviour
{
    [SerializeField]
    private SkeletonAnimation spine;

    public string AnimationName = string.Empty;

    public void SetAnimation(string name)
    {
        AnimationName = name;
        CompleteMethod(name);
    }

    private void State_Complete(Spine.TrackEntry trackEntry)
    {
        if (AnimationName == "idle")
        {
            CompleteMethod("idle");
        }
        if (AnimationName == "move_out")
        {
            CompleteMethod("idle");
            gameObject.SetActive(false);
        }
        else
        {
            CompleteMethod("idle");
        }
    }

    public void OnFade(bool isFade)
    {
        if (isFade)
        {
            spine.Skeleton.SetColor(Color.gray);
        }
        else
        {
            spine.Skeleton.SetColor(Color.white);
        }

        spine.GetComponent<MeshRenderer>().sortingOrder = isFade ? 51 : 53;
    }

    void CompleteMethod(string aniName, bool loop = false)
    {
        spine.state.GetCurrent(0).ResetComplete();
        // TrackTime 0 starts the clip from its first frame, and loop defaults to false, so
        // Complete fires when the clip ends and State_Complete can switch to idle.
        spine.state.SetAnimation(0, aniName, loop).TrackTime = 0f;
        if (!spine.state.GetCurrent(0).IsCompleteMethod())
            spine.state.GetCurrent(0).Complete += State_Complete;
    }
}
