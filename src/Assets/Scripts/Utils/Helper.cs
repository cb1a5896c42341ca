using DG.Tweening;
using UnityEngine;

public static class Helper
{
    // 알파값만 바꾼 색
    public static Color SetA(Color color, float a)
    {
        return new Color(color.r, color.g, color.b, a);
    }

    // 스프라이트를 motion 만큼 duration 동안 움직이는 시퀀스
    public static Sequence MakeMotionVectorSequence(this SpriteRenderer sprite, Vector3 motion, float duration)
    {
        Sequence seq = DOTween.Sequence();
        seq.Append(sprite.transform.DOLocalMove(sprite.transform.localPosition + motion, duration));
        return seq;
    }
}
