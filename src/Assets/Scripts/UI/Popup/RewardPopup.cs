/*
 * Reward popup that shows an amount text and switches reward icons on or off, then re-enables the
 * grid and plays the get_seed sound. One Init overload shows a single icon by index; the other
 * sets the icons from a list of flags.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class RewardInfo
{
    public GameObject m_Icon;

    public bool m_IsActive;
}

public class RewardPopup : PopupInit
{
    [SerializeField]
    private UILabel lb_Amount;

    [SerializeField]
    private UIGrid gr_Grid;

    [SerializeField]
    private List<RewardInfo> obj_IconList = new List<RewardInfo>();

    public void Init(int number, string amount)
    {
        lb_Amount.text = amount;

        for (int i = 0; i < obj_IconList.Count; i++)
        {
            // Only the icon at index number is shown, so a number outside the list hides every
            // icon.
            if (i != number)
            {
                obj_IconList[i].m_Icon.SetActive(false);
            }
            else
            {
                obj_IconList[i].m_Icon.SetActive(true);
            }
        }
        
        gr_Grid.enabled = true;

        Singleton<AudioManager>.Instance.PlaySound("get_seed");
    }

    public void Init(string amount, params bool[] iconActive)
    {
        lb_Amount.text = amount;

        for (int i = 0; i < obj_IconList.Count; i++)
        {
            // Icons past the end of iconActive keep their previous state; for example, 2 flags for
            // 4 icons change only the first two.
            if(iconActive.Length <= i)
            {
                break;
            }

            if (!iconActive[i])
            {
                obj_IconList[i].m_Icon.SetActive(false);
            }
            else
            {
                obj_IconList[i].m_Icon.SetActive(true);
            }
        }

        gr_Grid.enabled = true;

        Singleton<AudioManager>.Instance.PlaySound("get_seed");
    }

    public override void OnCencel()
    {
        if (!OnAnimation)
        {
            PopupManager.Instance.Hide(this);
        }
    }
}
