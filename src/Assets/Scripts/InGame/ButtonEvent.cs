/*
 * Shrinks the button to 95% while pressed; release plays the button sound and restores scale, as
 * does disabling.
 */
using DG.Tweening;
using UnityEngine;

public class ButtonEvent : MonoBehaviour
{
    public void PressButton()
    {
        transform.localScale = Vector3.one * 0.95f;
    }

    public void ReleaseButton()
    {
        Singleton<AudioManager>.Instance.PlaySound("button", false, 1);
        transform.localScale = Vector3.one;
    }

    private void OnDisable()
    {
        transform.localScale = Vector3.one;
    }
}
