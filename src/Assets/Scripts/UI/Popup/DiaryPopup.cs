/*
 * Lists every diary entry from the parsed diary data in a scrollable grid. Existing Diary items
 * are reused by index and new ones are instantiated only when the data has more entries than the
 * list. After filling the grid it places the sub-panel just above the popup's own panel and resets
 * scrolling.
 */
using System.Collections.Generic;
using UnityEngine;

public class DiaryPopup : PopupInit
{

    [SerializeField]
    GameObject diaryObject;
    [SerializeField]
    UIGrid grid;
    [SerializeField]
    UIScrollView scrollView;
    [SerializeField]
    UIPanel subPanel;

    [SerializeField]
    List<Diary> diaryList = new List<Diary>();

    public void Init()
    {
        for (int a = 0; a < PARSINGDATA.DIARY_DATA.DIARY_DATA.Count; a++)
        {
            // Only missing entries are instantiated. List items beyond the data count are left
            // unchanged.
            if (a >= diaryList.Count)
            {
                Diary diary = Instantiate(diaryObject, grid.transform).GetComponent<Diary>();

                // New instances get unit scale and zero local position before the grid arranges
                // them.
                diary.transform.localScale = Vector3.one;
                diary.transform.localPosition = Vector3.zero;
                diaryList.Add(diary);
                diary.Init(PARSINGDATA.DIARY_DATA.DIARY_DATA[a].DIARY_ID);
            }
            else
            {
                diaryList[a].Init(PARSINGDATA.DIARY_DATA.DIARY_DATA[a].DIARY_ID);
            }
        }
        // One depth step above the popup's panel, so the scroll content draws on top of it.
        subPanel.depth = GetComponent<UIPanel>().depth + 1;
        subPanel.FirstReset();
        // Resetting after the content is filled puts the scroll view back at its start.
        scrollView.ResetPosition();
    }


    public override void OnCencel()
    {
        if (!OnAnimation)
            PopupManager.Instance.Hide(this);
    }
}
