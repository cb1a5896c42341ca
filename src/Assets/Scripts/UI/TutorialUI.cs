/*
 * Runs scripted story and tutorial dialogue over a match. StartTutorial loads every story row with
 * the given id, puts the match in the tutorial state and starts a coroutine that shows one row at
 * a time with a speaker and a listener portrait. Each row waits, while no popup is open, for a
 * click away from enabled buttons or for Escape, then advances, or it hides the view and waits
 * when the row's tutorial needs a game event. Highlight masks come from a pool and stay grouped in
 * maskList until DeleteMaskAll returns them, and ending or skipping logs analytics and sets the
 * match to READY or CLEARED.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

/// <summary>
/// One group of pooled mask pieces created by a single CreateMask call; the group also holds the
/// board offsets it covers when it is built from tutorial data.
/// </summary>
[System.Serializable]
public class TutorialMask
{
    public List<TutorialUIMask> mask = new List<TutorialUIMask>();
    public TutorialVector vector = new TutorialVector();
}

/// <summary>
/// Keeps X and Y as parallel lists, so index i of both lists makes one pair; the argument-less
/// construction used by TutorialMask leaves both lists empty.
/// </summary>
public class TutorialVector
{
    public List<int> X = new List<int>();
    public List<int> Y = new List<int>();

    public TutorialVector(params Vector2Int[] vector)
    {
        for (int i = 0; i < vector.Length; i++)
        {
            X.Add(vector[i].x);
            Y.Add(vector[i].y);
        }
    }
}

/// <summary>
/// A portrait slot matched to story rows by CharacterName, with its own name and dialogue labels.
/// </summary>
[System.Serializable]
public class TutorialCharacter
{
    public NPCAnimation Character;
    public string CharacterName;
    public Vector2 OriginPosition;
    
    public UILabel Name;
    public UILabel Context;
}

public class TutorialUI : MonoBehaviour
{
    #region Singletone

    public static TutorialUI Instance = null;

	/// <summary>
	/// The first instance becomes Instance; any later one destroys only this component and leaves
	/// its GameObject in place.
	/// </summary>
	void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(this);
        }
    }

    #endregion

    #region 마스크 관련

    [Space(5)]
    [Header("마스크 관련")]
    [SerializeField]
    GameObject _glow;

    [SerializeField]
    List<TutorialMask> maskList = new List<TutorialMask>();

    /// <summary>
    /// Each Vector4 is one rectangle, with x and y as the local position and z and w as the size
    /// floored to whole pixels; for example, (10, 20, 80.7, 40.2) gives an 80 by 40 mask at (10,
    /// 20).
    /// </summary>
    public void CreateMask(params Vector4[] pos)
    {
        _glow.SetActive(true);

        TutorialMask mask = new TutorialMask();

        for (int i = 0; i < pos.Length; i++)
        {
            var texture = Singleton<ObjectPoolManager>.Instance.Mask.Get("Mask").GetComponent<TutorialUIMask>();
            texture.m_texture.width = Mathf.FloorToInt(pos[i].z);
            texture.m_texture.height = Mathf.FloorToInt(pos[i].w);
            texture.m_texture.transform.localPosition = new Vector3(pos[i].x, pos[i].y, 0f);
            texture.m_texture.transform.localScale = Vector3.one;
            mask.mask.Add(texture);
        }

        maskList.Add(mask);
    }

    public void CreateMask(int id, params Vector4[] pos)
    {
        _glow.SetActive(true);

        TutorialMask mask = new TutorialMask();

        for (int i = 0; i < pos.Length; i++)
        {
            var texture = Singleton<ObjectPoolManager>.Instance.Mask.Get("Mask").GetComponent<TutorialUIMask>();
            texture.m_texture.width = Mathf.FloorToInt(pos[i].z);
            texture.m_texture.height = Mathf.FloorToInt(pos[i].w);
            texture.m_texture.transform.localPosition = new Vector3(pos[i].x, pos[i].y, 0f);
            texture.m_texture.transform.localScale = Vector3.one;
            mask.mask.Add(texture);
            // Unlike the overload above, this one also calls Init on each piece with the tutorial
            // id and no tile, so a piece can show the click hint but never the move hint, which
            // needs a tile.
            texture.Init(id, null);
        }

        maskList.Add(mask);
    }

    public void CreateMask(int width, int height, bool isNGUIObj, params GameObject[] obj)
    {
        _glow.SetActive(true);

        TutorialMask mask = new TutorialMask();

        for (int i = 0; i < obj.Length; i++)
        {
            var texture = Singleton<ObjectPoolManager>.Instance.Mask.Get("Mask").GetComponent<TutorialUIMask>();
            texture.m_texture.width = width;
            texture.m_texture.height = height;
            // NGUI objects supply their own local position, while other objects are converted from
            // world space through ThreeMatchUI; in both cases the result is written to the mask's
            // world position.
            texture.transform.position = isNGUIObj ? new Vector3(obj[i].transform.localPosition.x, obj[i].transform.localPosition.y, 0f) : new Vector3(ThreeMatchUI.Instance.GetLocalSPosition(obj[i].transform.position).x, ThreeMatchUI.Instance.GetLocalSPosition(obj[i].transform.position).y, 0f);
            texture.transform.localScale = Vector3.one;
            mask.mask.Add(texture);
        }

        maskList.Add(mask);
    }

    public void CreateMask(int tutorialID, int width, int height)
    {
        _glow.SetActive(true);

        MatchManager manager = Singleton<MatchManager>.Instance;
        TutorialMask mask = new TutorialMask();

        TutorialParseData data = PARSINGDATA.TUTORIAL_DATA.TUTORIAL_DATA.Find(x => x.TUTORIAL_ID == tutorialID);

        // Each pair is built from (Yn, Xn), so vector.X receives the row's Y1 to Y5 and vector.Y
        // receives X1 to X5, and these lists give the tile x and y below.
        mask.vector = new TutorialVector(new Vector2Int(data.Y1, data.X1), new Vector2Int(data.Y2, data.X2),
                                               new Vector2Int(data.Y3, data.X3), new Vector2Int(data.Y4, data.X4), new Vector2Int(data.Y5, data.X5));

        for (int i = 0; i < mask.vector.X.Count; i++)
        {
            // A zero in either coordinate marks an unused slot, so one group highlights at most
            // five tiles.
            if (mask.vector.X[i] == 0 || mask.vector.Y[i] == 0)
                continue;

            // Offsets are 1-based from the current map origin; for example, offset (1, 1) picks
            // the tile at the origin and (3, 2) picks the one 2 further in x and 1 further in y.
            MapTile tile = manager.GetMapTile(manager.GetCurrentMapPosX() + mask.vector.X[i] - 1, manager.GetCurrentMapPosY() + mask.vector.Y[i] - 1);
            var maskTexture = Singleton<ObjectPoolManager>.Instance.Mask.Get("Mask").GetComponent<TutorialUIMask>();
            maskTexture.m_texture.width = width;
            maskTexture.m_texture.height = height;
            maskTexture.transform.position = new Vector3(ThreeMatchUI.Instance.GetLocalSPosition(tile.transform.position).x, ThreeMatchUI.Instance.GetLocalSPosition(tile.transform.position).y, 0f);
            maskTexture.transform.localScale = Vector3.one;
            // Only the piece for slot 0 is given Init with its tile, so if slot 0 is skipped as
            // empty, no piece in this group is initialized.
            if (i == 0)
            {
                maskTexture.Init(tutorialID, tile);
            }
            mask.mask.Add(maskTexture);
        }

        maskList.Add(mask);
    }

    /// <summary>
    /// Returns every piece to the pool and empties each group and the list itself, so
    /// GetUsedMaskCount returns 0 afterwards.
    /// </summary>
    public void DeleteMaskAll()
    {
        _glow.SetActive(false);

        for (int i = 0; i < maskList.Count; i++)
        {
            for (int j = 0; j < maskList[i].mask.Count; j++)
            {
                Singleton<ObjectPoolManager>.Instance.Mask.Return(maskList[i].mask[j].gameObject);
            }

            maskList[i].mask.Clear();
        }

        maskList.Clear();
    }

    public int GetUsedMaskCount()
    {
        return maskList.Count;
    }

    /// <summary>
    /// id is an index into maskList in creation order, not a tutorial id.
    /// </summary>
    public TutorialVector GetMaskVectorList(int id)
    {
        return maskList[id].vector;
    }

    #endregion

    #region 스토리/튜토리얼 관련

    [SerializeField]
    GameObject storyView;

    [SerializeField]
    GameObject skipBtn;

    [Space(5)]
    [Header("스토리/튜토리얼 관련")]
    [SerializeField]
    List<TutorialCharacter> charList = new List<TutorialCharacter>();

    /// <summary>
    /// storyList holds the rows for tutorialID in parsed order, and tutorialIndex points at the row
    /// being shown.
    /// </summary>
    List<StoryParseData> storyList = new List<StoryParseData>();

    public int tutorialID;
    public int tutorialIndex;
    public bool tutorialPlaying;

    /// <summary>
    /// With isStart true the rows are reloaded and play starts at index 0, and with false play
    /// continues at tutorialIndex. Nothing happens in auto mode, for ids of 0 or below, or when the
    /// index is past the last row.
    /// </summary>
    public void StartTutorial(bool isStart, int tutorialID)
    {
        if (Singleton<GameManager>.Instance.Auto)
            return;

        if (tutorialID <= 0)
            return;

        if (isStart)
        {
            this.tutorialID = tutorialID;
            tutorialIndex = 0;
            storyList.Clear();
            storyList.AddRange(PARSINGDATA.STORY_DATA.STORY_DATA.FindAll(x => x.STORY_ID == tutorialID));
        }
        if (storyList.Count <= tutorialIndex)
            return; 

        Singleton<MatchManager>.Instance.SetCurrentState(GameState.TUTORIAL);
        storyView.SetActive(true);
        skipBtn.SetActive(true);
        tutorialPlaying = true;

        // Stopping all coroutines ends the previous row's TutorialText, so only one runs at a
        // time.
        StopAllCoroutines();
        StartCoroutine(TutorialText());
    }

    /// <summary>
    /// Hides every portrait and clears its text, then shows slot 0, plus slot 1 when the current
    /// row has CHR_CALL set; it indexes slots 0 and 1 directly, so charList needs at least two
    /// entries.
    /// </summary>
    public void SetCharClear()
    {
        for (int i = 0; i < charList.Count; i++)
        {
            charList[i].Character.gameObject.SetActive(false);
            charList[i].Context.text = string.Empty;
        }
        if (storyList[tutorialIndex].CHR_CALL)
        {
            charList[0].Character.gameObject.SetActive(true);
            charList[1].Character.gameObject.SetActive(true);
        }
        else
        {
            charList[0].Character.gameObject.SetActive(true);
        }
    }

    private IEnumerator TutorialText()
    {
        yield return new WaitForEndOfFrame();
        
        string text = PARSINGDATA.FINDTEXT(storyList[tutorialIndex].TEXT_ID);

        // The speaker is the first slot whose name matches CHR_NAME and the listener is the first
        // that does not; the listener is faded gray and its text hidden.
        TutorialCharacter main = charList.Find(x => x.CharacterName == storyList[tutorialIndex].CHR_NAME);
        TutorialCharacter sub = charList.Find(x => x.CharacterName != storyList[tutorialIndex].CHR_NAME);

        main.Context.gameObject.SetActive(true);
        sub.Context.gameObject.SetActive(false);
        main.Character.OnFade(false);
        sub.Character.OnFade(true);

        if (!main.Character.isActiveAndEnabled)
        {
            main.Character.gameObject.SetActive(true);
        }
        // On the first row SetCharClear overrides the visibility just set, so only slot 0, and
        // slot 1 with CHR_CALL, stay shown.
        if (tutorialIndex == 0)
        {
            SetCharClear();
        }

        {
            // A move_out clip is held back until after the input wait, so the character leaves
            // only once the row has been dismissed.
            if (storyList[tutorialIndex].CHR_ANI != "move_out")
            {
                main.Character.SetAnimation(storyList[tutorialIndex].CHR_ANI);
            }
        }

        sub.Character.SetAnimation("idle");

        main.Context.text = text;

        // A row with a positive TUTORIAL_ID also gets a highlight mask.
        if (GetCurrentTutorialID() > 0)
        {
            CreateTutorialMask();
        }

        // Input is ignored for the first half second of each row.
        yield return new WaitForSeconds(0.5f);
        
        while (true)
        {
            // Clicks and Escape are ignored while any popup is open.
            if (PopupManager.Instance.GetUsedListCount() > 0)
            {
                yield return Time.deltaTime;
            }
            else
            {
                if (Input.GetMouseButtonDown(0))
                {
                    // A click advances only when CustomUtils.RayCastEnableButton returns false for
                    // the point under the cursor through camera2D.
                    if (!CustomUtils.RayCastEnableButton(ThreeMatchUI.Instance.camera2D.ScreenPointToRay(Input.mousePosition).origin))
                        break;
                }

                if (Input.GetKeyDown(KeyCode.Escape))
                {
                    break;
                }

                yield return Time.deltaTime;
            }
        }

        if (storyList.Count > tutorialIndex)
        {
            // The move_out clip plays now, and the coroutine waits until NPCAnimation deactivates
            // the character when that clip completes.
            if (storyList[tutorialIndex].CHR_ANI == "move_out")
            {
                main.Character.SetAnimation(storyList[tutorialIndex].CHR_ANI);
                yield return new WaitUntil(() => !main.Character.isActiveAndEnabled);
            }
            // Rows without a tutorial advance at once, and GUIDE rows advance when their EVENT is
            // NONE. GUIDE rows with an event, and every other tutorial type, only hide the view
            // and keep the masks, storyList and tutorialIndex as they are.
            if (GetCurrentTutorialID() <= 0)
            {
                NextTutorial();
            }
            else if (PARSINGDATA.TUTORIAL_DATA.TUTORIAL_DATA.Find(X => X.TUTORIAL_ID == GetCurrentTutorialID()).TUTORIAL_TYPE == "GUIDE")
            {
                if (GetCurrentTutorialEvent() == "NONE")
                {
                    NextTutorial();
                }
                else
                {
                    WaitTutorial();
                }
            }
            else
                WaitTutorial();
        }
        else
        {
            NextTutorial();
        }

    }

    private void CreateTutorialMask()
    {
        TutorialParseData data = PARSINGDATA.TUTORIAL_DATA.TUTORIAL_DATA.Find(X => X.TUTORIAL_ID == storyList[tutorialIndex].TUTORIAL_ID);

        // MATCH tutorials highlight board tiles at 78 by 78 each; other types use one rectangle
        // taken from the row's X, Y, WIDTH and HEIGHT.
        if (data.TUTORIAL_TYPE == "MATCH")
        {
            CreateMask(storyList[tutorialIndex].TUTORIAL_ID, 78, 78);
        }
        else CreateMask(data.TUTORIAL_ID, new Vector4[] { new Vector4(data.X, data.Y, data.WIDTH, data.HEIGHT) });
    }

    /// <summary>
    /// Moving past the last row ends the tutorial; otherwise the next row is shown without
    /// reloading storyList.
    /// </summary>
    private void NextTutorial()
    {
        tutorialIndex++;
        
        if (storyList.Count > tutorialIndex)
        {
            StartTutorial(false, tutorialID);
        }
        else
        {
            EndTutorial();
        }
    }

    /// <summary>
    /// Hides the dialogue but keeps the masks, storyList and tutorialIndex, so a later
    /// StartTutorial(false, id) resumes at this same row.
    /// </summary>
    private void WaitTutorial()
    {
        skipBtn.SetActive(false);
        storyView.SetActive(false);
        tutorialPlaying = false;
    }

    /// <summary>
    /// addCount moves tutorialIndex past the current row, and dontSkip false suppresses the Done
    /// event so that SkipTutorial can log Skip instead.
    /// </summary>
    public void EndTutorial(bool addCount = false, bool dontSkip = true)
    {
        StopAllCoroutines();

        if (addCount)
        {
            tutorialIndex++;
        }

        storyView.SetActive(false);
        skipBtn.SetActive(false);
        tutorialPlaying = false;
        
        DeleteMaskAll();

        if (dontSkip)
        {
            Analytics.LogEvent("Story", string.Format(string.Format("Story{0:D4}", tutorialID)), "Done");
        }

        // Tutorial 122 always returns to READY; otherwise a stage whose STORY_START is RESULT goes
        // to CLEARED. GameData.stage is read as 1-based, so stage 1 uses row 0.
        if (tutorialID == 122)
        {
            Singleton<MatchManager>.Instance.SetCurrentState(GameState.READY);
        }
        else
        {
            if (PARSINGDATA.STAGE_DATA.STAGE_DATA[GameData.stage - 1].STORY_START == "RESULT")
            {
                Singleton<MatchManager>.Instance.SetCurrentState(GameState.CLEARED);
            }
            else
            {
                Singleton<MatchManager>.Instance.SetCurrentState(GameState.READY);
            }
        }
    }

    public void SkipTutorial()
    {
        // Setting the index to the row count makes GetCurrentTutorialID return -1 and makes any
        // later StartTutorial(false, id) return at once.
        tutorialIndex = storyList.Count;
        DeleteMaskAll();
        EndTutorial(false, false);

        Analytics.LogEvent("Story", string.Format(string.Format("Story{0:D4}", tutorialID)), "Skip");
    }

    public int GetCurrentTutorialID()
    {
        if (storyList.Count > tutorialIndex)
        {
            return storyList[tutorialIndex].TUTORIAL_ID;
        }

        return -1;
    }

    /// <summary>
    /// Looks up the tutorial row for the current id; TutorialText calls this only after checking
    /// that id is positive.
    /// </summary>
    public string GetCurrentTutorialEvent()
    {
        return PARSINGDATA.TUTORIAL_DATA.TUTORIAL_DATA.Find(x => x.TUTORIAL_ID == GetCurrentTutorialID()).EVENT;
    }

    #endregion
}
