// Content-pipeline stand-in: reads Content/assets.txt and writes a placeholder .xnb per asset
// (usage: ContentBuilder <content folder> <output folder>).
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ContentBuilder
{
    /// <summary>
    /// Builds each asset listed in assets.txt into an .xnb. Textures and sounds are made without
    /// reading any source image or audio file, unlike MonoGame's content pipeline, which compiles
    /// the source file. A texture becomes one flat colour taken from its RRGGBB option (grey 808080
    /// and 1x1 when the options give none), and a sound is 0.1 s of silence.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            string outDir = args[1], stamp = Path.Combine(outDir, "assets.built");
            // The build runs this every time: skip when the outputs are newer than every input.
            DateTime newest = Directory.GetFiles(args[0]).Append(typeof(Program).Assembly.Location).Max(File.GetLastWriteTimeUtc);
            if (File.Exists(stamp) && File.GetLastWriteTimeUtc(stamp) > newest)
                return 0;

            int count = 0;
            foreach (string raw in File.ReadAllLines(Path.Combine(args[0], "assets.txt")))
            {
                string line = raw.Trim();
                if (line == "" || line.StartsWith("#"))
                    continue;
                string[] halves = line.Split('|');
                string kind = halves[0].Split(' ')[0];
                string name = halves[0].Substring(kind.Length).Trim();
                string[] options = halves.Length > 1 ? halves[1].Split(' ', StringSplitOptions.RemoveEmptyEntries) : new string[0];
                byte[] xnb = kind switch
                {
                    "texture" => Texture(options),
                    "sound" => Sound(),
                    "font" => Font.Build(Path.Combine(args[0], name + ".spritefont")),
                    "effect" => Effect(name),
                    "model" => Model.Build(name, options),
                    _ => throw new InvalidDataException("Unknown asset kind: " + line)
                };
                string file = Path.Combine(outDir, name + ".xnb");
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllBytes(file, xnb);
                count++;
            }
            File.WriteAllText(stamp, count + " assets\n");
            Console.WriteLine("ContentBuilder: " + count + " assets written to " + outDir);
            return 0;
        }

        public static bool IsColour(string option)
        {
            return option.Length == 6 && uint.TryParse(option, NumberStyles.HexNumber, null, out _);
        }

        /// <summary>The RRGGBB option, or the fallback.</summary>
        public static uint Colour(string[] options, uint fallback)
        {
            string hex = options.FirstOrDefault(IsColour);
            return hex == null ? fallback : uint.Parse(hex, NumberStyles.HexNumber);
        }

        /// <summary>Texture2DReader payload: one level of Color pixels (RGBA bytes).</summary>
        public static void Texture2D(Xnb x, int width, int height, byte[] rgba)
        {
            x.W.Write(0);
            x.W.Write(width);
            x.W.Write(height);
            x.W.Write(1);
            x.W.Write(rgba.Length);
            x.W.Write(rgba);
        }

        /// <summary>Texture2DReader payload of one flat opaque colour.</summary>
        public static void FlatTexture(Xnb x, int width, int height, uint rgb)
        {
            byte[] pixels = new byte[width * height * 4];
            for (int i = 0; i < pixels.Length; i += 4)
            {
                pixels[i] = (byte)(rgb >> 16);
                pixels[i + 1] = (byte)(rgb >> 8);
                pixels[i + 2] = (byte)rgb;
                pixels[i + 3] = 255;
            }
            Texture2D(x, width, height, pixels);
        }

        static byte[] Texture(string[] options)
        {
            string size = options.FirstOrDefault(o => o.Contains('x')) ?? "1x1";
            var x = new Xnb();
            x.Obj("Texture2DReader");
            FlatTexture(x, int.Parse(size.Split('x')[0]), int.Parse(size.Split('x')[1]), Colour(options, 0x808080));
            return x.Bytes(0);
        }

        /// <summary>0.1 s of silent 16-bit mono PCM at 22050 Hz.</summary>
        static byte[] Sound()
        {
            const int rate = 22050, samples = rate / 10;
            var x = new Xnb();
            x.Obj("SoundEffectReader");
            x.W.Write(18);
            x.W.Write((short)1);
            x.W.Write((short)1);
            x.W.Write(rate);
            x.W.Write(rate * 2);
            x.W.Write((short)2);
            x.W.Write((short)16);
            x.W.Write((short)0);
            x.W.Write(samples * 2);
            x.W.Write(new byte[samples * 2]);
            x.W.Write(0);
            x.W.Write(samples);
            x.W.Write(100);
            return x.Bytes(0);
        }

        static byte[] Effect(string name)
        {
            byte[] mgfx = Effects.Build(name);
            var x = new Xnb();
            x.Obj("EffectReader");
            x.W.Write(mgfx.Length);
            x.W.Write(mgfx);
            return x.Bytes(0);
        }
    }
}
