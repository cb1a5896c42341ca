/*
 * Keeps a serialized list of available popups, a list of the ones currently shown, and the
 * Escape-key handling. Show looks a popup up by name or index, appends it to usedPopupList and
 * gives it a depth that grows with the number of open popups. Hide asks the popup to hide and
 * removes it from the list only once its EventAnimation fires. Update closes the most recently
 * shown popup on Escape, or opens a pause or exit popup when none are open.
 */
using System.Collections.Generic;
using UnityEngine;

public class PopupManager : MonoBehaviour
{
    [SerializeField] private List<PopupList> popupList = new List<PopupList>();

    public bool disableBackSpace;

    private List<PopupInit> usedPopupList = new List<PopupInit>();

    public static PopupManager Instance = null;

    /// <summary>
    /// Sets the static Instance on the first Awake and deactivates every listed popup object, so
    /// all popups start hidden until Show is called.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(this);
        }

        foreach (var item in popupList)
        {
            item.popup.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// 현재 모든 팝업의 Localize 라벨을 새로고침 합니다.
    /// </summary>
    public void RefreshLocalize()
    {
        for(int i = 0; i < usedPopupList.Count; i++)
        {
            usedPopupList[i].GetComponent<PopupInit>().SetLocalize();
        }
    }

    /// <summary>
    /// Returns null, with a log, when no listed popup has this GameObject name or when that popup
    /// is already in usedPopupList. Matching uses popup.name, not PopupList.name.
    /// </summary>
    public PopupInit Find(string name)
    {
        var popup = popupList.Find(x => x.popup.name == name)?.popup;

        if (popup == null)
        {
            CustomUtils.Log($"{name} 팝업을 리스트에서 찾을 수 없습니다",true);
            return null;
        }

        if (usedPopupList.Find(x => x == popup))
        {
            CustomUtils.Log($"{name} 해당 팝업은 이미 사용 중 입니다",true);
            return null;
        }

        return popup;
    }

    public PopupInit UsedFind(string name)
    {
        var popup = popupList.Find(x => x.popup.name == name)?.popup;

        return usedPopupList.Find(x => x == popup);
    }

    public PopupInit Show(string name)
    {
        var popup = Find(name);

        if (popup == null)
        {
            return null;
        }

        usedPopupList.Add(popup);
        // Depth steps by 5 for each open popup so that later popups sit above earlier ones: the
        // first shown gets 105 and a second one gets 110.
        popup._depth = 100 + (usedPopupList.Count * 5);

        popup.ShowInitialize();

        return popup;
    }

    public PopupInit Show(int number)
    {
        var popup = popupList[number].popup;

        if (popup == null)
        {
            return null;
        }

        usedPopupList.Add(popup);
        popup._depth = 100 + (usedPopupList.Count * 5);

        popup.ShowInitialize();

        return popup;
    }

    public void Hide(PopupInit popup)
    {
        // Removal waits for the EventAnimation callback, so until that event is raised the popup
        // still counts in GetUsedListCount and is still the one Escape acts on.
        popup.EventAnimation += (() =>
        {
            usedPopupList.Remove(popup);
        });

        popup.HideInitialize();
    }

    public void Hide(string name)
    {
        var popup = UsedFind(name);

        popup.EventAnimation += (() =>
        {
            usedPopupList.Remove(popup);
        });

        popup.HideInitialize();
    }

    public void Hide(int number)
    {
        var popup = popupList[number].popup;

        popup.EventAnimation += (() =>
        {
            usedPopupList.Remove(popup);
        });

        popup.HideInitialize();
    }

    public int GetUsedListCount()
    {
        return usedPopupList.Count;
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (disableBackSpace == true || MoreGame.IsShowing)
                return;
            
            if (usedPopupList.Count > 0)
            {
                // Escape is ignored while the top popup is animating; otherwise that popup's
                // OnCencel handles closing.
                if (usedPopupList[usedPopupList.Count - 1].OnAnimation == false)
                {
                    usedPopupList[usedPopupList.Count - 1].OnCencel();
                }
            }
            else
            {
                switch (Singleton<GameManager>.Instance.CurrentSceneState)
                {
                    case SceneState.THREEMATCH:
                        if (Singleton<GameManager>.Instance.CurrentGameState == GameState.READY)
                        {
                            (Show("PausePopup") as PausePopup).Init();
                        }
                        break;

                    case SceneState.PROLOGUE:
                    case SceneState.TITLE:
                    case SceneState.WORLDMAP:
                        (Show("ExitPopup") as ExitPopup).Init();
                        break;
                }
            }
        }
    }

    [System.Serializable]
    class PopupList
    {
        public string name;
        public PopupInit popup;
    }
}
