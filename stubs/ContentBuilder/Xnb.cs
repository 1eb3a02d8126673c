// Content-pipeline stand-in: writes the XNB container that MonoGame's ContentManager reads.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ContentBuilder
{
    /// <summary>One .xnb file. Payloads go to W; the reader table fills as they name readers.</summary>
    class Xnb
    {
        public const string Content = "Microsoft.Xna.Framework.Content.";
        readonly List<string> readers = new List<string>();
        readonly MemoryStream body = new MemoryStream();
        public readonly BinaryWriter W;

        public Xnb()
        {
            W = new BinaryWriter(body);
        }

        /// <summary>Puts a reader of MonoGame's Content namespace in the table and gives its index.</summary>
        public int Reader(string name)
        {
            name = Content + name;
            int i = readers.IndexOf(name);
            if (i < 0)
            {
                readers.Add(name);
                i = readers.Count - 1;
            }
            return i + 1;
        }

        /// <summary>Starts a non-null object read through this reader.</summary>
        public void Obj(string reader)
        {
            W.Write7BitEncodedInt(Reader(reader));
        }

        public void Str(string s)
        {
            Obj("StringReader");
            W.Write(s);
        }

        public void Floats(params float[] values)
        {
            foreach (float v in values)
                W.Write(v);
        }

        /// <summary>The whole file: header, reader table, then the primary object and the shared resources written to W.</summary>
        public byte[] Bytes(int sharedResources)
        {
            var head = new MemoryStream();
            var h = new BinaryWriter(head, Encoding.UTF8);
            h.Write(Encoding.ASCII.GetBytes("XNBd"));
            h.Write((byte)5);
            h.Write((byte)0);
            h.Write(0);
            h.Write7BitEncodedInt(readers.Count);
            foreach (string r in readers)
            {
                h.Write(r);
                h.Write(0);
            }
            h.Write7BitEncodedInt(sharedResources);
            body.WriteTo(head);
            byte[] all = head.ToArray();
            System.BitConverter.GetBytes(all.Length).CopyTo(all, 6);
            return all;
        }
    }
}
