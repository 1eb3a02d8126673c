// Content-pipeline stand-in: rasterises a sprite font described like an XNA .spritefont (a TTF path,
// a size in points, spacing and character regions) into SpriteFontReader data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using StbTrueTypeSharp;

namespace ContentBuilder
{
    static unsafe class Font
    {
        const int AtlasWidth = 256;

        public static byte[] Build(string description)
        {
            // Only FontName (read as a font file path), Size, Spacing and the CharacterRegions are
            // used. Style and UseKerning in the description have no effect here, unlike the XNA
            // font processor, which applies them.
            XElement asset = XDocument.Load(description, LoadOptions.PreserveWhitespace).Root.Element("Asset");
            var chars = new List<char>();
            foreach (XElement region in asset.Descendants("CharacterRegion"))
                for (char c = ((string)region.Element("Start"))[0]; c <= ((string)region.Element("End"))[0]; c++)
                    chars.Add(c);

            var font = StbTrueType.CreateFont(File.ReadAllBytes(((string)asset.Element("FontName")).Trim()), 0);
            // Points at 96 dpi give the em size in pixels.
            float scale = StbTrueType.stbtt_ScaleForMappingEmToPixels(font, (float)asset.Element("Size") * 96 / 72);
            int ascent, descent, gap;
            StbTrueType.stbtt_GetFontVMetrics(font, &ascent, &descent, &gap);
            int lineSpacing = (int)Math.Ceiling((ascent - descent + gap) * scale), baseline = (int)Math.Round(ascent * scale);

            // Glyphs go into rows of the atlas, one pixel apart.
            var bounds = new int[chars.Count][];
            var cropping = new int[chars.Count][];
            var kerning = new float[chars.Count][];
            int x = 1, y = 1, rowHeight = 0;
            for (int i = 0; i < chars.Count; i++)
            {
                int x0, y0, x1, y1, advance, bearing;
                StbTrueType.stbtt_GetCodepointBitmapBox(font, chars[i], scale, scale, &x0, &y0, &x1, &y1);
                StbTrueType.stbtt_GetCodepointHMetrics(font, chars[i], &advance, &bearing);
                int w = x1 - x0, h = y1 - y0;
                if (x + w + 1 > AtlasWidth)
                {
                    x = 1;
                    y += rowHeight + 1;
                    rowHeight = 0;
                }
                bounds[i] = new[] { x, y, w, h };
                cropping[i] = new[] { 0, baseline + y0, w, lineSpacing };
                kerning[i] = new[] { x0, w, advance * scale - x0 - w };
                x += w + 1;
                rowHeight = Math.Max(rowHeight, h);
            }
            int height = 1;
            while (height < y + rowHeight + 1)
                height *= 2;

            byte[] alpha = new byte[AtlasWidth * height];
            fixed (byte* atlas = alpha)
                for (int i = 0; i < chars.Count; i++)
                    StbTrueType.stbtt_MakeCodepointBitmap(font, atlas + bounds[i][1] * AtlasWidth + bounds[i][0],
                        bounds[i][2], bounds[i][3], AtlasWidth, scale, scale, chars[i]);
            // White glyphs with premultiplied alpha.
            byte[] rgba = new byte[alpha.Length * 4];
            for (int i = 0; i < alpha.Length; i++)
                rgba[4 * i] = rgba[4 * i + 1] = rgba[4 * i + 2] = rgba[4 * i + 3] = alpha[i];

            var xnb = new Xnb();
            xnb.Obj("SpriteFontReader");
            xnb.Obj("Texture2DReader");
            Program.Texture2D(xnb, AtlasWidth, height, rgba);
            Rectangles(xnb, bounds);
            Rectangles(xnb, cropping);
            xnb.Obj("ListReader`1[[System.Char, mscorlib]]");
            xnb.Reader("CharReader");
            xnb.W.Write(chars.Count);
            foreach (char c in chars)
                xnb.W.Write(c);
            xnb.W.Write(lineSpacing);
            xnb.W.Write((float)asset.Element("Spacing"));
            xnb.Obj("ListReader`1[[Microsoft.Xna.Framework.Vector3, Microsoft.Xna.Framework]]");
            xnb.Reader("Vector3Reader");
            xnb.W.Write(chars.Count);
            foreach (float[] k in kerning)
                xnb.Floats(k);
            // No default character is written even when the description names one, so drawing a
            // character outside the regions throws, where the pipeline's font would fall back to
            // DefaultCharacter.
            xnb.W.Write(false);
            return xnb.Bytes(0);
        }

        static void Rectangles(Xnb xnb, int[][] rectangles)
        {
            xnb.Obj("ListReader`1[[Microsoft.Xna.Framework.Rectangle, Microsoft.Xna.Framework]]");
            xnb.Reader("RectangleReader");
            xnb.W.Write(rectangles.Length);
            foreach (int[] r in rectangles)
                foreach (int v in r)
                    xnb.W.Write(v);
        }
    }
}
