using System;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// 타이틀 : 시작할때 데이터와 SDK 를 불러오고, 시작 버튼으로 월드맵에 들어간다.
/// </summary>
public class TitleUI : MonoBehaviour
{
    void Awake()
    {
        DataParse.InitializeData();
        FaceBook.Intiailize();
        Analytics.InitializePush();
        AdxManager.CreateAD();

        // TimeSpan.Zero sets no cache age, so every launch asks for fresh remote values.
        Firebase.RemoteConfig.FirebaseRemoteConfig.FetchAsync(TimeSpan.Zero).ContinueWith(task =>
        {
            // Remote values count as applied only when the fetch ran to completion and activation
            // returned true. A faulted or cancelled fetch passes false.
            DataParse.SetRemoteConfigData(task.Status == TaskStatus.RanToCompletion && Firebase.RemoteConfig.FirebaseRemoteConfig.ActivateFetched());
        }, TaskContinuationOptions.ExecuteSynchronously);
    }

    // 시작 버튼
    public void OnStart()
    {
        Singleton<GameManager>.Instance.CurrentSceneState = SceneState.WORLDMAP;
    }
}
