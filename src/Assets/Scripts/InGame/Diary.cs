/*
 * Init shows the glow only while this diary id is not cleared and links the drag view to its
 * scroll view. OnDiary opens the diary popup only for a positive, cleared id.
 */
using UnityEngine;

public class Diary : MonoBehaviour
{
    [SerializeField]
    GameObject m_glow;
    [SerializeField]
    UIDragScrollView m_view;
    [SerializeField]
    UIScrollView m_scroll;

    int number = -1;

    public void Init(int id)
    {
        if (UserData.data.diary.Find(x => x.DiaryID == id).IsClear >= 1)
        {
            m_glow.SetActive(false);
        }
        else
        {
            m_glow.SetActive(true);
        }
        number = id;
        m_view.scrollView = m_scroll;
    }

    public void OnDiary()
    {
        if (number <= 0)
        {
            return;
        }

        if (UserData.data.diary.Find(x => x.DiaryID == number).IsClear <= 0)
        {
            return;
        }

        (PopupManager.Instance.Show("InGameDiaryPopup") as InGameDiaryPopup).Init(number);
    }
}
