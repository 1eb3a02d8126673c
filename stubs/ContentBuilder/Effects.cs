// Content-pipeline stand-in: the game's five custom effects (AlphaDraw, SkinnedModel, DrawShadow,
// models/tiles/Billboard, WaterDraw), written as GLSL and packed as MGFX v10 for MonoGame's OpenGL
// profile. They keep every parameter and technique the renderer uses; the shading is plain: texture
// times ambient plus one light, dimmed by a single shadow-map lookup.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace ContentBuilder
{
    static class Effects
    {
        /// <summary>Length of the Bones array (float4x3 each, 3 registers), as in SkinnedEffect.</summary>
        public const int MaxBones = 72;

        enum K { Float, Bool, Vec2, Vec3, Vec4, Mat, Bones, Tex }

        /// <summary>Vertex attributes a shader may read, by GLSL name: (VertexElementUsage, index).
        /// inst0..3 are the rows of the per-instance world matrix in the second stream.</summary>
        static readonly Dictionary<string, (int usage, int index)> Attributes = new Dictionary<string, (int, int)>
        {
            ["inPos"] = (0, 0), ["inNormal"] = (3, 0), ["inUV"] = (2, 0), ["inBoneIdx"] = (6, 0), ["inBoneW"] = (7, 0),
            ["inst0"] = (7, 0), ["inst1"] = (7, 1), ["inst2"] = (7, 2), ["inst3"] = (7, 3),
        };

        // Every vertex shader ends with emit(clip position): MonoGame's posFixup, and D3D depth to GL.
        const string Emit = @"
uniform vec4 posFixup;
void emit(vec4 p)
{
    gl_Position = p;
    gl_Position.y = p.y * posFixup.y;
    gl_Position.xy += posFixup.zw * p.w;
    gl_Position.z = p.z * 2.0 - p.w;
}
";

        // Pixel shaders of the lit passes: 1 where lit, 1 - ShadowPower where the shadow map holds a
        // nearer depth. The shadow passes write depth (0..1 from LightViewProj) into the red channel.
        // A map that reads 0 holds no depth (an Rg32 target is integer on DesktopGL and reads 0), so
        // nothing is shadowed.
        const string Shade = @"
float lit(vec4 l)
{
    vec3 p = l.xyz / l.w;
    vec2 t = vec2(p.x * 0.5 + 0.5, 0.5 - p.y * 0.5);
    if (t.x < 0.0 || t.x > 1.0 || t.y < 0.0 || t.y > 1.0 || p.z > 1.0)
        return 1.0;
    float m = texture2D(ShadowMap, t).r;
    return m > 0.0 && p.z - 0.003 > m ? 1.0 - ShadowPower : 1.0;
}
vec3 shade(float diffuse)
{
    return AmbientColor + LightColor * diffuse * lit(vLight);
}
";
        const string Depth = "vec4(vLight.z / vLight.w, 0.0, 0.0, 1.0)";

        const string InstanceWorld = "mat4(inst0, inst1, inst2, inst3)";

        class Fx
        {
            public (string name, K kind)[] Params;
            public string Varyings;
            public List<(bool vertex, string source)> Shaders = new List<(bool, string)>();
            public List<(string name, int vs, int ps, bool cullNone)> Techniques = new List<(string, int, int, bool)>();
        }

        /// <summary>The MGFX bytes of the effect with this asset name.</summary>
        public static byte[] Build(string assetName)
        {
            Fx fx = new Fx();
            switch (assetName.Replace('\\', '/'))
            {
                case "AlphaDraw":
                    fx.Params = new[] { ("Texture", K.Tex), ("ViewProj", K.Mat), ("LightDirection", K.Vec3), ("LightColor", K.Vec3),
                        ("AmbientColor", K.Vec3), ("World", K.Mat), ("windDir", K.Vec3), ("windAmount", K.Float), ("feelWind", K.Bool),
                        ("fade", K.Float), ("alphaclamp", K.Bool), ("drawShadowMap", K.Bool), ("ShadowMap", K.Tex),
                        ("LightViewProj", K.Mat), ("ShadowPower", K.Float) };
                    fx.Varyings = "varying vec2 vUV; varying vec3 vNormal; varying vec4 vLight;";
                    // Wind bends the model along windDir, more the higher the vertex.
                    fx.Shaders.Add((true, @"
void main()
{
    vec4 w = inPos * World;
    if (feelWind > 0.5)
        w.xyz += windDir * windAmount * max(inPos.y, 0.0);
    vUV = inUV.xy;
    vNormal = (vec4(inNormal.xyz, 0.0) * World).xyz;
    vLight = w * LightViewProj;
    emit(drawShadowMap > 0.5 ? vLight : w * ViewProj);
}"));
                    // alphaclamp (and the shadow pass) cut pixels under half alpha; fade scales the
                    // premultiplied colour. Leaves are lit from either side.
                    fx.Shaders.Add((false, Shade + @"
void main()
{
    vec4 c = texture2D(Texture, vUV);
    if ((alphaclamp > 0.5 || drawShadowMap > 0.5) && c.a < 0.5)
        discard;
    if (drawShadowMap > 0.5)
        gl_FragColor = " + Depth + @";
    else
        gl_FragColor = vec4(c.rgb * shade(abs(dot(normalize(vNormal), LightDirection))), c.a) * fade;
}"));
                    fx.Techniques.Add(("AlphaDrawing", 0, 1, true));
                    break;

                case "SkinnedModel":
                    fx.Params = new[] { ("Texture", K.Tex), ("ViewProj", K.Mat), ("LightDirection", K.Vec3), ("LightColor", K.Vec3),
                        ("AmbientColor", K.Vec3), ("Bones", K.Bones), ("drawShadowMap", K.Bool), ("ShadowMap", K.Tex),
                        ("LightViewProj", K.Mat), ("ShadowPower", K.Float) };
                    fx.Varyings = "varying vec2 vUV; varying vec3 vNormal; varying vec4 vLight;";
                    // Up to four bones per vertex; the skin transforms already hold the world matrix.
                    fx.Shaders.Add((true, @"
vec4 skinPos;
vec3 skinNormal;
void bone(float i, float w)
{
    int b = int(i + 0.5) * 3;
    skinPos.xyz += w * vec3(dot(inPos, Bones(b)), dot(inPos, Bones(b + 1)), dot(inPos, Bones(b + 2)));
    skinNormal += w * vec3(dot(inNormal.xyz, Bones(b).xyz), dot(inNormal.xyz, Bones(b + 1).xyz), dot(inNormal.xyz, Bones(b + 2).xyz));
}
void main()
{
    skinPos = vec4(0.0, 0.0, 0.0, 1.0);
    skinNormal = vec3(0.0);
    bone(inBoneIdx.x, inBoneW.x);
    bone(inBoneIdx.y, inBoneW.y);
    bone(inBoneIdx.z, inBoneW.z);
    bone(inBoneIdx.w, inBoneW.w);
    vUV = inUV.xy;
    vNormal = skinNormal;
    vLight = skinPos * LightViewProj;
    emit(drawShadowMap > 0.5 ? vLight : skinPos * ViewProj);
}"));
                    fx.Shaders.Add((false, Shade + @"
void main()
{
    vec4 c = texture2D(Texture, vUV);
    if (drawShadowMap > 0.5)
        gl_FragColor = " + Depth + @";
    else
        gl_FragColor = vec4(c.rgb * shade(max(dot(normalize(vNormal), LightDirection), 0.0)), c.a);
}"));
                    fx.Techniques.Add(("SkinnedDrawing", 0, 1, false));
                    break;

                case "DrawShadow":
                    // Bumpmap and bumpsample are kept for the callers; the plain shading ignores them.
                    fx.Params = new[] { ("Texture", K.Tex), ("World", K.Mat), ("Bumpmap", K.Tex), ("bumpsample", K.Bool),
                        ("View", K.Mat), ("Projection", K.Mat), ("lightColor", K.Vec3), ("AmbientColor", K.Vec4),
                        ("LightPosition", K.Vec3), ("LightViewProj", K.Mat), ("ShadowMap", K.Tex), ("ShadowPower", K.Float) };
                    fx.Varyings = "varying vec2 vUV; varying vec3 vNormal; varying vec3 vWorld; varying vec4 vLight;";
                    foreach (string world in new[] { "World", InstanceWorld })
                    {
                        string w = world == "World" ? "inPos * World" : world + " * inPos";
                        string n = world == "World" ? "(vec4(inNormal.xyz, 0.0) * World).xyz" : "(" + world + " * vec4(inNormal.xyz, 0.0)).xyz";
                        fx.Shaders.Add((true, @"
void main()
{
    vec4 w = " + w + @";
    vUV = inUV.xy;
    vNormal = " + n + @";
    vWorld = w.xyz;
    vLight = w * LightViewProj;
    emit(w * View * Projection);
}"));
                        fx.Shaders.Add((true, @"
void main()
{
    vLight = (" + w + @") * LightViewProj;
    emit(vLight);
}"));
                    }
                    fx.Shaders.Add((false, Shade.Replace("AmbientColor + LightColor", "AmbientColor.rgb + lightColor") + @"
void main()
{
    vec4 c = texture2D(Texture, vUV);
    float d = max(dot(normalize(vNormal), normalize(LightPosition - vWorld)), 0.0);
    gl_FragColor = vec4(c.rgb * shade(d), c.a);
}"));
                    fx.Shaders.Add((false, "void main() { gl_FragColor = " + Depth + "; }"));
                    // The first technique names "Shadow": model parts that use this effect as their
                    // material are drawn as solid geometry.
                    fx.Techniques.Add(("DrawWithShadowMap", 0, 4, false));
                    fx.Techniques.Add(("CreateShadowMap", 1, 5, false));
                    fx.Techniques.Add(("DrawWithShadowMapInstanced", 2, 4, false));
                    fx.Techniques.Add(("CreateShadowMapInstanced", 3, 5, false));
                    break;

                case "models/tiles/Billboard":
                    fx.Params = new[] { ("Texture", K.Tex), ("ViewProj", K.Mat), ("viewDirection", K.Vec3), ("WindTime", K.Float),
                        ("LightDirection", K.Vec3), ("LightColor", K.Vec3), ("AmbientColor", K.Vec3), ("World", K.Mat),
                        ("BillboardWidth", K.Float), ("BillboardHeight", K.Float), ("WindAmount", K.Float), ("ShadowMap", K.Tex),
                        ("LightViewProj", K.Mat), ("ShadowPower", K.Float), ("AlphaTestDirection", K.Float) };
                    fx.Varyings = "varying vec2 vUV; varying vec4 vLight;";
                    // Every corner of a billboard holds its base centre; TexCoord0 (u right, v down)
                    // picks the corner. The quad turns about Y to face the camera (viewDirection is
                    // the view's backward axis), and its top sways with the wind.
                    foreach (string w in new[] { "inPos * World", InstanceWorld + " * inPos" })
                        fx.Shaders.Add((true, @"
void main()
{
    vec4 c = " + w + @";
    vec3 r = cross(vec3(0.0, 1.0, 0.0), viewDirection);
    r = dot(r, r) > 0.000001 ? normalize(r) : vec3(1.0, 0.0, 0.0);
    float h = 1.0 - inUV.y;
    float sway = WindAmount * h * sin(WindTime * 4.0 + c.x * 0.37 + c.z * 0.61);
    c.xyz += r * ((inUV.x - 0.5) * BillboardWidth + sway) + vec3(0.0, h * BillboardHeight, 0.0);
    vUV = inUV.xy;
    vLight = c * LightViewProj;
    emit(c * ViewProj);
}"));
                    // AlphaTestDirection 1 keeps the pixels of at least half alpha, -1 the rest. The
                    // billboards are lit as if facing up.
                    fx.Shaders.Add((false, Shade + @"
void main()
{
    vec4 c = texture2D(Texture, vUV);
    if ((c.a - 0.5) * AlphaTestDirection < 0.0)
        discard;
    gl_FragColor = vec4(c.rgb * shade(max(LightDirection.y, 0.0)), c.a);
}"));
                    fx.Techniques.Add(("Billboards", 0, 2, false));
                    fx.Techniques.Add(("InstancedBillboards", 1, 2, false));
                    break;

                case "WaterDraw":
                    fx.Params = new[] { ("Texture", K.Tex), ("xWaterBumpMap", K.Tex), ("ShadowPower", K.Float), ("LightViewProj", K.Mat),
                        ("ShadowMap", K.Tex), ("ViewProj", K.Mat), ("World", K.Mat), ("LightDirection", K.Vec3), ("LightColor", K.Vec3),
                        ("AmbientColor", K.Vec3), ("shift", K.Float), ("colorShift", K.Vec3), ("xCamPos", K.Vec3),
                        ("xWaveHeight", K.Float), ("xTime", K.Float), ("xWindDirection", K.Vec2), ("xWindForce", K.Float),
                        ("texScale", K.Vec2) };
                    fx.Varyings = "varying vec2 vUV; varying vec3 vWorld; varying vec4 vLight;";
                    fx.Shaders.Add((true, @"
void main()
{
    vec4 w = inPos * World;
    vUV = inUV.xy * texScale;
    vWorld = w.xyz;
    vLight = w * LightViewProj;
    emit(w * ViewProj);
}"));
                    // The bump map drifts with the wind, ripples the texture and the normal, and
                    // adds a highlight; shift blends towards colorShift.
                    fx.Shaders.Add((false, Shade + @"
void main()
{
    vec3 b = texture2D(xWaterBumpMap, vUV + xWindDirection * xWindForce * xTime * 0.5).rgb * 2.0 - 1.0;
    vec4 c = texture2D(Texture, vUV + b.xy * xWaveHeight);
    vec3 n = normalize(vec3(b.x, 4.0, b.y));
    float s = pow(max(dot(reflect(-LightDirection, n), normalize(xCamPos - vWorld)), 0.0), 32.0);
    vec3 rgb = c.rgb * shade(max(dot(n, LightDirection), 0.0)) + LightColor * s * 0.5;
    gl_FragColor = vec4(mix(rgb, colorShift, shift * 0.5), 1.0) * c.a;
}"));
                    fx.Techniques.Add(("Water", 0, 1, false));
                    break;

                default:
                    throw new ArgumentException("no effect named " + assetName);
            }
            return Pack(fx);
        }

        /// <summary>Writes the effect as MGFX v10: each shader gets its own constant buffer of the
        /// parameters its source names, and its texture parameters become samplers.</summary>
        static byte[] Pack(Fx fx)
        {
            MemoryStream body = new MemoryStream();
            BinaryWriter w = new BinaryWriter(body);
            var cbuffers = new List<(string name, List<(int param, int offset)> entries, int size)>();
            var shaders = new List<byte[]>();

            foreach (var (vertex, source) in fx.Shaders)
            {
                string prefix = vertex ? "vs" : "ps";
                string text = (vertex ? Emit : "") + source;
                StringBuilder head = new StringBuilder();
                var entries = new List<(int, int)>();
                var samplers = new List<(int param, string name)>();
                int reg = 0;
                string u = prefix + "_uniforms_vec4";
                for (int i = 0; i < fx.Params.Length; i++)
                {
                    var (name, kind) = fx.Params[i];
                    if (!Regex.IsMatch(text, @"\b" + name + @"\b"))
                        continue;
                    if (kind == K.Tex)
                    {
                        samplers.Add((i, name));
                        head.Append("uniform sampler2D " + name + ";\n");
                        continue;
                    }
                    entries.Add((i, reg * 16));
                    string r = u + "[" + reg + "]";
                    switch (kind)
                    {
                        case K.Mat: head.AppendFormat("#define {0} mat4({1}[{2}], {1}[{3}], {1}[{4}], {1}[{5}])\n", name, u, reg, reg + 1, reg + 2, reg + 3); reg += 4; break;
                        case K.Bones: head.AppendFormat("#define {0}(i) {1}[{2} + (i)]\n", name, u, reg); reg += 3 * MaxBones; break;
                        case K.Vec4: head.Append("#define " + name + " " + r + "\n"); reg++; break;
                        case K.Vec3: head.Append("#define " + name + " " + r + ".xyz\n"); reg++; break;
                        case K.Vec2: head.Append("#define " + name + " " + r + ".xy\n"); reg++; break;
                        default: head.Append("#define " + name + " " + r + ".x\n"); reg++; break;
                    }
                }
                if (reg > 0)
                {
                    head.Insert(0, "uniform vec4 " + u + "[" + reg + "];\n");
                    cbuffers.Add((u, entries, reg * 16));
                }
                var attributes = new List<string>();
                if (vertex)
                    foreach (string a in Attributes.Keys)
                        if (Regex.IsMatch(text, @"\b" + a + @"\b"))
                        {
                            attributes.Add(a);
                            head.Append("attribute vec4 " + a + ";\n");
                        }
                head.Append(fx.Varyings).Append('\n').Append(text);

                MemoryStream s = new MemoryStream();
                BinaryWriter sw = new BinaryWriter(s);
                byte[] glsl = Encoding.ASCII.GetBytes(head.ToString());
                sw.Write(vertex);
                sw.Write(glsl.Length);
                sw.Write(glsl);
                sw.Write((byte)samplers.Count);
                for (int i = 0; i < samplers.Count; i++)
                {
                    // 2D sampler in texture and sampler slot i, with its own state: the shadow map
                    // point-sampled and clamped, every other texture linear and wrapped.
                    bool shadow = samplers[i].name == "ShadowMap";
                    sw.Write((byte)0); sw.Write((byte)i); sw.Write((byte)i);
                    sw.Write(true);
                    byte address = (byte)(shadow ? 1 : 0);
                    sw.Write(address); sw.Write(address); sw.Write(address);
                    sw.Write(0);                          // border colour RGBA
                    sw.Write((byte)(shadow ? 1 : 0));     // filter: point / linear
                    sw.Write(4); sw.Write(0); sw.Write(0f); // max anisotropy, max mip level, mip bias
                    sw.Write(samplers[i].name);
                    sw.Write((byte)samplers[i].param);
                }
                if (reg > 0)
                {
                    sw.Write((byte)1);
                    sw.Write((byte)(cbuffers.Count - 1));
                }
                else
                    sw.Write((byte)0);
                sw.Write((byte)attributes.Count);
                foreach (string a in attributes)
                {
                    sw.Write(a);
                    sw.Write((byte)Attributes[a].usage);
                    sw.Write((byte)Attributes[a].index);
                    sw.Write((short)0);
                }
                shaders.Add(s.ToArray());
            }

            w.Write(cbuffers.Count);
            foreach (var (name, entries, size) in cbuffers)
            {
                w.Write(name);
                w.Write((short)size);
                w.Write(entries.Count);
                foreach (var (param, offset) in entries)
                {
                    w.Write(param);
                    w.Write((ushort)offset);
                }
            }
            w.Write(shaders.Count);
            foreach (byte[] s in shaders)
                w.Write(s);

            w.Write(fx.Params.Length);
            foreach (var (name, kind) in fx.Params)
            {
                switch (kind)
                {
                    case K.Float: Param(w, 0, 3, name, 1, 1, 0); break;
                    case K.Bool: Param(w, 0, 1, name, 1, 1, 0); break;
                    case K.Vec2: Param(w, 1, 3, name, 1, 2, 0); break;
                    case K.Vec3: Param(w, 1, 3, name, 1, 3, 0); break;
                    case K.Vec4: Param(w, 1, 3, name, 1, 4, 0); break;
                    case K.Mat: Param(w, 2, 3, name, 4, 4, 0); break;
                    case K.Bones: Param(w, 2, 3, name, 4, 3, MaxBones); break;
                    case K.Tex: Param(w, 3, 7, name, 0, 0, 0); break;
                }
            }

            w.Write(fx.Techniques.Count);
            foreach (var (name, vs, ps, cullNone) in fx.Techniques)
            {
                w.Write(name);
                w.Write(0);            // annotations
                w.Write(1);            // passes
                w.Write("P0");
                w.Write(0);
                w.Write(vs);
                w.Write(ps);
                w.Write(false);        // blend state: the caller's
                w.Write(false);        // depth-stencil state: the caller's
                w.Write(cullNone);
                if (cullNone)
                {
                    w.Write((byte)0);  // CullMode.None
                    w.Write(0f);       // depth bias
                    w.Write((byte)0);  // FillMode.Solid
                    w.Write(true);     // multisample antialias
                    w.Write(false);    // scissor test
                    w.Write(0f);       // slope-scale depth bias
                }
            }
            w.Write(Encoding.ASCII.GetBytes("MGFX"));

            // The key must differ between effects: MonoGame caches effects by it.
            byte[] bytes = body.ToArray();
            uint key = 2166136261;
            foreach (byte b in bytes)
                key = (key ^ b) * 16777619;
            MemoryStream file = new MemoryStream();
            BinaryWriter fw = new BinaryWriter(file);
            fw.Write(Encoding.ASCII.GetBytes("MGFX"));
            fw.Write((byte)10);
            fw.Write((byte)0);
            fw.Write((int)key);
            fw.Write(bytes);
            return file.ToArray();
        }

        /// <summary>One parameter record: class, type, name, no semantic or annotations, size,
        /// array elements, no struct members, then zeroed default data for plain values.</summary>
        static void Param(BinaryWriter w, int cls, int type, string name, int rows, int columns, int elements)
        {
            w.Write((byte)cls);
            w.Write((byte)type);
            w.Write(name);
            w.Write("");
            w.Write(0);
            w.Write((byte)rows);
            w.Write((byte)columns);
            w.Write(elements);
            for (int i = 0; i < elements; i++)
                Param(w, cls, type, "", rows, columns, 0);
            w.Write(0);
            if (elements == 0 && type != 7)
                for (int i = 0; i < rows * columns; i++)
                    w.Write(0f);
        }
    }
}
