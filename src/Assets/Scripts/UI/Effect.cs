/*
 * Plays a pooled visual effect built from particle systems, a Spine animation, or both, then sends
 * it back to whichever object pool holds its name. Initialize stores an end callback and an event
 * callback and measures how long the particles need. It then either starts a Spine track whose
 * named event starts the particles or, without Spine, plays the particles and schedules Destroy.
 */
using Spine.Unity;
using System.Collections.Generic;
using UnityEngine;

public class Effect : MonoBehaviour
{
    /// <summary>
    /// 파티클 이펙트 사용 시
    /// </summary>
    public List<ParticleSystem> particleList;

    private System.Action m_method;
    private System.Action m_EventMethod;

    /// <summary>
    /// Spine 이펙트 사용 시
    /// </summary>
    [SerializeField] private SkeletonAnimation spineAnimation;

    private float effectTime;

    [SpineEvent]
    public string eventName = "effect"; //이벤트 이름

    /// <summary>
    /// A _time of 0 keeps the particle-derived duration; with Spine, a positive _time or loop
    /// switches the end from the Complete event to a timed Time_End.
    /// </summary>
    public void Initialize(float _time = 0, bool loop = false, 
        System.Action method = null, System.Action eventMethod = null)
    {
        m_method = method;
        m_EventMethod = eventMethod;

        InitParticle();

        if (_time != 0)
        {
            effectTime = _time;
        }

        if (spineAnimation != null)
        {
            var state = spineAnimation.state.SetAnimation(0, spineAnimation.AnimationName, loop);
            state.TrackTime = 0;

            state.Event += State_Event;

            // Only a one-shot animation with no set time ends through Complete, which also returns
            // the effect to its pool; Time_End only runs the end callback.
            if (_time <= 0 && !loop)
            {
                state.Complete += State_End;
            }
            else
            {
                Invoke("Time_End", _time);
            }
        }
        else
        {
            Play();
        }
    }

    public void SetTrackTime(float time = 0)
    {
        // Assumes spineAnimation is set and track 0 is playing.
        spineAnimation.state.GetCurrent(0).TrackTime = time;
    }

    public void SetTimeScale(float time = 0)
    {
        spineAnimation.state.GetCurrent(0).TimeScale = time;
    }

    private void InitParticle()
    {
        foreach (var particle in particleList)
        {
            var module = particle.main;

            // effectTime becomes the largest start delay plus duration plus start lifetime over
            // all particles, e.g. 0.2 + 1 + 0.5 = 1.7; the value carries over between Initialize
            // calls.
            effectTime = effectTime <= (module.startDelayMultiplier + module.duration + module.startLifetimeMultiplier) ?
                                       (module.startDelayMultiplier + module.duration + module.startLifetimeMultiplier) : effectTime;

            // Particles are stopped so they start only from Play or the Spine event.
            particle.Stop();
        }
    }

    private void _Play()
    {
        foreach (var particle in particleList)
        {
            particle.Play();
        }
    }

    private void Play()
    {
        _Play();
        Invoke("Destroy", effectTime);
    }

    private void State_Event(Spine.TrackEntry trackEntry, Spine.Event e)
    {
        if (e.Data.Name == eventName)
        {
            _Play();

            // Unsubscribes after the first matching event, so the particles and eventMethod fire
            // once per Initialize.
            spineAnimation.state.Event -= State_Event;
            if (m_EventMethod != null)
            {
                m_EventMethod();
                m_EventMethod = null;
            }
        }
    }

    //StateComplete로 Effect 비활성화 처리
    private void State_End(Spine.TrackEntry trackEntry)
    {
        if (m_method != null)
        {
            m_method();
            m_method = null;
        }

        spineAnimation.state.Complete -= State_End;

        Destroy();
    }

    private void Time_End()
    {
        if (m_method != null)
        {
            m_method();
            m_method = null;
        }
    }

    public void Destroy()
    {
        // Pools are tried in the order Effects, Spines, UI; if none has a pool with this name, the
        // effect stays active.
        if (Singleton<ObjectPoolManager>.Instance.Effects.ObjectPoolList.ContainsKey((name)))
        {
            Singleton<ObjectPoolManager>.Instance.Effects.Return(gameObject);
        }
        else if (Singleton<ObjectPoolManager>.Instance.Spines.ObjectPoolList.ContainsKey((name)))
        {
            Singleton<ObjectPoolManager>.Instance.Spines.Return(gameObject);
        }
        else if (Singleton<ObjectPoolManager>.Instance.UI.ObjectPoolList.ContainsKey((name)))
        {
            Singleton<ObjectPoolManager>.Instance.UI.Return(gameObject);
        }
    }

    private void OnDisable()
    {
        // Stops a pending Destroy or Time_End once the effect is disabled, such as when it is
        // returned early to its pool.
        CancelInvoke();
    }
}
