/*
 * Keeps the first instance in a static field and removes only the component from later copies,
 * leaving their GameObjects; a property shows or hides the glow object.
 */
using UnityEngine;

/// <summary>
/// 상단 배너 광고 아래의 장식
/// </summary>
public class TopBannerGlow : MonoBehaviour
{
    public static TopBannerGlow Instance = null;

    [SerializeField] GameObject glow;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(this);
        }
    }

    public bool _IsActive
    {
        get { return glow.activeSelf; }
        set { glow.SetActive(value); }
    }
}
