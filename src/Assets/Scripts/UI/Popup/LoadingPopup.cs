/*
 * Loading overlay: DisableLoading hides it and queues loadEvent to run once. Cancel does nothing,
 * so the back action cannot close it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadingPopup : PopupInit
{
    public System.Action loadEvent;
    public void DisableLoading()
    {
        PopupManager.Instance.Hide(this);
        EventAnimation += () =>
        {
            if (loadEvent != null)
                loadEvent();

            // Cleared after running so the same action is not run again on a later hide.
            loadEvent = null;
        };
    }

    public override void OnCencel()
    {

    }
}
