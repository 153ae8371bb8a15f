// Packs each effect source (*.glfx under the content folder) into MonoGame's OpenGL effect format
// (MGFX version 10, as Effect.ReadEffect reads it) inside an .xnb for Content.Load<Effect>.
//
// A .glfx file is a header, then GLSL sections:
//   technique NAME
//   param TYPE NAME[COUNT] [wrap|clamp] [point]   TYPE: float float2 float3 float4 float4x4 bool
//                                                 texture2d texturecube (sampler state optional)
//   pass NAME VERTEXSHADER PIXELSHADER
//   @common            GLSL put before every shader of the file
//   @vs NAME / @ps NAME  one shader (GLSL 1.10, main()); "@ps A:X B" makes shaders A and B of
//                        the same text, A with X #defined
// Each shader gets its own constant buffer "NAME_c" (uniform vec4 NAME_c[n]) holding the params it
// names, and a #define per param: float4 X -> vec4, float3 -> .xyz, float2 -> .xy, float -> .x,
// bool -> (.x != 0.0), float4x4 -> mat4 of four registers used as "v * X" (XNA's mul(v, X)).
// An array param is a macro taking the index: X(i). Texture params are samplers of the same
// name. Vertex attributes are named by usage and index: POSITION0, COLOR0, TEXCOORD0, NORMAL0,
// BLENDINDICES0. A vertex shader ends with gl_Position = toScreen(clip position), which applies
// MonoGame's posFixup (render target flip, half pixel, depth -1..1) as its own shaders do.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ContentPacker
{
    static class Effects
    {
        class Param
        {
            public string Type, Name;
            public int Count, Index;
            public string State;
            public bool IsTexture { get { return Type.StartsWith("texture"); } }
            // vec4 registers one element takes, and the whole parameter.
            public int Registers { get { return Type == "float4x4" ? 4 : 1; } }
            public int Size { get { return Registers * Math.Max(1, Count); } }
        }

        class ShaderSrc
        {
            public bool Vertex;
            public string Name, Define, Body;
        }

        static readonly Dictionary<string, int> Usages = new Dictionary<string, int>
        {
            { "POSITION", 0 }, { "COLOR", 1 }, { "TEXCOORD", 2 }, { "NORMAL", 3 }, { "BLENDINDICES", 6 },
        };

        const string FixUp =
            "uniform vec4 posFixup;\n" +
            "vec4 toScreen(vec4 p)\n{\n" +
            "\tp.y = p.y * posFixup.y;\n" +
            "\tp.xy += posFixup.zw * p.ww;\n" +
            "\tp.z = p.z * 2.0 - p.w;\n" +
            "\treturn p;\n}\n";

        public static void Build(string source, string output)
        {
            foreach (string file in Directory.GetFiles(source, "*.glfx", SearchOption.AllDirectories))
            {
                string rel = Path.GetRelativePath(source, file);
                string dest = Path.Combine(output, Path.ChangeExtension(rel, ".xnb"));
                Directory.CreateDirectory(Path.GetDirectoryName(dest));
                File.WriteAllBytes(dest, Xnb(Pack(File.ReadAllText(file).Replace("\r\n", "\n"))));
            }
        }

        static byte[] Pack(string text)
        {
            string technique = null;
            var parameters = new List<Param>();
            var passes = new List<string[]>();
            var shaders = new List<ShaderSrc>();
            string common = "";
            string[] sections = Regex.Split(text, @"^@", RegexOptions.Multiline);
            foreach (string line in sections[0].Split('\n'))
            {
                string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (w.Length == 0 || w[0].StartsWith("//"))
                    continue;
                if (w[0] == "technique")
                    technique = w[1];
                else if (w[0] == "pass")
                    passes.Add(w);
                else if (w[0] == "param")
                {
                    Match m = Regex.Match(w[2], @"^(\w+)(?:\[(\d+)\])?$");
                    parameters.Add(new Param
                    {
                        Type = w[1], Name = m.Groups[1].Value, Index = parameters.Count,
                        Count = m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : 0,
                        State = string.Join(" ", w.Skip(3)),
                    });
                }
            }
            for (int i = 1; i < sections.Length; i++)
            {
                int nl = sections[i].IndexOf('\n');
                string[] head = sections[i].Substring(0, nl).Split(' ', StringSplitOptions.RemoveEmptyEntries);
                string body = sections[i].Substring(nl + 1);
                if (head[0] == "common")
                    common += body;
                else
                    foreach (string[] n in head.Skip(1).Select(h => h.Split(':')))
                        shaders.Add(new ShaderSrc { Vertex = head[0] == "vs", Name = n[0],
                            Define = n.Length > 1 ? "#define " + n[1] + "\n" : "", Body = body });
            }

            var ms = new MemoryStream();
            var bw = new BinaryWriter(ms);
            // One constant buffer per shader, holding the parameters that shader names.
            var uses = shaders.Select(s => parameters.Where(p => !p.IsTexture &&
                Regex.IsMatch(common + s.Body, @"\b" + p.Name + @"\b")).ToList()).ToList();
            bw.Write(shaders.Count);
            for (int i = 0; i < shaders.Count; i++)
            {
                bw.Write(shaders[i].Name + "_c");
                bw.Write((short)(uses[i].Sum(p => p.Size) * 16));
                bw.Write(uses[i].Count);
                int reg = 0;
                foreach (Param p in uses[i])
                {
                    bw.Write(p.Index);
                    bw.Write((ushort)(reg * 16));
                    reg += p.Size;
                }
            }
            bw.Write(shaders.Count);
            for (int i = 0; i < shaders.Count; i++)
                WriteShader(bw, shaders[i], i, uses[i], parameters, common);
            WriteParams(bw, parameters);
            bw.Write(1);
            bw.Write(technique);
            bw.Write(0);
            bw.Write(passes.Count);
            foreach (string[] pass in passes)
            {
                bw.Write(pass[1]);
                bw.Write(0);
                bw.Write(shaders.FindIndex(s => s.Vertex && s.Name == pass[2]));
                bw.Write(shaders.FindIndex(s => !s.Vertex && s.Name == pass[3]));
                // No blend, depth-stencil or rasterizer state: the game sets its own.
                bw.Write(false);
                bw.Write(false);
                bw.Write(false);
            }
            byte[] code = ms.ToArray();

            var outMs = new MemoryStream();
            var ow = new BinaryWriter(outMs);
            ow.Write(Encoding.ASCII.GetBytes("MGFX"));
            ow.Write((byte)10);
            ow.Write((byte)0);
            // The device caches effects by this key, so each effect needs its own.
            int key = unchecked((int)2166136261);
            foreach (byte b in code)
                key = unchecked((key ^ b) * 16777619);
            ow.Write(key);
            ow.Write(code);
            ow.Write(Encoding.ASCII.GetBytes("MGFX"));
            return outMs.ToArray();
        }

        static void WriteShader(BinaryWriter bw, ShaderSrc s, int index, List<Param> uses, List<Param> parameters, string common)
        {
            string src = s.Define + common + s.Body;
            var glsl = new StringBuilder("#ifdef GL_ES\nprecision highp float;\n#endif\n");
            string cb = s.Name + "_c";
            int total = uses.Sum(p => p.Size);
            if (total > 0)
                glsl.Append("uniform vec4 " + cb + "[" + total + "];\n");
            int reg = 0;
            foreach (Param p in uses)
            {
                string r = p.Count > 0 ? cb + "[" + reg + "+" + p.Registers + "*(i)" : cb + "[" + reg;
                string m = p.Type == "float4x4"
                    ? "mat4(" + r + "], " + r + "+1], " + r + "+2], " + r + "+3])"
                    : r + "]" + (p.Type == "float3" ? ".xyz" : p.Type == "float2" ? ".xy" : p.Type == "float" ? ".x" : "");
                if (p.Type == "bool")
                    m = "(" + r + "].x != 0.0)";
                glsl.Append("#define " + p.Name + (p.Count > 0 ? "(i) " : " ") + m + "\n");
                reg += p.Size;
            }
            var samplers = parameters.Where(p => p.IsTexture && Regex.IsMatch(src, @"\b" + p.Name + @"\b")).ToList();
            foreach (Param p in samplers)
                glsl.Append("uniform " + (p.Type == "texturecube" ? "samplerCube " : "sampler2D ") + p.Name + ";\n");
            if (s.Vertex)
                glsl.Append(FixUp);
            glsl.Append(src);
            byte[] code = Encoding.ASCII.GetBytes(glsl.ToString());

            bw.Write(s.Vertex);
            bw.Write(code.Length);
            bw.Write(code);
            bw.Write((byte)samplers.Count);
            for (int i = 0; i < samplers.Count; i++)
            {
                Param p = samplers[i];
                bw.Write((byte)(p.Type == "texturecube" ? 1 : 0));
                bw.Write((byte)i);
                bw.Write((byte)i);
                bw.Write(p.State != "");
                if (p.State != "")
                {
                    byte address = (byte)(p.State.Contains("wrap") ? 0 : 1);
                    bw.Write(address);
                    bw.Write(address);
                    bw.Write(address);
                    bw.Write(0);                                      // border colour
                    bw.Write((byte)(p.State.Contains("point") ? 1 : 0)); // filter
                    bw.Write(4);                                      // max anisotropy
                    bw.Write(0);                                      // max mip level
                    bw.Write(0f);                                     // mip LOD bias
                }
                bw.Write(p.Name);
                bw.Write((byte)p.Index);
            }
            bw.Write((byte)(total > 0 ? 1 : 0));
            if (total > 0)
                bw.Write((byte)index);
            var attributes = Regex.Matches(src, @"attribute\s+\w+\s+([A-Z]+)(\d+)\s*;");
            bw.Write((byte)attributes.Count);
            foreach (Match a in attributes)
            {
                bw.Write(a.Groups[1].Value + a.Groups[2].Value);
                bw.Write((byte)Usages[a.Groups[1].Value]);
                bw.Write(byte.Parse(a.Groups[2].Value));
                bw.Write((short)0);
            }
        }

        static void WriteParams(BinaryWriter bw, List<Param> parameters)
        {
            bw.Write(parameters.Count);
            foreach (Param p in parameters)
            {
                if (p.Count == 0)
                {
                    WriteParam(bw, p, p.Name);
                    continue;
                }
                WriteHead(bw, p, p.Name);
                bw.Write(p.Count);
                for (int i = 0; i < p.Count; i++)
                    WriteParam(bw, p, "");
                bw.Write(0);
            }
        }

        // Class, type, name, semantic, no annotations, rows, columns.
        static void WriteHead(BinaryWriter bw, Param p, string name)
        {
            int cls, type, rows = 1, columns = 1;
            switch (p.Type)
            {
                case "float4x4": cls = 2; type = 3; rows = 4; columns = 4; break;
                case "bool": cls = 0; type = 1; break;
                case "float": cls = 0; type = 3; break;
                case "texture2d": cls = 3; type = 7; rows = 0; columns = 0; break;
                case "texturecube": cls = 3; type = 9; rows = 0; columns = 0; break;
                default: cls = 1; type = 3; columns = p.Type[5] - '0'; break;
            }
            bw.Write((byte)cls);
            bw.Write((byte)type);
            bw.Write(name);
            bw.Write("");
            bw.Write(0);
            bw.Write((byte)rows);
            bw.Write((byte)columns);
        }

        // A single value: no elements, no members, then its zeroed floats.
        static void WriteParam(BinaryWriter bw, Param p, string name)
        {
            WriteHead(bw, p, name);
            bw.Write(0);
            bw.Write(0);
            if (!p.IsTexture)
                bw.Write(new byte[(p.Type == "float4x4" ? 16 : p.Type.Length == 6 ? p.Type[5] - '0' : 1) * 4]);
        }

        // XNB file of one object read by MonoGame's EffectReader: header, type reader list, no
        // shared resources, the object (reader 1), the effect bytes with their length.
        static byte[] Xnb(byte[] effect)
        {
            var ms = new MemoryStream();
            var bw = new BinaryWriter(ms);
            bw.Write(Encoding.ASCII.GetBytes("XNBd"));
            bw.Write((byte)5);
            bw.Write((byte)0);
            bw.Write(0);
            bw.Write((byte)1);
            bw.Write("Microsoft.Xna.Framework.Content.EffectReader, Microsoft.Xna.Framework.Graphics");
            bw.Write(0);
            bw.Write((byte)0);
            bw.Write((byte)1);
            bw.Write(effect.Length);
            bw.Write(effect);
            bw.Seek(6, SeekOrigin.Begin);
            bw.Write((int)ms.Length);
            return ms.ToArray();
        }
    }
}
