/*
 * Language picker: each Language entry pairs a SystemLanguage with the check mark shown next to
 * it. Init marks the stored language. A selection saves the language, reloads localized data, and
 * refreshes open popups.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Language
{
    public SystemLanguage SelectLanguage;
    public UISprite CheckSprite;
}

public class LanguagePopup : PopupInit
{
    [SerializeField]
    List<Language> checkList = new List<Language>();

    public void Init()
    {
        for(int a=0; a<checkList.Count; a++)
        {
            checkList[a].CheckSprite.gameObject.SetActive(false);
        }
        string current = UserData.data.selectLocalize;
        // A stored "Chinese" is shown as ChineseSimplified, because that is the value checked
        // against the list.
        if (current == SystemLanguage.Chinese.ToString())
            current = SystemLanguage.ChineseSimplified.ToString();

        checkList.Find(x => x.SelectLanguage.ToString() == current).CheckSprite.gameObject.SetActive(true);

    }

    public void OnLanguageChange(string number)
    {
        for (int a = 0; a < checkList.Count; a++)
        {
            checkList[a].CheckSprite.gameObject.SetActive(false);
        }
        // The button passes its list index as a string, so "0" selects the first entry.
        checkList[int.Parse(number)].CheckSprite.gameObject.SetActive(true);

        UserData.data.selectLocalize = checkList[int.Parse(number)].SelectLanguage.ToString();
        Singleton<GameManager>.Instance.SaveString("Localize", UserData.data.selectLocalize);
        // Localized data is reloaded before the popups refresh, so they pick up the new text.
        DataParse.SetLocalize();
        PopupManager.Instance.RefreshLocalize();
    }

    public override void OnCencel()
    {
        if (!OnAnimation)
            PopupManager.Instance.Hide(this);
    }


}
