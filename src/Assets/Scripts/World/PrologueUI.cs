using Spine.Unity;
using UnityEngine;
using DG.Tweening;

public class PrologueUI : MonoBehaviour
{
    [SerializeField] Animator ani_Prologue;
    public static PrologueUI Instance = null;
    public bool OptionToTitle = false;

    void Awake()
    {
        if (Instance == null)
            Instance = this;
        else
            Destroy(this);
    }

    public void StartPrologue()
    {
        Singleton<AudioManager>.Instance.AllStop();

        ani_Prologue.Play("PROL", -1, 0f);
    }
}
