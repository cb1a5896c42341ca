/*
 * Shows one diary entry's localized text, marks that entry as cleared in user data, and saves the
 * flag. Init() takes the diary id from the current stage and Init(int) takes an explicit id. Both
 * then fit a collider to the text and reset the scroll panel. When closed during a match, it
 * either starts the stage's result story or moves the match to CLEARED.
 */
using UnityEngine;

public class InGameDiaryPopup : PopupInit
{
    [SerializeField]
    UILabel diaryText;
    [SerializeField]
    UIPanel pn_ScrollPanel;
    [SerializeField]
    UIScrollView sv_ScrollView;
    [SerializeField]
    BoxCollider2D bc_collider;

    public void Init()
    {
        // GameData.stage is 1-based, so the stage row is at index stage - 1. Its DIARY_ID selects
        // the diary row, and that row's TEXT_ID selects the text.
        diaryText.text =
            PARSINGDATA.FINDTEXT(PARSINGDATA.DIARY_DATA.DIARY_DATA.Find(x=>x.DIARY_ID == 
            PARSINGDATA.STAGE_DATA.STAGE_DATA[GameData.stage - 1].DIARY_ID).TEXT_ID);
        
        UserData.data.diary.Find(x=>x.DiaryID == 
        PARSINGDATA.STAGE_DATA.STAGE_DATA[GameData.stage - 1].DIARY_ID).IsClear = 1;
        
        // Saved under "Diary" plus the id with value 1, matching the IsClear flag set just above.
        Singleton<GameManager>.Instance.SaveInt($"Diary{PARSINGDATA.STAGE_DATA.STAGE_DATA[GameData.stage - 1].DIARY_ID}", 1);

        pn_ScrollPanel.depth = GetComponent<UIPanel>().depth + 1;
        // The collider is sized to the text so the whole label can be dragged.
        bc_collider.size = new Vector2(diaryText.width, diaryText.height);
        // The offset moves the collider down by half the label height, using integer division:
        // height 301 gives an offset of -150.
        bc_collider.offset = new Vector2(0, -Mathf.FloorToInt(diaryText.height / 2));

        pn_ScrollPanel.FirstReset();
        sv_ScrollView.ResetPosition();
    }

    public void Init(int id)
    {
        diaryText.text =
            PARSINGDATA.FINDTEXT(PARSINGDATA.DIARY_DATA.DIARY_DATA.Find(x => x.DIARY_ID == id).TEXT_ID);

        UserData.data.diary.Find(x => x.DiaryID ==
        id).IsClear = 1;

        Singleton<GameManager>.Instance.SaveInt($"Diary{id}", 1);

        pn_ScrollPanel.depth = GetComponent<UIPanel>().depth + 1;
        bc_collider.size = new Vector2(diaryText.width, diaryText.height);
        bc_collider.offset = new Vector2(0, -Mathf.FloorToInt(diaryText.height / 2));

        pn_ScrollPanel.FirstReset();
        sv_ScrollView.ResetPosition();
    }

    public override void OnCencel()
    {
        if (!OnAnimation)
        {
            PopupManager.Instance.Hide(this);
            EventAnimation += () =>
            {
                // Only in the match scene does closing continue the stage flow.
                if (Singleton<GameManager>.Instance.CurrentSceneState == SceneState.THREEMATCH)
                {
                    // A story with STORY_START "RESULT" is started unless Auto is on. Otherwise
                    // the match goes straight to CLEARED.
                    if(PARSINGDATA.STAGE_DATA.STAGE_DATA[GameData.stage - 1].STORY_ID > 0 &&
                        PARSINGDATA.STAGE_DATA.STAGE_DATA[GameData.stage - 1].STORY_START == "RESULT" && !Singleton<GameManager>.Instance.Auto)
                        TutorialUI.Instance.StartTutorial(true, PARSINGDATA.STAGE_DATA.STAGE_DATA[GameData.stage - 1].STORY_ID);
                    else
                        Singleton<MatchManager>.Instance.SetCurrentState(GameState.CLEARED);
                }
            };
        }
    }
}
