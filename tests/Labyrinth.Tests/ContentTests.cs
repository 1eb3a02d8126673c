/*
 * Reads the asset list under Content and loads every entry through the ContentManager of a running
 * Game1 made by GameRunner. It checks what the game's code needs of each kind: textures load,
 * sounds have length, fonts hold the printable ASCII set, and effects expose named parameters and
 * techniques. Models must carry a Texture parameter on each part, skinning data with the listed
 * clips and bones only where the role asks for it, and billboard settings where their role draws
 * billboards. The list file drives both tests, so a new entry of a checked kind is tested without
 * changes here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SkinnedModelWin;
using Xunit;

namespace Labyrinth.Tests
{
    /// <summary>Every asset of Content/assets.txt, loaded through the game's own ContentManager.</summary>
    public class ContentTests
    {
        // (kind, name, options) of each line of the asset list.
        static List<string[]> Assets()
        {
            // Climbs from the test's output folder until an ancestor holds Content/assets.txt. If
            // none does, Parent reaches null and the loop throws.
            DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Content", "assets.txt")))
                dir = dir.Parent;
            // Blank lines and lines starting with # are skipped.
            return File.ReadAllLines(Path.Combine(dir.FullName, "Content", "assets.txt"))
                .Where(line => line.Length > 0 && !line.StartsWith("#"))
                .Select(line =>
                {
                    // A line reads "kind name | options". For example, "model a/b | skinned
                    // clips=Run" gives ["model", "a/b", "skinned clips=Run"], and a line with no
                    // bar gets "" for options. A line without a space makes IndexOf return -1 and
                    // Substring throw.
                    string[] halves = line.Split('|');
                    int space = halves[0].IndexOf(' ');
                    return new[] { halves[0].Substring(0, space), halves[0].Substring(space + 1).Trim(), halves.Length > 1 ? halves[1].Trim() : "" };
                }).ToList();
        }

        /// <summary>
        /// Options are space-separated key=value words; returns the text after "key=" of the first
        /// match, or null when the key is absent. Option("skinned clips=Run,Idle", "clips") gives
        /// "Run,Idle".
        /// </summary>
        static string Option(string options, string key)
        {
            string found = options.Split(' ').FirstOrDefault(o => o.StartsWith(key + "="));
            return found == null ? null : found.Substring(key.Length + 1);
        }

        [Fact]
        public void EveryTextureSoundAndFontLoads()
        {
            // The constructor runs one frame of the real game, so Content loads from the game's
            // own content root.
            using (GameRunner run = new GameRunner())
            {
                ContentManager content = run.Game.Content;
                foreach (string[] asset in Assets())
                {
                    // Entries of other kinds are left to the next test.
                    if (asset[0] == "texture")
                        Assert.NotNull(content.Load<Texture2D>(asset[1]));
                    else if (asset[0] == "sound")
                        Assert.True(content.Load<SoundEffect>(asset[1]).Duration > TimeSpan.Zero);
                    else if (asset[0] == "font")
                        Assert.Equal(Enumerable.Range(32, 95).Select(c => (char)c), content.Load<SpriteFont>(asset[1]).Characters);
                }
            }
        }

        [Fact]
        public void EveryModelAndEffectCarriesWhatTheDrawCodeReads()
        {
            // Keyed by asset name: every effect in the list needs an entry here, or the lookup
            // below throws KeyNotFoundException.
            Dictionary<string, string[]> parameters = new Dictionary<string, string[]>
            {
                { "AlphaDraw", new[] { "Texture", "ViewProj", "LightDirection", "LightColor", "AmbientColor", "World", "windDir", "windAmount", "feelWind", "fade", "alphaclamp", "drawShadowMap", "ShadowMap", "LightViewProj", "ShadowPower" } },
                { "SkinnedModel", new[] { "Texture", "ViewProj", "LightDirection", "LightColor", "AmbientColor", "Bones", "drawShadowMap", "ShadowMap", "LightViewProj", "ShadowPower" } },
                { "DrawShadow", new[] { "Texture", "World", "Bumpmap", "bumpsample", "View", "Projection", "lightColor", "AmbientColor", "LightPosition", "LightViewProj", "ShadowMap", "ShadowPower" } },
                { "models/tiles/Billboard", new[] { "Texture", "ViewProj", "viewDirection", "WindTime", "LightDirection", "LightColor", "AmbientColor", "World", "BillboardWidth", "BillboardHeight", "WindAmount", "ShadowMap", "LightViewProj", "ShadowPower", "AlphaTestDirection" } },
                { "WaterDraw", new[] { "Texture", "xWaterBumpMap", "ShadowPower", "LightViewProj", "ShadowMap", "ViewProj", "World", "LightDirection", "LightColor", "AmbientColor", "shift", "colorShift", "xCamPos", "xWaveHeight", "xTime", "xWindDirection", "xWindForce", "texScale" } },
            };
            // Only these effects have techniques checked; others fall back to an empty array
            // below.
            Dictionary<string, string[]> techniques = new Dictionary<string, string[]>
            {
                { "AlphaDraw", new[] { "AlphaDrawing" } },
                { "DrawShadow", new[] { "CreateShadowMap", "DrawWithShadowMap", "CreateShadowMapInstanced", "DrawWithShadowMapInstanced" } },
                { "models/tiles/Billboard", new[] { "Billboards", "InstancedBillboards" } },
            };
            using (GameRunner run = new GameRunner())
            {
                ContentManager content = run.Game.Content;
                foreach (string[] asset in Assets())
                {
                    if (asset[0] == "effect")
                    {
                        Effect effect = content.Load<Effect>(asset[1]);
                        foreach (string name in parameters[asset[1]])
                            Assert.True(effect.Parameters[name] != null, asset[1] + " " + name);
                        foreach (string name in techniques.GetValueOrDefault(asset[1], new string[0]))
                            Assert.NotNull(effect.Techniques[name]);
                    }
                    else if (asset[0] == "model")
                    {
                        Model model = content.Load<Model>(asset[1]);
                        // The role is the first word of the options; an entry with no options has
                        // role "".
                        string role = asset[2].Split(' ')[0];
                        // Each part's effect must expose Texture, whatever the role.
                        foreach (ModelMeshPart part in model.Meshes.SelectMany(mesh => mesh.MeshParts))
                            Assert.True(part.Effect.Parameters["Texture"] != null, asset[1]);
                        // as gives null when Tag holds no SkinningData, which the else branch
                        // requires of non-skinned roles.
                        SkinningData skin = model.Tag as SkinningData;
                        if (role == "skinned" || role == "player")
                        {
                            // Skinned and player entries must carry clips=, or Split is called on
                            // null. Each comma item may carry a ":" suffix; only the part before
                            // it names the clip.
                            foreach (string clip in Option(asset[2], "clips").Split(','))
                                Assert.True(skin.AnimationClips[clip.Split(':')[0]].Duration > TimeSpan.Zero, asset[1] + " " + clip);
                            // bones= is optional; without it the empty string splits to nothing
                            // and no bone is checked.
                            foreach (string bone in (Option(asset[2], "bones") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
                                Assert.True(skin.BoneIndices.ContainsKey(bone), asset[1] + " " + bone);
                        }
                        else
                            Assert.Null(skin);
                        // A floor model needs at least two parts in its first mesh, the second
                        // drawn by a Billboard technique.
                        if (role == "floor")
                            Assert.Contains("Billboard", model.Meshes[0].MeshParts[1].Effect.CurrentTechnique.Name);
                        // A world model's parts other than Shadow ones must have a positive
                        // BillboardWidth, read straight from the effect.
                        foreach (ModelMeshPart part in model.Meshes.SelectMany(mesh => mesh.MeshParts))
                        {
                            // drawBillboardModel takes every part that is not "Shadow" for a billboard.
                            if (role == "world" && !part.Effect.CurrentTechnique.Name.Contains("Shadow"))
                                Assert.True(part.Effect.Parameters["BillboardWidth"].GetValueSingle() > 0, asset[1]);
                        }
                    }
                }
            }
        }
    }
}
