/*
 * Keeps named timers in a static dictionary, each advanced by its own coroutine. While the game's
 * current scene state equals the one a timer was started with, or regardless of state when
 * isAlways is set, the coroutine adds its step to the timer every step seconds and calls an
 * optional action each time. Stopping halts the coroutine but keeps the entry readable until it is
 * removed. The formatting methods turn a count of seconds into a clock string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CustomStopWatch : Singleton<CustomStopWatch>
{
    /// <summary>
    /// Holds one timer's running count in seconds, the scene state it counts in, its coroutine and
    /// whether it ignores the state; the per-step callback reaches the coroutine as an argument,
    /// not through the action field.
    /// </summary>
    [Serializable]
    public class Watch
    {
        public IEnumerator stopWatch;
        public float timer;
        public bool isAlways;
        public SceneState isState;
        public Action action;

        public Watch(float _timer, SceneState _isState, IEnumerator _stopWatch,bool _isAlways = false)
        {
            this.timer = _timer;
            this.isState = _isState;
            this.stopWatch = _stopWatch;
            this.isAlways = _isAlways;
        }
    }

    /// <summary>
    /// Static, so every instance shares the same timers.
    /// </summary>
    public static Dictionary<string, Watch> Timer = new Dictionary<string, Watch>();

    public CustomStopWatch() { }

    // 타이머 시작
    public void StartTimer(string _name, SceneState _isState, float _time = 0, float _delay = 0.1f, Action _action = null,bool _isAlways = false) //delay일정 시간이 지나면 read에 몇초인지 알려준다.
    {
        // Starting a name that already exists stops and removes the old timer first, so the count
        // restarts from _time.
        if (!Timer.ContainsKey(_name))
        {
            Timer.Add(_name, new Watch(_time, _isState, StartStopWatch(_name, _delay, _action),_isAlways));
            StartCoroutine(Timer[_name].stopWatch);
        }
        else
        {
            StopRemoveTimer(_name);
            Timer.Add(_name, new Watch(_time, _isState, StartStopWatch(_name, _delay, _action), _isAlways));
            StartCoroutine(Timer[_name].stopWatch);
        }
    }

    // 타이머 정지 및 삭제
    public void StopRemoveTimer(string _name)
    {
        if (Timer.ContainsKey(_name))
        {
            // The coroutine is stopped before the entry is removed, because its loop reads
            // Timer[_name] on every step.
            StopCoroutine(Timer[_name].stopWatch);
            Timer.Remove(_name);
        }
    }

    // 타이머 정지(딕셔너리 삭제X)
    public void StopTimer(string _name)
    {
        if (Timer.ContainsKey(_name))
        {
            StopCoroutine(Timer[_name].stopWatch);
        }
    }

    // 모든 타이머 정지
    public void StopAllTimer()
    {
        // StopTimer leaves entries in place, so the dictionary is not changed while it is
        // enumerated.
        foreach (KeyValuePair<string, Watch> watch in Timer)
        {
            // 타이머 정지
            StopTimer(watch.Key);
        }
    }

    // 모든 타이머 정지
    public void StopAllTimer(SceneState isState)
    {
        foreach (KeyValuePair<string, Watch> watch in Timer)
        {
            // 상태따라 정지
            if(watch.Value.isState == isState)
                StopTimer(watch.Key);
        }
    }

    // 타이머 사용 중인지 확인
    public bool isUseTimer(string _name)
    {
        return Timer.ContainsKey(_name) ? true : false;
    }

    // 타이머 가져오기
    public float GetTimer(string _name)
    {
        // A missing name logs an error and reads as 0 seconds.
        if (!Timer.ContainsKey(_name))
        {
            Debug.LogError("GetTimer : 해당 타이머 없음");
            return 0; // 타이머 없으면 0
        }

        return Timer[_name].timer;
    }

    public string GetStringTimerInt(string _name)
    {
        return MakeTimeFromSecondInt((int)GetTimer(_name));
    }

    public string GetStringTimerFloat(string _name)
    {
        return MakeTimeFromSecondFloat(GetTimer(_name));
    }

    // 타이머 가져오고 정지(딕셔너리 삭제)
    public float GetTimerStop(string _name)
    {
        // 타이머 존재 확인
        if (!Timer.ContainsKey(_name))
        {
            Debug.LogError("GetTimerStop : 해당 타이머 없음");
            return 0; // 타이머 없으면 0
        }

        // The count is read before removal, since StopRemoveTimer deletes the entry.
        float totalTime = Timer[_name].timer;

        StopRemoveTimer(_name);

        return totalTime;
    }

    // 타이머 리셋
    public void TimerReset(string _name, float _time = 0)
    {
        // 타이머 존재 확인
        if (!Timer.ContainsKey(_name))
        {
            Debug.LogError("TimerReset : 해당 타이머 없음");
            return;
        }

        // Sets the count directly without touching the coroutine, so a running timer keeps
        // counting from the new value.
        Timer[_name].timer = _time;
    }

    // 타이머 시작
    IEnumerator StartStopWatch(string _name, float _delay, Action _action)
    {
        // The condition is checked before each wait, so a timer started in another scene state
        // ends without counting. The count grows in whole steps: with a 0.1 second step, about one
        // second of running adds ten steps, roughly 1.0.
        while (Singleton<GameManager>.Instance.CurrentSceneState == Timer[_name].isState || Timer[_name].isAlways)
        {
            yield return new WaitForSeconds(_delay);

            // 시간초 증가
            Timer[_name].timer += _delay;

            // 타이머 시작 시점 액션 콜백
            if (_action != null)
                _action();
        }

        // Reached only when the state has changed and isAlways is false; the entry stays, so the
        // final count can still be read.
        StopTimer(_name);
    }

    /// <summary>
    /// Whole seconds give minutes and seconds, and one tenths digit is cut, not rounded, from the
    /// fraction; 3725.46 gives hour 1, minutes 62 reduced to 2, seconds 5 and prints 01:02:05.4,
    /// while 75.5 prints 01:15.5.
    /// </summary>
    public string MakeTimeFromSecondFloat(float Now)
    {
        // float 타입
        float _now = Now;
        int minutes = (int)_now / 60;
        int seconds = (int)_now % 60;
        int hour = minutes / 60;
        float milisec = _now - Mathf.FloorToInt(_now);

        if (hour > 0)
        {
            minutes = minutes % 60;
            return hour.ToString("00") + ":" + minutes.ToString("00") + ":" + seconds.ToString("00") + "." + Mathf.FloorToInt(milisec * 10).ToString("0");
        }

        return minutes.ToString("00") + ":" + seconds.ToString("00") + "." + Mathf.FloorToInt(milisec * 10).ToString("0");
    }

    /// <summary>
    /// Same layout without tenths: 59 prints 00:59 and 3661 prints 01:01:01.
    /// </summary>
    public string MakeTimeFromSecondInt(int Now)
    {
        // int 타입
        int _now = Now;
        int minutes = (int)_now / 60;
        int seconds = (int)_now % 60;
        int hour = minutes / 60;

        if (hour > 0)
        {
            minutes = minutes % 60;
            return hour.ToString("00") + ":" + minutes.ToString("00") + ":" + seconds.ToString("00");
        }

        return minutes.ToString("00") + ":" + seconds.ToString("00");
    }
}
