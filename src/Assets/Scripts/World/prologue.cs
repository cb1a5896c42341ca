using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class prologue : MonoBehaviour
{
    [SerializeField] List<Text> textList = new List<Text>();
    
    // Start is called before the first frame update
    void Start()
    {
        for(int cnt = 0; cnt < textList.Count; cnt++)
        {
            textList[cnt].text = PARSINGDATA.FINDTEXT(4001 + cnt);
        }
    }

    public void Skip()
    {
        if (PlayerPrefs.GetInt("Prologue", 0) == 0)
        {
            PlayerPrefs.SetInt("Prologue", 1);
            PlayerPrefs.Save();
        }
        if (!PrologueUI.Instance.OptionToTitle)
        {
            Singleton<GameManager>.Instance.CurrentSceneState = SceneState.TITLE;
        }
        else
        {
            PrologueUI.Instance.OptionToTitle = false;
            Singleton<GameManager>.Instance.CurrentSceneState = SceneState.WORLDMAP;
        }
    }
}
