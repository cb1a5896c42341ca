/*
 * Drives a Spine-animated sky. Each background skeleton loops an "idle_time" animation whose
 * events mark day, sunset and night, and State_Event answers those events by switching every cloud
 * skeleton to the matching loop and toggling the star object. Start applies each cloud's speed and
 * alpha, then calls Initialize, which restarts the background tracks at slow speed and keeps their
 * TrackEntry handles in entry, indexed like sa_BackGround. InitTime jumps those tracks to the
 * phase picked from the stage, using GetTime to read event times. SetBackGround speeds the tracks
 * up for a while through a CustomStopWatch timer.
 */
using DG.Tweening;
using Spine;
using Spine.Unity;
using System;
using System.Collections.Generic;
using UnityEngine;

public class Background : MonoBehaviour
{
    [SerializeField]
    GameObject go_star;

    [Serializable]
    class Cloud
    {
        public SkeletonAnimation cloud;
        public float startTrackTime;
        public float startTrackScale = 0.3f;
        public float opercity = 1.0f;
    }

    [SerializeField]
    List<Cloud> sa_Cloud = new List<Cloud>();
    [SerializeField]
    List<SkeletonAnimation> sa_BackGround = new List<SkeletonAnimation>();

    List<TrackEntry> entry = new List<TrackEntry>();

    void Start()
    {
        for(int i = 0; i < sa_Cloud.Count; i++)
        {
            sa_Cloud[i].cloud.state.GetCurrent(0).TimeScale = sa_Cloud[i].startTrackScale;
            sa_Cloud[i].cloud.Skeleton.SetColor(new Color(1, 1, 1, sa_Cloud[i].opercity));
        }
        Initialize();
    }

    public void Initialize()
    {
        for (int i = 0; i < sa_BackGround.Count; i++)
        {
            if (sa_BackGround.Count > entry.Count)
            {
                entry.Add(new TrackEntry());
            }
            entry[i] = sa_BackGround[i].state.SetAnimation(0, "idle_time", true);
            entry[i].Event += State_Event;
            entry[i].TrackTime = 0;
            entry[i].TimeScale = 0.1f;
        }
    }

    public void InitTime()
    {
        Initialize();

        // The phase repeats every three stages: stage 7 gives 7 % 3 = 1, so the sky starts 3
        // seconds past the "time_day" marker. The clouds get a zero mix so they match at once
        // instead of blending over 4 seconds.
        switch (GameData.stage % 3)
        {
            case 0:
                for (int i = 0; i < sa_BackGround.Count; i++) { entry[i].TrackTime = GetTime(i, "time_night") + 3f; }
                SetCloud("idle_night", 0);
                go_star.SetActive(true);
                break;
            case 1:
                for (int i = 0; i < sa_BackGround.Count; i++) { entry[i].TrackTime = GetTime(i, "time_day") + 3f; }
                SetCloud("idle_day", 0);
                go_star.SetActive(false);
                break;
            case 2:
                for (int i = 0; i < sa_BackGround.Count; i++) { entry[i].TrackTime = GetTime(i, "time_sunset") + 3f; }
                SetCloud("idle_sunset", 0);
                go_star.SetActive(false);
                break;
        }
    }

    /// <summary>
    /// Walks the animation timelines of entry[id] and returns the time of the first event key with
    /// that name. It returns 0 when there is none, which makes InitTime start the track at 3
    /// seconds.
    /// </summary>
    public float GetTime(int id, string eventName)
    {
        for (int i = 0; i < entry[id].Animation.Timelines.Items.Length; i++)
        {
            if (entry[id].Animation.Timelines.Items[i] is EventTimeline)
            {
                EventTimeline eventTimeline = entry[id].Animation.Timelines.Items[i] as EventTimeline;
                for (int j = 0; j < eventTimeline.Events.Length; j++)
                {
                    if (eventTimeline.Events[j].Data.Name == eventName)
                    {
                        return eventTimeline.Events[j].Time;
                    }
                }
            }
        }
        return 0;
    }

    void SetCloud(string cloudName, float duration = 4.0f)
    {
        for (int i = 0; i < sa_Cloud.Count; i++)
        {
            // Carrying the old track time over keeps the new cloud loop at the same point, and
            // MixDuration blends from the old loop over duration seconds.
            float trackTime = sa_Cloud[i].cloud.state.GetCurrent(0).TrackTime;
            sa_Cloud[i].cloud.state.SetAnimation(0, cloudName, true).TrackTime = trackTime;
            sa_Cloud[i].cloud.state.GetCurrent(0).MixDuration = duration;
        }
    }

    // 콤보에 따른 배경 컨트롤
    // time : 현재 TrackTime + 이벤트 시간
    public void SetBackGround(float time)
    {        
        // Outside bonus time the tracks run at 0.3, three times the idle 0.1, until the timer
        // passes time; then they drop back and the timer stops. During bonus time they stay at 0.1
        // and the timer keeps running.
        Singleton<CustomStopWatch>.Instance.StartTimer("ChangeBackGround", SceneState.THREEMATCH, 0, 0.1f, () =>
        {
            if (Singleton<GameManager>.Instance.CurrentGameState != GameState.BONUSTIME)
            {
                if (Singleton<CustomStopWatch>.Instance.GetTimer("ChangeBackGround") <= time)
                {
                    for (int i = 0; i < entry.Count; i++)
                    {
                        entry[i].TimeScale = 0.3f;
                    }
                }
                else
                {
                    for (int i = 0; i < entry.Count; i++)
                    {
                        entry[i].TimeScale = 0.1f;
                    }

                    Singleton<CustomStopWatch>.Instance.StopTimer("ChangeBackGround");
                }
            }
            else
            {
                for (int i = 0; i < entry.Count; i++)
                {
                    entry[i].TimeScale = 0.1f;
                }
            }
        });
    }

    void State_Event(TrackEntry trackEntry, Spine.Event e)
    {
        // Each event picks a cloud loop with the default 4-second blend. The star shows only at
        // night, and time_sunset2 reuses the sunset clouds.
        if (e.Data.Name == "time_day")
        {
            SetCloud("idle_day");
            go_star.SetActive(false);
        }
        else if (e.Data.Name == "time_sunset")
        {
            SetCloud("idle_sunset");
            go_star.SetActive(false);
        }
        else if (e.Data.Name == "time_night")
        {
            SetCloud("idle_night");
            go_star.SetActive(true);
        }
        else if (e.Data.Name == "time_sunset2")
        {
            SetCloud("idle_sunset");
            go_star.SetActive(false);
        }
    }
}
