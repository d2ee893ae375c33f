// Stand-in for the Spine runtime (Spine, Spine.Unity): skeletons are placeholder art, made from a
// SkeletonData of named animations with durations. AnimationState plays one track, queues added
// animations after the current one and raises Complete each time the current one reaches its end.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Spine
{
    public class Animation
    {
        public string Name;
        public float Duration;
    }

    public class SkeletonData
    {
        public string skin = "default";
        public Dictionary<string, float> animations = new Dictionary<string, float>();

        public Animation FindAnimation(string name)
        {
            // Each lookup makes a new Animation, so two finds of one name give different objects,
            // while Spine returns the one stored Animation.
            return animations.TryGetValue(name, out float duration) ? new Animation { Name = name, Duration = duration } : null;
        }
    }

    public class Skin
    {
        public string Name;
    }

    public class Skeleton
    {
        public Skeleton(SkeletonData data)
        {
            Data = data;
            SetSkin(data.skin);
        }

        public SkeletonData Data { get; }
        public Skin Skin { get; private set; }
        public bool FlipX { get; set; }
        public Color Color { get; set; } = Color.white;

        /// <summary>
        /// Any name is accepted here, while Spine's SetSkin(string) throws when the skeleton data
        /// has no skin of that name.
        /// </summary>
        public void SetSkin(string name)
        {
            Skin = new Skin { Name = name };
        }
    }

    public class TrackEntry
    {
        public Animation Animation;
        internal bool Loop;
        internal float time;
        internal bool ended;
    }

    public class AnimationState
    {
        private readonly SkeletonData data;
        private readonly Queue<TrackEntry> queue = new Queue<TrackEntry>();
        private TrackEntry current;

        public AnimationState(SkeletonData data)
        {
            this.data = data;
        }

        public event Action<TrackEntry> Complete;

        public TrackEntry GetCurrent(int trackIndex) => current;

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            queue.Clear();
            return current = Entry(animationName, loop);
        }

        /// <summary>
        /// Starts after the current animation ends, or at once on an empty track.
        /// </summary>
        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            TrackEntry entry = Entry(animationName, loop);
            if (current == null)
            {
                current = entry;
            }
            else
            {
                queue.Enqueue(entry);
            }
            return entry;
        }

        private TrackEntry Entry(string animationName, bool loop)
        {
            Animation animation = data.FindAnimation(animationName) ?? throw new ArgumentException("Animation not found: " + animationName);
            return new TrackEntry { Animation = animation, Loop = loop };
        }

        public void Update(float delta)
        {
            if (current == null || current.ended)
            {
                return;
            }
            current.time += delta;
            while (current != null && !current.ended && current.time >= current.Animation.Duration)
            {
                TrackEntry entry = current;
                float over = entry.time - entry.Animation.Duration;
                if (queue.Count > 0)
                {
                    current = queue.Dequeue();
                    current.time = over;
                }
                else if (entry.Loop)
                {
                    entry.time = over;
                }
                else
                {
                    entry.ended = true;
                }
                Complete?.Invoke(entry);
            }
        }
    }
}

namespace Spine.Unity
{
    public class SpineAnimationAttribute : Attribute
    {
    }

    /// <summary>
    /// Each instance has its own Skeleton and AnimationState, made from skeletonData on first use.
    /// </summary>
    public class SkeletonAnimation : MonoBehaviour
    {
        public SkeletonData skeletonData;
        public float timeScale = 1;
        private Skeleton skeleton;
        private AnimationState state;

        public Skeleton Skeleton => skeleton ??= new Skeleton(skeletonData);
        public AnimationState AnimationState => state ??= new AnimationState(skeletonData);

        private void Update()
        {
            AnimationState.Update(Time.deltaTime * timeScale);
        }
    }

    public static class SkeletonExtensions
    {
        public static void SetColor(this Skeleton skeleton, Color color)
        {
            skeleton.Color = color;
        }
    }
}
