/*
 * A pooled highlight piece with an optional looping finger hint made with DOTween. Init hides the
 * finger and kills any running sequence, then looks up the tutorial row. Given a tile, it loops a
 * fade-in while moving toward the neighbour tile named by the first letter of MOVE. Given an EVENT
 * other than NONE, it loops a fade in and out in place. OnDisable hides the finger and kills the
 * sequence again.
 */
using DG.Tweening;
using UnityEngine;

public class TutorialUIMask : MonoBehaviour
{
    [SerializeField]
    UISprite m_finger;

    public UITexture m_texture;

    Sequence seq;

    public void Init(int id, MapTile tile = null)
    {
        m_finger.gameObject.SetActive(false);
        // Killing first stops any sequence a reused pooled piece may still be running.
        seq.Kill();

        //이동 튜토리얼 이벤트가 있는 경우
        var moveTuto = PARSINGDATA.TUTORIAL_DATA.TUTORIAL_DATA.Find(x => x.TUTORIAL_ID == id);

        if (moveTuto != null && tile != null)
        {
            // The first character of MOVE is parsed as a MapTileDirection, with MapTileDirection.D
            // passed as the default, and the neighbour tile's world position is converted to a UI
            // position.
            Vector3 pos = ThreeMatchUI.Instance.GetLocalSPosition(Singleton<MatchManager>.Instance.GetNeighborMapTile(tile, 
                CustomUtils.ParseEnum<MapTileDirection>(MapTileDirection.D, moveTuto.MOVE.Substring(0, 1))).transform.position);

            var m_target = m_finger;
            m_target.gameObject.SetActive(true);

            m_target.transform.localScale = Vector3.one * 0.6f;

            seq = DOTween.Sequence();

            //이미지 알파
            m_target.color = new Color32(255, 255, 255, 0);
            m_target.transform.localPosition = Vector3.zero;

            //알파
            seq.Append(DOTween.ToAlpha(() => m_target.color, color => m_target.color = color, 1f, 0.5f));
            // The finger fades in over 0.5 s while moving for 1 s, then fades out from 1.0 s to
            // 1.5 s, so each loop lasts 1.5 s and restarts from its start point.
            seq.Join(m_target.transform.DOMove(new Vector3(pos.x, pos.y, 0f), 1f));
            seq.Insert(1.0f, DOTween.ToAlpha(() => m_target.color, color => m_target.color = color, 0f, 0.5f));

            //트윈 루핑
            seq.SetLoops(-1, LoopType.Restart);

        }

        //타일 클릭 이벤트가 있는 경우
        if (moveTuto != null && moveTuto.EVENT != "NONE")
        {
            var m_target = m_finger;
            m_target.gameObject.SetActive(true);
            m_target.transform.localPosition = Vector3.zero;
            m_target.transform.localRotation = Quaternion.identity;
            m_target.transform.localScale = Vector3.one;

            //이미지 알파
            m_target.color = new Color32(255, 255, 255, 0);
            seq = DOTween.Sequence();

            //알파
            seq.Append(DOTween.ToAlpha(() => m_target.color, color => m_target.color = color, 1f, 0.5f));
            // Here the finger only blinks in place: it fades in over 0.5 s, holds, and fades out
            // from 1.0 s to 1.5 s, then restarts.
            seq.Insert(1.0f, DOTween.ToAlpha(() => m_target.color, color => m_target.color = color, 0f, 0.5f));

            //트윈 루핑
            seq.SetLoops(-1, LoopType.Restart);

            if (moveTuto.EVENT == "ITEM3")
            {
                // For ITEM3 the rotation is built from raw quaternion components, with z set to
                // 180 and the current w kept.
                m_target.transform.localRotation = new Quaternion(0f, 0f, 180f, m_target.transform.localRotation.w);
            }
        }
    }

    /// <summary>
    /// Disabling the piece hides the finger and stops its loop, so neither carries over to its next
    /// use.
    /// </summary>
    private void OnDisable()
    {
        m_finger.gameObject.SetActive(false);
        seq.Kill();
    }
}
