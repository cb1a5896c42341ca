/*
 * Shows one day's row in the daily-bonus popup. Init looks up that day's reward row and shows the
 * label, the last-day frame, the claimed check, either the ad button or the ad-complete mark, and
 * the reward icons. DailyPickUp claims the day, saves currencies, count and day state, animates
 * the check and opens a reward popup. OnAds grants the same reward again through a rewarded video.
 * OnCheckAnim blocks the ad button while the claim animation runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class Daily : MonoBehaviour
{
	//日期
	[Space(5)]
	[Header("좌측")]
	[SerializeField]
	UILabel day;
	[SerializeField]
	GameObject oneItem;
	[SerializeField]
	GameObject twoItem;
	[SerializeField]
	UISprite icon;
	[SerializeField]
	UILabel amount;
	//도토리
	[SerializeField]
	UILabel amount2;

	//아이템
	[SerializeField]
	UILabel amount3;

	//최종일 보상 프레임
	[SerializeField]
	GameObject rank;
	//누적 보상 체크아이콘
	[SerializeField]
	GameObject check;

	[Space(5)]
	[Header("우측")]
	[SerializeField]
	UILabel onemore;
	[SerializeField]
	UISprite glow;
	[SerializeField]
	UILabel complete;
	//광고 시청 버튼
	[SerializeField]
	GameObject obj_ADButton;
	//광고 시청시 완료 효과
	[SerializeField]
	GameObject obj_Complete;

	[HideInInspector]
	public int dayNumber;

	bool OnCheckAnim = false;

	public void Init(int day)
	{
		DailyParseData data = PARSINGDATA.DAILYBONUS_DATA.DAILYBONUS_DATA.Find(x => x.DAY == day);
		this.day.text = $"DAY{day}";
		this.dayNumber = day;
		this.rank.SetActive(data.BONUS_RANK);
		// Day numbers start at 1 but DailyData starts at 0, hence day - 1. The glow marks days
		// past the claimed count: with DailyCount 2, days 3 and up glow.
		this.check.SetActive(UserData.data.DailyData[day - 1].isPickUp >= 1);
		this.complete.text = PARSINGDATA.FINDTEXT(97);
		this.onemore.text = PARSINGDATA.FINDTEXT(82);
		this.glow.gameObject.SetActive(UserData.data.DailyCount < day);
		this.obj_ADButton.SetActive(UserData.data.DailyData[day - 1].alreadyAds <= 0);
		this.obj_Complete.SetActive(UserData.data.DailyData[day - 1].alreadyAds >= 1);

		oneItem.SetActive(false);
		twoItem.SetActive(false);
		// When both amounts are positive, the two-item layout is used. Otherwise one slot shows
		// coin01 with BONUS_QTY1, or item_icon02 with BONUS_QTY2, including when both are zero.
		if(data.BONUS_QTY1 > 0 && data.BONUS_QTY2 > 0)
		{
			twoItem.SetActive(true);
			amount2.text = $"x{data.BONUS_QTY1}";
			amount3.text = $"x{data.BONUS_QTY2}";
		}
		else if(data.BONUS_QTY1 > 0)
		{
			oneItem.SetActive(true);
			amount.text = $"x{data.BONUS_QTY1}";
			icon.spriteName = "coin01";
		}
		else
		{
			oneItem.SetActive(true);
			amount.text = $"x{data.BONUS_QTY2}";
			icon.spriteName = "item_icon02";
		}

		OnCheckAnim = false;

		// If WorldMapUI.InitDailyButton returns false, the open DailyPopup is closed through
		// OnCencel.
		if(WorldMapUI.Instance.InitDailyButton() == false)
		{
            (PopupManager.Instance.UsedFind("DailyPopup") as DailyPopup).OnCencel();
        }		
	}

	// 출석 완료
	public IEnumerator DailyPickUp(System.Action method)
	{
		DailyParseData data = PARSINGDATA.DAILYBONUS_DATA.DAILYBONUS_DATA[dayNumber - 1];
		OnCheckAnim = true;

		//체크 마크 사이즈
		check.transform.localScale = Vector3.zero;

		// The claim time is stored as DateTime tick text. BONUS_QTY1 goes to Acorn and BONUS_QTY2
		// to SpecialItem3, and each is saved right after.
		UserData.data.DailyDate = $"{DateTime.Now.Ticks}";
		Singleton<GameManager>.Instance.SaveString("DailyDate", UserData.data.DailyDate);

        //재화획득
        UserData.data.Acorn += data.BONUS_QTY1;
        UserData.data.SpecialItem3 += data.BONUS_QTY2;

        Singleton<GameManager>.Instance.SaveInt("Acorn", UserData.data.Acorn);
        Singleton<GameManager>.Instance.SaveInt("ITEM3", UserData.data.SpecialItem3);

        UserData.data.DailyCount++;
		Singleton<GameManager>.Instance.SaveInt("DailyCount", UserData.data.DailyCount);

		// The day's state is saved as JSON under Daily{dayNumber}, so day 3 uses Daily3.
		UserData.data.DailyData[dayNumber - 1].isPickUp = 1;        
        Singleton<GameManager>.Instance.SaveString($"Daily{dayNumber}", JsonUtility.ToJson(UserData.data.DailyData[dayNumber - 1]));

        WorldMapUI.Instance.SetWorldMapUI();

		// The check, scaled to zero above, pops back in after half a second. OnCheckAnim stays set
		// for the full second; then Init refreshes the row and the caller's callback runs before
		// the reward popup opens.
		yield return new WaitForSeconds(0.5f);

		check.transform.DOScale(1, 0.5f).SetEase(Ease.OutBack);
		Analytics.LogEvent("DAILY_REWARD", $"D{dayNumber}", $"D{dayNumber}");

		yield return new WaitForSeconds(0.5f);

        OnCheckAnim = false;

        Init(dayNumber);
		method();

		if (data.BONUS_QTY1 > 0 && data.BONUS_QTY2 > 0)
		{
			(PopupManager.Instance.Show("RewardPopup") as RewardPopup).
				Init($"{PARSINGDATA.FINDTEXT(44)} x {data.BONUS_QTY1}\n{PARSINGDATA.FINDTEXT(118)} x {data.BONUS_QTY2}", 
				new bool[] { true, false, false, true });
		}
		else if (data.BONUS_QTY1 > 0)
		{
			(PopupManager.Instance.Show("RewardPopup") as RewardPopup).
				Init(0, string.Format("{0} x {1}", PARSINGDATA.FINDTEXT(44), data.BONUS_QTY1));
		}
		else if (data.BONUS_QTY2 > 0)
		{
			(PopupManager.Instance.Show("RewardPopup") as RewardPopup).
				Init(3, string.Format("{0} x {1}", PARSINGDATA.FINDTEXT(118), data.BONUS_QTY2));
		}
	}

	public void OnAds()
    {
        if (OnCheckAnim)
            return;

        DailyParseData data = PARSINGDATA.DAILYBONUS_DATA.DAILYBONUS_DATA[dayNumber - 1];
        // The callback given to AdxManager repeats the pickup's currency grant. It sets alreadyAds
        // so Init swaps the ad button for the complete mark, and it logs the event with an _AD
        // suffix.
        AdxManager.SetReward(() =>
        {
            //재화획득
            UserData.data.Acorn += data.BONUS_QTY1;
            UserData.data.SpecialItem3 += data.BONUS_QTY2;

            Singleton<GameManager>.Instance.SaveInt("Acorn", UserData.data.Acorn);
            Singleton<GameManager>.Instance.SaveInt("ITEM3", UserData.data.SpecialItem3);

            UserData.data.DailyData[dayNumber - 1].alreadyAds = 1;
            Singleton<GameManager>.Instance.SaveString($"Daily{dayNumber}", JsonUtility.ToJson(UserData.data.DailyData[dayNumber - 1]));

            Init(dayNumber);
            WorldMapUI.Instance.SetWorldMapUI();

            if (data.BONUS_QTY1 > 0 && data.BONUS_QTY2 > 0)
            {
                (PopupManager.Instance.Show("RewardPopup") as RewardPopup).
                    Init($"{PARSINGDATA.FINDTEXT(44)} x {data.BONUS_QTY1}\n{PARSINGDATA.FINDTEXT(118)} x {data.BONUS_QTY2}",
                    new bool[] { true, false, false, true });
            }
            else if (data.BONUS_QTY1 > 0)
            {
                (PopupManager.Instance.Show("RewardPopup") as RewardPopup).
                    Init(0, string.Format("{0} x {1}", PARSINGDATA.FINDTEXT(44), data.BONUS_QTY1));
            }
            else if (data.BONUS_QTY2 > 0)
            {
                (PopupManager.Instance.Show("RewardPopup") as RewardPopup).
                    Init(3, string.Format("{0} x {1}", PARSINGDATA.FINDTEXT(118), data.BONUS_QTY2));
            }

            Analytics.LogEvent("DAILY_REWARD", $"D{dayNumber}_AD", $"D{dayNumber}_AD");
        });
        AdxManager.ShowRewardVideoAD();
    }
}
