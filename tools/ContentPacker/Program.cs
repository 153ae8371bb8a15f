// Build step of the game: writes the content that the MonoGame content builder cannot make here
// (effects packed from GLSL, and the blank placeholders) as .xnb files under the output folder.
// Usage: ContentPacker <content source folder> <output Content folder>
using System;
using System.IO;

namespace ContentPacker
{
    static class Program
    {
        static int Main(string[] args)
        {
            string source = args[0];
            string output = args[1];
            Directory.CreateDirectory(output);
            Effects.Build(source, output);
            Placeholders.Build(source, output);
            return 0;
        }
    }
}
