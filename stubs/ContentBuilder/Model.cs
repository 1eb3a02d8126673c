// Content-pipeline stand-in: placeholder models shaped for the role the game's draw paths give them
// (roles are described in Content/assets.txt). Each part's effect is the material those paths read
// back: an EffectMaterial over one of the game's effects with a flat 1x1 "Texture" (and the billboard
// sizes), or a BasicEffect for the sky. Skinned models carry a SkinningData in Model.Tag.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ContentBuilder
{
    static class Model
    {
        // Vertex layouts: offset, VertexElementFormat, VertexElementUsage, usage index per element.
        // Solid: Position, Normal, TextureCoordinate0.
        static readonly int[] Solid = { 0, 2, 0, 0, 12, 2, 3, 0, 24, 1, 2, 0 };
        // Skinned: Solid plus BlendIndices0 (Byte4) and BlendWeight0 (Vector4).
        static readonly int[] Skinned = { 0, 2, 0, 0, 12, 2, 3, 0, 24, 1, 2, 0, 32, 5, 6, 0, 36, 3, 7, 0 };
        // Billboard: base centre, normal, corner (0..1; v = 0 at the top), one random value per billboard (TextureCoordinate1).
        static readonly int[] Billboard = { 0, 2, 0, 0, 12, 2, 3, 0, 24, 1, 2, 0, 32, 0, 2, 1 };

        class Part
        {
            public int[] Layout;
            public readonly MemoryStream Vertices = new MemoryStream();
            public int Count;
            public readonly List<int> Indices = new List<int>();
            public float[] Min = { float.MaxValue, float.MaxValue, float.MaxValue }, Max = { float.MinValue, float.MinValue, float.MinValue };
            public Action<Xnb> Material;
        }

        public static byte[] Build(string name, string[] options)
        {
            string role = options.FirstOrDefault(o => !o.Contains('=') && !Program.IsColour(o)) ?? "object";
            float[] box = (Option(options, "box") ?? "-1,0,-1,1,2,1").Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            var meshes = new List<List<Part>>();
            Part part;
            switch (role)
            {
                case "object":
                    part = Add(meshes, Solid, Material(name, "DrawShadow", Program.Colour(options, 0x9A8A70)));
                    Box(part, box, false);
                    break;
                case "floor":
                case "flat":
                    part = Add(meshes, Solid, Material(name, "DrawShadow", Program.Colour(options, role == "floor" ? 0x4C7A3Au : 0x8A6A44u)));
                    Quad(part, new[] { new[] { -5f, 0, -5 }, new[] { 5f, 0, -5 }, new[] { 5f, 0, 5 }, new[] { -5f, 0, 5 } }, new[] { 0f, 1, 0 });
                    if (role == "floor")
                    {
                        // The grass layer is the second part of the same mesh, in its own buffer.
                        part = new Part { Layout = Billboard, Material = Material(name, "models/tiles/Billboard", 0x5A8A3A, 1.5f, 1f, 0.5f) };
                        meshes[0].Add(part);
                        Billboards(part, 4, 3);
                    }
                    break;
                case "wall":
                    part = Add(meshes, Solid, Material(name, "DrawShadow", Program.Colour(options, 0x2E5A2A)));
                    Box(part, new[] { -5f, 0, -5, 5, 8, 5 }, false);
                    break;
                case "world":
                    part = Add(meshes, Solid, Material(name, "DrawShadow", Program.Colour(options, 0x6E6E5A)));
                    Box(part, box, false);
                    part = Add(meshes, Billboard, Material(name, "models/tiles/Billboard", 0x4A7A32, 2f, 3f, 0.5f));
                    Billboards(part, 4, 2);
                    break;
                case "water":
                    part = Add(meshes, Solid, Material(name, "WaterDraw", Program.Colour(options, 0x3A6EA8)));
                    Quad(part, new[] { new[] { 0f, 0, 0 }, new[] { 10f, 0, 0 }, new[] { 10f, 0, 10 }, new[] { 0f, 0, 10 } }, new[] { 0f, 1, 0 });
                    break;
                case "sky":
                    uint sky = Program.Colour(options, 0x87B5E0);
                    part = Add(meshes, Solid, x => BasicEffect(x, sky));
                    Box(part, new[] { -40f, -40, -40, 40, 40, 40 }, true);
                    break;
                case "skinned":
                case "player":
                    part = Add(meshes, Skinned, Material(name, "SkinnedModel", Program.Colour(options, 0xB08A60)));
                    Box(part, box, false);
                    if (role == "player")
                    {
                        // The hair mesh follows the body in the same buffers; the player stands along Z.
                        part = Add(meshes, Skinned, Material(name, "SkinnedModel", 0x5A3A20));
                        Box(part, new[] { box[0], box[1], box[5], box[3], box[4], box[5] + 0.4f }, false);
                    }
                    break;
                default:
                    throw new InvalidDataException("Unknown model role: " + role);
            }
            return Write(meshes, role == "skinned" || role == "player" ? box : null, options);
        }

        static string Option(string[] options, string key)
        {
            string option = options.FirstOrDefault(o => o.StartsWith(key + "="));
            return option?.Substring(key.Length + 1);
        }

        static Part Add(List<List<Part>> meshes, int[] layout, Action<Xnb> material)
        {
            var part = new Part { Layout = layout, Material = material };
            meshes.Add(new List<Part> { part });
            return part;
        }

        /// <summary>An EffectMaterial: the game's effect (referenced relative to the model) with a flat
        /// Texture and, for billboards, BillboardWidth, BillboardHeight and WindAmount.</summary>
        static Action<Xnb> Material(string model, string effect, uint colour, params float[] billboard)
        {
            string reference = string.Concat(Enumerable.Repeat("../", model.Count(c => c == '/'))) + effect;
            string[] names = { "BillboardWidth", "BillboardHeight", "WindAmount" };
            return x =>
            {
                x.Obj("EffectMaterialReader");
                x.W.Write(reference);
                x.Obj("DictionaryReader`2[[System.String, mscorlib],[System.Object, mscorlib]]");
                x.W.Write(1 + billboard.Length);
                x.Str("Texture");
                x.Obj("Texture2DReader");
                Program.FlatTexture(x, 1, 1, colour);
                for (int i = 0; i < billboard.Length; i++)
                {
                    x.Str(names[i]);
                    x.Obj("SingleReader");
                    x.W.Write(billboard[i]);
                }
            };
        }

        /// <summary>BasicEffectReader payload: untextured, in the given diffuse colour.</summary>
        static void BasicEffect(Xnb x, uint colour)
        {
            x.Obj("BasicEffectReader");
            x.W.Write("");
            x.Floats((colour >> 16 & 255) / 255f, (colour >> 8 & 255) / 255f, (colour & 255) / 255f, 0, 0, 0, 0, 0, 0, 16, 1);
            x.W.Write(false);
        }

        static void Vertex(Part p, float[] position, float[] normal, float u, float v, float random)
        {
            var w = new BinaryWriter(p.Vertices);
            foreach (float f in position.Concat(normal).Append(u).Append(v))
                w.Write(f);
            if (p.Layout == Skinned)
            {
                // Every skinned vertex takes weight 1 on bone index 0, the root, so posing the
                // named bones never moves the mesh, unlike an imported skin, which spreads weights
                // over the bones near each vertex.
                w.Write(0);
                w.Write(1f); w.Write(0f); w.Write(0f); w.Write(0f);
            }
            if (p.Layout == Billboard)
                w.Write(random);
            for (int i = 0; i < 3; i++)
            {
                p.Min[i] = Math.Min(p.Min[i], position[i]);
                p.Max[i] = Math.Max(p.Max[i], position[i]);
            }
            p.Count++;
        }

        /// <summary>A quad facing along n, wound clockwise as seen from that side (XNA's front faces).</summary>
        static void Quad(Part p, float[][] corners, float[] n)
        {
            int b = p.Count;
            float[][] uv = { new[] { 0f, 0 }, new[] { 1f, 0 }, new[] { 1f, 1 }, new[] { 0f, 1 } };
            for (int i = 0; i < 4; i++)
                Vertex(p, corners[i], n, uv[i][0], uv[i][1], 0);
            float[] e1 = corners[1].Zip(corners[0], (a, c) => a - c).ToArray(), e2 = corners[2].Zip(corners[0], (a, c) => a - c).ToArray();
            float facing = (e1[1] * e2[2] - e1[2] * e2[1]) * n[0] + (e1[2] * e2[0] - e1[0] * e2[2]) * n[1] + (e1[0] * e2[1] - e1[1] * e2[0]) * n[2];
            p.Indices.AddRange(facing > 0 ? new[] { b, b + 2, b + 1, b, b + 3, b + 2 } : new[] { b, b + 1, b + 2, b, b + 2, b + 3 });
        }

        /// <summary>A box x0,y0,z0,x1,y1,z1 facing out, or in (a sky seen from inside).</summary>
        static void Box(Part p, float[] box, bool inward)
        {
            for (int a = 0; a < 3; a++)
                for (int s = 0; s < 2; s++)
                {
                    int u = (a + 1) % 3, v = (a + 2) % 3;
                    var corners = new float[4][];
                    int[][] around = { new[] { 0, 0 }, new[] { 1, 0 }, new[] { 1, 1 }, new[] { 0, 1 } };
                    for (int i = 0; i < 4; i++)
                    {
                        corners[i] = new float[3];
                        corners[i][a] = box[a + 3 * s];
                        corners[i][u] = box[u + 3 * around[i][0]];
                        corners[i][v] = box[v + 3 * around[i][1]];
                    }
                    var n = new float[3];
                    n[a] = (s == 1) != inward ? 1 : -1;
                    Quad(p, corners, n);
                }
        }

        /// <summary>A grid of count x count billboards over -spread..spread in X and Z.</summary>
        static void Billboards(Part p, float spread, int count)
        {
            var random = new Random(1);
            for (int i = 0; i < count; i++)
                for (int j = 0; j < count; j++)
                {
                    float[] centre = { spread * (2 * i + 1 - count) / count, 0, spread * (2 * j + 1 - count) / count };
                    float r = (float)random.NextDouble();
                    int b = p.Count;
                    Vertex(p, centre, new[] { 0f, 1, 0 }, 0, 0, r);
                    Vertex(p, centre, new[] { 0f, 1, 0 }, 1, 0, r);
                    Vertex(p, centre, new[] { 0f, 1, 0 }, 1, 1, r);
                    Vertex(p, centre, new[] { 0f, 1, 0 }, 0, 1, r);
                    p.Indices.AddRange(new[] { b, b + 1, b + 2, b, b + 2, b + 3 });
                }
        }

        /// <summary>ModelReader data: one root bone, the meshes, the tag, then the shared vertex
        /// buffers, index buffers and effects. Parts of one layout share a buffer, in order.</summary>
        static byte[] Write(List<List<Part>> meshes, float[] skinnedBox, string[] options)
        {
            List<Part> parts = meshes.SelectMany(m => m).ToList();
            List<int[]> layouts = parts.Select(p => p.Layout).Distinct().ToList();
            var x = new Xnb();
            x.Obj("ModelReader");
            // Every model gets one identity bone, Root, with no parent and no children, so every
            // mesh hangs from it and the bone transforms the game reads are identity; a model
            // imported from a scene carries a bone per node instead.
            x.W.Write(1u);
            x.Str("Root");
            x.Floats(Identity);
            x.W.Write((byte)0);
            x.W.Write(0u);

            x.W.Write(meshes.Count);
            for (int m = 0; m < meshes.Count; m++)
            {
                x.Str("Mesh" + m);
                x.W.Write((byte)1);
                float[] min = Enumerable.Range(0, 3).Select(i => meshes[m].Min(p => p.Min[i])).ToArray();
                float[] max = Enumerable.Range(0, 3).Select(i => meshes[m].Max(p => p.Max[i])).ToArray();
                float radius = (float)Math.Sqrt(Enumerable.Range(0, 3).Sum(i => (max[i] - min[i]) * (max[i] - min[i]))) / 2;
                x.Floats((min[0] + max[0]) / 2, (min[1] + max[1]) / 2, (min[2] + max[2]) / 2, radius);
                x.W.Write7BitEncodedInt(0);
                x.W.Write(meshes[m].Count);
                foreach (Part p in meshes[m])
                {
                    List<Part> before = parts.TakeWhile(q => q != p).Where(q => q.Layout == p.Layout).ToList();
                    x.W.Write(before.Sum(q => q.Count));
                    x.W.Write(p.Count);
                    x.W.Write(before.Sum(q => q.Indices.Count));
                    x.W.Write(p.Indices.Count / 3);
                    x.W.Write7BitEncodedInt(0);
                    x.W.Write7BitEncodedInt(1 + layouts.IndexOf(p.Layout));
                    x.W.Write7BitEncodedInt(1 + layouts.Count + layouts.IndexOf(p.Layout));
                    x.W.Write7BitEncodedInt(1 + 2 * layouts.Count + parts.IndexOf(p));
                }
            }
            x.W.Write((byte)1);
            if (skinnedBox != null)
                SkinningData(x, skinnedBox, options);
            else
                x.W.Write7BitEncodedInt(0);

            foreach (int[] layout in layouts)
            {
                x.Obj("VertexBufferReader");
                x.Reader("VertexDeclarationReader");
                int[] sizes = { 4, 8, 12, 16, 4, 4 };
                x.W.Write(layout[layout.Length - 4] + sizes[layout[layout.Length - 3]]);
                x.W.Write(layout.Length / 4);
                foreach (int v in layout)
                    x.W.Write(v);
                x.W.Write((uint)parts.Where(p => p.Layout == layout).Sum(p => p.Count));
                foreach (Part p in parts.Where(p => p.Layout == layout))
                    p.Vertices.WriteTo(x.W.BaseStream);
            }
            foreach (int[] layout in layouts)
            {
                x.Obj("IndexBufferReader");
                x.W.Write(true);
                x.W.Write(2 * parts.Where(p => p.Layout == layout).Sum(p => p.Indices.Count));
                foreach (Part p in parts.Where(p => p.Layout == layout))
                    foreach (int i in p.Indices)
                        x.W.Write((ushort)i);
            }
            foreach (Part p in parts)
                p.Material(x);
            return x.Bytes(2 * layouts.Count + parts.Count);
        }

        static readonly float[] Identity = { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };

        static float[] Translation(float x, float y, float z) => new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, x, y, z, 1 };

        /// <summary>SkinningData for the reflective reader: a root bone that carries the mesh and one
        /// bone per looked-up name at the side of the box; every clip holds the bind pose from its
        /// start to its end.</summary>
        static void SkinningData(Xnb x, float[] box, string[] options)
        {
            const string ns = "SkinnedModelWin.", asm = ", Labyrinth]]";
            List<string> bones = new[] { "Root" }.Concat((Option(options, "bones") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries)).ToList();
            // Every named bone gets the same bind pose, a translation to the box's +X face at mid
            // height and mid depth: the default box -1,0,-1,1,2,1 puts them all at (1,1,0).
            List<float[]> bind = bones.Select((b, i) => i == 0 ? Identity : Translation(box[3], (box[1] + box[4]) / 2, (box[2] + box[5]) / 2)).ToList();
            List<float[]> inverse = bind.Select(m => Translation(-m[12], -m[13], -m[14])).ToList();
            x.Reader("TimeSpanReader");
            x.Reader("Int32Reader");
            x.Reader("MatrixReader");

            x.Obj("ReflectiveReader`1[[" + ns + "SkinningData" + asm);
            string[] clips = Option(options, "clips").Split(',');
            x.Obj("DictionaryReader`2[[System.String, mscorlib],[" + ns + "AnimationClip" + asm);
            x.W.Write(clips.Length);
            foreach (string clip in clips)
            {
                string[] nameAndSeconds = clip.Split(':');
                // A clip given as "walk:0.5" lasts half a second; one with no colon lasts one
                // second.
                long duration = TimeSpan.FromSeconds(nameAndSeconds.Length > 1 ? double.Parse(nameAndSeconds[1], CultureInfo.InvariantCulture) : 1).Ticks;
                x.Str(nameAndSeconds[0]);
                x.Obj("ReflectiveReader`1[[" + ns + "AnimationClip" + asm);
                x.W.Write(duration);
                x.Obj("ListReader`1[[" + ns + "Keyframe" + asm);
                x.W.Write(2 * bones.Count);
                foreach (long time in new[] { 0, duration })
                    for (int b = 0; b < bones.Count; b++)
                    {
                        x.Obj("ReflectiveReader`1[[" + ns + "Keyframe" + asm);
                        x.W.Write(b);
                        x.W.Write(time);
                        x.Floats(bind[b]);
                    }
            }
            foreach (List<float[]> matrices in new[] { bind, inverse })
            {
                x.Obj("ListReader`1[[Microsoft.Xna.Framework.Matrix, Microsoft.Xna.Framework]]");
                x.W.Write(matrices.Count);
                foreach (float[] m in matrices)
                    x.Floats(m);
            }
            x.Obj("ListReader`1[[System.Int32, mscorlib]]");
            x.W.Write(bones.Count);
            for (int b = 0; b < bones.Count; b++)
                x.W.Write(b == 0 ? -1 : 0);
            x.Obj("DictionaryReader`2[[System.String, mscorlib],[System.Int32, mscorlib]]");
            x.W.Write(bones.Count);
            for (int b = 0; b < bones.Count; b++)
            {
                x.Str(bones[b]);
                x.W.Write(b);
            }
        }
    }
}
