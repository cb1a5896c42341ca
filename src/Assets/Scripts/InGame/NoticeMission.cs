/*
 * Shows the mission banner before a level. Initialize copies the level's goals into its own
 * Mission slots, sets the heading by level type and slides the panel in. After the slide, a
 * stopwatch timer closes the banner on a mouse press or after 1.5 seconds. Destroy slides it out,
 * starts the stage music and the match, and returns the object to the UI pool.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class NoticeMission : MonoBehaviour
{
	[SerializeField]
	GameObject BG;
    [SerializeField]
    UILabel lb_mission;
    [SerializeField]
    UIGrid m_grid;
    [SerializeField]
	List<Mission> missions= new List<Mission>();
    [SerializeField]
    Vector3 startPos = Vector3.zero;
    [SerializeField]
    Vector3 endPos = Vector3.zero;

    public void Initialize(List<Mission> mission)
	{
		Singleton<AudioManager>.Instance.PlaySound("missionpopup", false, 1f);
		// The slots are indexed by the passed list, so missions needs at least that many entries.
		// On ice-tile and extra-block levels the label shows maxCount minus count, which is just
		// maxCount because Initialize has reset count to 0.
		for (int i = 0; i < mission.Count; i++)
		{
			missions[i].Initialize(mission[i].code, mission[i].maxCount);
			missions[i].gameObject.SetActive(mission[i].gameObject.activeInHierarchy);
			if (GameData.type == LevelType.ICE_TILE || GameData.type == LevelType.EXT_BLOCK)
			{
				missions[i].lb_Count.text = $" x {missions[i].maxCount - missions[i].count}";
			}
			else
			{
				missions[i].lb_Count.text = $" x {missions[i].maxCount}";
			}
		}
        m_grid.Reposition();
		switch (Singleton<GameManager>.Instance.LevelInfo.LevelType)
		{
		case LevelType.SCORE:
			lb_mission.text = $"{string.Format(PARSINGDATA.FINDTEXT(129))}";
			break;
		case LevelType.JEWEL:
			lb_mission.text = $"{string.Format(PARSINGDATA.FINDTEXT(131))}";
			break;
		case LevelType.SKILL_JEWEL:
			lb_mission.text = $"{string.Format(PARSINGDATA.FINDTEXT(130))}";
			break;
		case LevelType.STONE_TILE:
			lb_mission.text = $"{string.Format(PARSINGDATA.FINDTEXT(132))}";
			break;
		case LevelType.EXT_BLOCK:
			lb_mission.text = $"{string.Format(PARSINGDATA.FINDTEXT(135))}";
			break;
		case LevelType.ICE_TILE:
			lb_mission.text = $"{string.Format(PARSINGDATA.FINDTEXT(133))}";
			break;
		case LevelType.GOLD_CUP:
			lb_mission.text = $"{string.Format(PARSINGDATA.FINDTEXT(136))}";
			break;
		case LevelType.GOLD_TILE:
			lb_mission.text = $"{string.Format(PARSINGDATA.FINDTEXT(134))}";
			break;
		case LevelType.CROWN:
			lb_mission.text = $"{string.Format(PARSINGDATA.FINDTEXT(137))}";
			break;
		}

		Singleton<MatchManager>.Instance.SetCurrentState(GameState.MISSION);
		BG.transform.localPosition = startPos;
		BG.transform.DOLocalMove(endPos, 0.5f, false).SetEase(Ease.OutBack).OnComplete(delegate
		{
			Singleton<CustomStopWatch>.Instance.StartTimer("NoticeMission", SceneState.THREEMATCH, 0f, Time.deltaTime, delegate
			{
				if (Input.GetMouseButton(0) || Singleton<CustomStopWatch>.Instance.GetTimer("NoticeMission") >= 1.5f)
				{
					Destroy();
					Singleton<CustomStopWatch>.Instance.StopTimer("NoticeMission");
				}
			});
		});
	}

	public void Destroy()
	{
		// Slides out to the mirror of startPos. The music number cycles 1 to 3 with the stage, so
		// stage 5 plays stage_BGM3.
		BG.transform.DOLocalMove(startPos * -1, 0.5f, false).SetEase(Ease.InBack).OnComplete(delegate
		{
			Singleton<AudioManager>.Instance.ChangeBGM($"stage_BGM{GameData.stage % 3 + 1}");
			Singleton<AudioManager>.Instance.BGMPlay();
			Singleton<MatchManager>.Instance.StartGame();
			Singleton<ObjectPoolManager>.Instance.UI.Return(gameObject);
		});
	}
}
