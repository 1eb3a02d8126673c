// Working replacement for the SkinnedModelWin animation library the game used: the skeleton
// and clips a skinned model carries in Model.Tag, read by MonoGame's reflective reader.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace SkinnedModelWin
{
    public class SkinningData
    {
        /// <summary>Clips by name.</summary>
        [ContentSerializer]
        public Dictionary<string, AnimationClip> AnimationClips { get; private set; }

        /// <summary>Each bone's transform relative to its parent in the bind pose.</summary>
        [ContentSerializer]
        public List<Matrix> BindPose { get; private set; }

        /// <summary>Vertex to bone space, per bone.</summary>
        [ContentSerializer]
        public List<Matrix> InverseBindPose { get; private set; }

        /// <summary>Each bone's parent index; the root's is -1 and parents come first.</summary>
        [ContentSerializer]
        public List<int> SkeletonHierarchy { get; private set; }

        /// <summary>Bone name to index.</summary>
        [ContentSerializer]
        public Dictionary<string, int> BoneIndices { get; private set; }

        public SkinningData(Dictionary<string, AnimationClip> animationClips, List<Matrix> bindPose,
            List<Matrix> inverseBindPose, List<int> skeletonHierarchy, Dictionary<string, int> boneIndices)
        {
            AnimationClips = animationClips;
            BindPose = bindPose;
            InverseBindPose = inverseBindPose;
            SkeletonHierarchy = skeletonHierarchy;
            BoneIndices = boneIndices;
        }

        private SkinningData() { }
    }

    public class AnimationClip
    {
        [ContentSerializer]
        public TimeSpan Duration { get; private set; }

        /// <summary>Every bone's keyframes, sorted by time.</summary>
        [ContentSerializer]
        public List<Keyframe> Keyframes { get; private set; }

        public AnimationClip(TimeSpan duration, List<Keyframe> keyframes)
        {
            Duration = duration;
            Keyframes = keyframes;
        }

        private AnimationClip() { }
    }

    public class Keyframe
    {
        [ContentSerializer]
        public int Bone { get; private set; }

        [ContentSerializer]
        public TimeSpan Time { get; private set; }

        /// <summary>The bone's transform relative to its parent from this time on.</summary>
        [ContentSerializer]
        public Matrix Transform { get; private set; }

        public Keyframe(int bone, TimeSpan time, Matrix transform)
        {
            Bone = bone;
            Time = time;
            Transform = transform;
        }

        private Keyframe() { }
    }
}
