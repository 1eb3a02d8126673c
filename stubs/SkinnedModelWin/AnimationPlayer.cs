// Working replacement for the SkinnedModelWin animation library the game used: plays one clip
// over a SkinningData skeleton and gives the bone, world and skin transforms.
using System;
using Microsoft.Xna.Framework;

namespace SkinnedModelWin
{
    public class AnimationPlayer
    {
        readonly SkinningData skinningData;
        readonly Matrix[] boneTransforms;
        readonly Matrix[] worldTransforms;
        readonly Matrix[] skinTransforms;
        bool playOnce;
        bool finished;

        public AnimationClip CurrentClip { get; private set; }

        public TimeSpan CurrentTime { get; private set; }

        /// <summary>The clip time before the last Update.</summary>
        public TimeSpan OldTime { get; private set; }

        public AnimationPlayer(SkinningData skinningData)
        {
            this.skinningData = skinningData;
            int bones = skinningData.BindPose.Count;
            boneTransforms = new Matrix[bones];
            worldTransforms = new Matrix[bones];
            skinTransforms = new Matrix[bones];
        }

        /// <summary>Starts a clip from its beginning; a play-once clip stops at its end.</summary>
        public void StartClip(AnimationClip clip, bool playOnce)
        {
            CurrentClip = clip;
            this.playOnce = playOnce;
            finished = false;
            CurrentTime = OldTime = TimeSpan.Zero;
            skinningData.BindPose.CopyTo(boneTransforms, 0);
        }

        /// <summary>True once the clip has reached its end (a looping clip: wrapped) since it
        /// started or since resetFinished.</summary>
        public bool isFinished()
        {
            return finished;
        }

        public void resetFinished()
        {
            finished = false;
        }

        /// <summary>Advances the clip and rebuilds every transform under the given root.</summary>
        public void Update(TimeSpan time, bool relativeToCurrentTime, Matrix rootTransform)
        {
            OldTime = CurrentTime;
            if (relativeToCurrentTime)
                time += CurrentTime;
            TimeSpan duration = CurrentClip.Duration;
            if (time >= duration)
            {
                finished = true;
                if (playOnce || duration <= TimeSpan.Zero)
                    time = duration;
                else
                    time = TimeSpan.FromTicks(time.Ticks % duration.Ticks);
            }
            CurrentTime = time;

            skinningData.BindPose.CopyTo(boneTransforms, 0);
            foreach (Keyframe keyframe in CurrentClip.Keyframes)
            {
                if (keyframe.Time > time)
                    break;
                boneTransforms[keyframe.Bone] = keyframe.Transform;
            }

            for (int bone = 0; bone < worldTransforms.Length; bone++)
            {
                int parent = skinningData.SkeletonHierarchy[bone];
                worldTransforms[bone] = boneTransforms[bone] * (parent < 0 ? rootTransform : worldTransforms[parent]);
                skinTransforms[bone] = skinningData.InverseBindPose[bone] * worldTransforms[bone];
            }
        }

        public Matrix[] GetWorldTransforms()
        {
            return worldTransforms;
        }

        public Matrix[] GetSkinTransforms()
        {
            return skinTransforms;
        }
    }
}
