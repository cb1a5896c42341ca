/*
 * Shows the daily reward slots and grants today's reward if none has been collected yet on the
 * current calendar day. Init numbers each slot and sets DailyCheck as the animation event.
 * isLoaded stays true until the pickup coroutine reports completion or no pickup is due, and
 * cancel is blocked until then.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class DailyPopup : PopupInit
{
    /// <summary>
    /// True from Init until the daily check finishes; OnCencel returns early while it is set.
    /// </summary>
    bool isLoaded;

    [SerializeField]
    List<Daily> daily = new List<Daily>();

    public void Init()
    {
        for(int a=0; a<daily.Count; a++)
        {
            // Slots are numbered from 1, so list index 0 becomes slot 1.
            daily[a].Init(a + 1);
        }

        // Assigned with "=", which replaces any action set earlier.
        EventAnimation = () =>
        {
            DailyCheck();
        };
        isLoaded = true;
    }

    void DailyCheck()
    {
        // With no stored date the player has never collected, so the slot at DailyCount is picked
        // up at once.
        if (string.IsNullOrEmpty(UserData.data.DailyDate))
        {
            StartCoroutine(daily[UserData.data.DailyCount].DailyPickUp(() =>
            {
                isLoaded = false;
            }));

            return;
        }

        long parse = long.Parse(UserData.data.DailyDate);
        // The stored value is parsed as DateTime ticks. Both dates are turned into yyyyMMdd
        // integers, so any later calendar day gives a positive difference (larger than 1 across
        // month ends) and the same day gives 0.
        int last = int.Parse(new System.DateTime(parse).Date.ToString("yyyyMMdd"));
        int today = int.Parse(System.DateTime.Now.Date.ToString("yyyyMMdd"));

        if (today - last >= 1)
        {
            StartCoroutine(daily[UserData.data.DailyCount].DailyPickUp(() =>
            {
                isLoaded = false;
            }));
        }
        else
            isLoaded = false;
    }

    public override void OnCencel()
    {
        if (isLoaded)
            return;

        if (!OnAnimation)
        {
            // The DailyCheck action set in Init is cleared before hiding so it does not stay
            // attached.
            EventAnimation = null;
            PopupManager.Instance.Hide(this);
        }
    }
}
