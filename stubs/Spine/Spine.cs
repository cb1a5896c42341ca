// Stand-in for the Spine runtime (spine-csharp 3.6 and spine-unity): placeholder skeleton data names each
// animation's length and events; an AnimationState's tracks advance with game time x their TimeScale,
// raise their events as the time passes and Complete at the end (every end when looping).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Spine
{
    public class ExposedList<T>
    {
        public T[] Items = new T[0];
        /// <summary>
        /// Count is always Items.Length here, while in spine-csharp Items may be longer than Count,
        /// so loops must stop at Count.
        /// </summary>
        public int Count { get { return Items.Length; } }

        public void Add(T item)
        {
            Array.Resize(ref Items, Items.Length + 1);
            Items[Items.Length - 1] = item;
        }
    }

    public class EventData
    {
        public string Name { get; private set; }

        public EventData(string name)
        {
            Name = name;
        }
    }

    public class Event
    {
        public EventData Data { get; private set; }
        public float Time { get; private set; }

        public Event(float time, EventData data)
        {
            Time = time;
            Data = data;
        }
    }

    public abstract class Timeline
    {
    }

    public class EventTimeline : Timeline
    {
        public Event[] Events { get; private set; }

        public EventTimeline(Event[] events)
        {
            Events = events;
        }
    }

    public class Animation
    {
        public string Name { get; private set; }
        public float Duration { get; private set; }
        public ExposedList<Timeline> Timelines { get; private set; }

        public Animation(string name, float duration, params Event[] events)
        {
            Name = name;
            Duration = duration;
            Timelines = new ExposedList<Timeline>();
            if (events.Length > 0)
                Timelines.Add(new EventTimeline(events));
        }

        internal IEnumerable<Event> Events
        {
            get
            {
                foreach (Timeline t in Timelines.Items)
                    if (t is EventTimeline et)
                        foreach (Event e in et.Events)
                            yield return e;
            }
        }
    }

    public class TrackEntry
    {
        public Animation Animation { get; internal set; }
        public bool Loop { get; set; }
        public float TrackTime { get; set; }
        public float TimeScale { get; set; } = 1f;
        public float MixDuration { get; set; }
        public float AnimationEnd { get { return Animation == null ? 0 : Animation.Duration; } }

        public event AnimationState.TrackEntryDelegate Complete;
        public event AnimationState.TrackEntryEventDelegate Event;

        /// <summary>Drops every Complete subscriber of this entry.</summary>
        public void ResetComplete()
        {
            Complete = null;
        }

        /// <summary>Whether a Complete subscriber is attached.</summary>
        public bool IsCompleteMethod()
        {
            return Complete != null;
        }

        internal void RaiseComplete() { Complete?.Invoke(this); }
        internal void RaiseEvent(Event e) { Event?.Invoke(this, e); }
    }

    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);
        public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Event e);

        public const float DefaultDuration = 1f;

        readonly Func<string, Animation> find;
        readonly Dictionary<int, TrackEntry> tracks = new Dictionary<int, TrackEntry>();

        public event TrackEntryDelegate Complete;
        public event TrackEntryEventDelegate Event;

        internal AnimationState(Func<string, Animation> find)
        {
            this.find = find;
        }

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            var entry = new TrackEntry { Animation = find(animationName), Loop = loop };
            tracks[trackIndex] = entry;
            return entry;
        }

        public TrackEntry GetCurrent(int trackIndex)
        {
            tracks.TryGetValue(trackIndex, out TrackEntry entry);
            return entry;
        }

        /// <summary>
        /// Start, Interrupt, End and Dispose events never fire here, and no mixing is applied,
        /// unlike spine-csharp's AnimationState.
        /// </summary>
        internal void Update(float delta)
        {
            foreach (var pair in new List<KeyValuePair<int, TrackEntry>>(tracks))
            {
                TrackEntry entry = pair.Value;
                float end = entry.AnimationEnd;
                float before = entry.TrackTime;
                float after = before + delta * entry.TimeScale;
                entry.TrackTime = after;
                if (end <= 0 || after <= before)
                    continue;
                if (!entry.Loop && before >= end)
                    continue;
                // Walk each animation cycle the step crosses.
                for (float cycle = (float)Math.Floor(before / end) * end; cycle < after; cycle += end)
                {
                    foreach (Event e in entry.Animation.Events)
                    {
                        float at = cycle + e.Time;
                        if (at > before && at <= after && tracks.TryGetValue(pair.Key, out TrackEntry cur) && cur == entry)
                        {
                            entry.RaiseEvent(e);
                            Event?.Invoke(entry, e);
                        }
                    }
                    float cycleEnd = cycle + end;
                    if (cycleEnd > before && cycleEnd <= after && tracks.TryGetValue(pair.Key, out TrackEntry current) && current == entry)
                    {
                        entry.RaiseComplete();
                        Complete?.Invoke(entry);
                    }
                    if (!entry.Loop)
                        break;
                }
            }
        }
    }

    public class Attachment
    {
    }

    public class RegionAttachment : Attachment
    {
    }

    public class Slot
    {
        public string Name { get; internal set; }
        public Attachment Attachment { get; set; }
    }

    public class Skeleton
    {
        readonly Dictionary<string, Slot> slots = new Dictionary<string, Slot>();

        /// <summary>
        /// An unknown slot name creates a new empty slot here; spine-csharp returns null for it.
        /// </summary>
        public Slot FindSlot(string slotName)
        {
            if (!slots.TryGetValue(slotName, out Slot slot))
                slots[slotName] = slot = new Slot { Name = slotName };
            return slot;
        }
    }
}

namespace Spine.Unity
{
    /// <summary>The placeholder skeleton data: which animations exist, how long they last, their events.</summary>
    public class SkeletonDataAsset : UnityEngine.Object
    {
        readonly Dictionary<string, Spine.Animation> animations = new Dictionary<string, Spine.Animation>();

        public SkeletonDataAsset Add(string animation, float duration, params (string name, float time)[] events)
        {
            var list = new List<Spine.Event>();
            foreach (var e in events)
                list.Add(new Spine.Event(e.time, new EventData(e.name)));
            animations[animation] = new Spine.Animation(animation, duration, list.ToArray());
            return this;
        }

        internal Spine.Animation Find(string name)
        {
            if (animations.TryGetValue(name ?? string.Empty, out Spine.Animation a))
                return a;
            // An unknown name yields an empty animation of DefaultDuration here, whereas
            // spine-csharp's SetAnimation by name throws when the animation is not found.
            return new Spine.Animation(name, Spine.AnimationState.DefaultDuration);
        }
    }

    public class SkeletonRenderer : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        public Skeleton skeleton = new Skeleton();

        public Skeleton Skeleton { get { return skeleton; } }
    }

    public class SkeletonAnimation : SkeletonRenderer
    {
        Spine.AnimationState stateValue;

        public string AnimationName;
        public bool loop;

        public Spine.AnimationState state
        {
            get
            {
                if (stateValue == null)
                {
                    stateValue = new Spine.AnimationState(n => (skeletonDataAsset ?? new SkeletonDataAsset()).Find(n));
                    if (!string.IsNullOrEmpty(AnimationName))
                        stateValue.SetAnimation(0, AnimationName, loop);
                }
                return stateValue;
            }
        }

        void Awake()
        {
            var unused = state;
        }

        void Update()
        {
            state.Update(Time.deltaTime);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SpineEvent : Attribute
    {
    }

    public static class SkeletonExtensions
    {
        /// <summary>
        /// Empty body: the color is not applied, unlike spine-unity, which sets the skeleton's
        /// tint.
        /// </summary>
        public static void SetColor(this Skeleton skeleton, Color color)
        {
        }
    }
}

namespace Spine.Unity.Modules.AttachmentTools
{
    public static class AttachmentRegionExtensions
    {
        /// <summary>
        /// Ignores the sprite and material and returns an empty attachment, unlike spine-unity,
        /// which builds a region from the sprite.
        /// </summary>
        public static RegionAttachment ToRegionAttachment(this Sprite sprite, Material material)
        {
            return new RegionAttachment();
        }
    }
}
