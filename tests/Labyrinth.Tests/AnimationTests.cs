/*
 * Builds a two-bone skeleton with a one-second clip and drives an AnimationPlayer over it. The
 * first test checks how clip time advances, wraps or holds, and when the finished flag is raised
 * and cleared. The second checks how keyframes, the parent chain, the root matrix and the
 * inverse-bind matrices combine into world and skin transforms. Each test makes its own
 * SkinningData and player, so no state passes between them.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SkinnedModelWin;
using Xunit;

namespace Labyrinth.Tests
{
    /// <summary>The animation runtime whose clip ends drive the game's action chains.</summary>
    public class AnimationTests
    {
        /// <summary>
        /// A quarter turn about Z, used both in the keyframe and in the expected world matrix so
        /// the two compare exactly.
        /// </summary>
        static readonly Matrix Bend = Matrix.CreateRotationZ(MathHelper.PiOver2);

        // Two bones: a root at the origin and a child one unit up; the clip bends the child at 0.5 s.
        static SkinningData TwoBones()
        {
            // Bone 0 stays at identity. Bone 1 holds its one-unit offset from 0 s and switches to
            // the bent pose at 0.5 s, so any time before 0.5 s shows the unbent pose.
            AnimationClip clip = new AnimationClip(TimeSpan.FromSeconds(1), new List<Keyframe>
            {
                new Keyframe(0, TimeSpan.Zero, Matrix.Identity),
                new Keyframe(1, TimeSpan.Zero, Matrix.CreateTranslation(0, 1, 0)),
                new Keyframe(1, TimeSpan.FromSeconds(0.5), Bend * Matrix.CreateTranslation(0, 1, 0)),
            });
            // Two matrices per bone. The second list's (0,-1,0) undoes bone 1's one-unit offset,
            // and the parent list marks bone 0 as root (-1) and as parent of bone 1.
            return new SkinningData(new Dictionary<string, AnimationClip> { { "1", clip } },
                new List<Matrix> { Matrix.Identity, Matrix.CreateTranslation(0, 1, 0) },
                new List<Matrix> { Matrix.Identity, Matrix.CreateTranslation(0, -1, 0) },
                new List<int> { -1, 0 },
                new Dictionary<string, int> { { "Root", 0 }, { "Hand_R", 1 } });
        }

        /// <summary>
        /// Passes true and an identity root, so each call advances from the current time; the
        /// transform test passes false and gives absolute clip times instead.
        /// </summary>
        static void Step(AnimationPlayer player, double seconds)
        {
            player.Update(TimeSpan.FromSeconds(seconds), true, Matrix.Identity);
        }

        [Fact]
        public void LoopingClipWrapsAndPlayOnceClipStopsFinished()
        {
            SkinningData data = TwoBones();
            AnimationPlayer player = new AnimationPlayer(data);

            // Started with false, the clip loops. At 0.75 s of a 1 s clip nothing has wrapped yet.
            player.StartClip(data.AnimationClips["1"], false);
            Step(player, 0.75);
            Assert.Equal(TimeSpan.Zero, player.OldTime);
            Assert.Equal(0.75, player.CurrentTime.TotalSeconds, 6);
            Assert.False(player.isFinished());
            // 0.75 + 0.5 = 1.25 wraps to 0.25, and OldTime keeps 0.75. The wrap raises the
            // finished flag even on a looping clip, and resetFinished clears it.
            Step(player, 0.5);
            Assert.Equal(0.75, player.OldTime.TotalSeconds, 6);
            Assert.Equal(0.25, player.CurrentTime.TotalSeconds, 6);
            Assert.True(player.isFinished());
            player.resetFinished();
            Assert.False(player.isFinished());

            // Started with true, the clip plays once: 1.5 s clamps to the 1.0 s duration, stays
            // finished, and a further step leaves it at 1.0.
            player.StartClip(data.AnimationClips["1"], true);
            Assert.False(player.isFinished());
            Step(player, 1.5);
            Assert.True(player.isFinished());
            Assert.Equal(1.0, player.CurrentTime.TotalSeconds, 6);
            Step(player, 0.5);
            Assert.True(player.isFinished());
            Assert.Equal(1.0, player.CurrentTime.TotalSeconds, 6);
        }

        [Fact]
        public void SkinTransformsFollowTheHierarchyAndRoot()
        {
            SkinningData data = TwoBones();
            AnimationPlayer player = new AnimationPlayer(data);
            Matrix root = Matrix.CreateTranslation(5, 0, 0);

            player.StartClip(data.AnimationClips["1"], true);
            // At 0.25 s bone 1 is unbent, so its world is translation(0,1,0)*root and the inverse
            // bind cancels the offset, leaving root alone.
            player.Update(TimeSpan.FromSeconds(0.25), false, root);
            Assert.Equal(root, player.GetSkinTransforms()[1]);

            // At 0.6 s the bent keyframe applies. Skin is inverse bind times world, which is the
            // product given to the player's skin list.
            player.Update(TimeSpan.FromSeconds(0.6), false, root);
            Matrix world = Bend * Matrix.CreateTranslation(0, 1, 0) * root;
            Assert.Equal(world, player.GetWorldTransforms()[data.BoneIndices["Hand_R"]]);
            Assert.Equal(Matrix.CreateTranslation(0, -1, 0) * world, player.GetSkinTransforms()[1]);
        }
    }
}
