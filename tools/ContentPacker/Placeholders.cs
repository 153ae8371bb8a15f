// Blank placeholders for the game's missing art and sound: plain textures of the size that each
// caller's layout implies, silent sound effects, the XACT files (XactFiles.cs) and animation
// clips with no keyframes, written straight as .xnb files.
using System;
using System.IO;

namespace ContentPacker
{
    static class Placeholders
    {
        // Name, width, height. Sizes come from the callers: Menu cuts the balloon at 900/1024 x 384
        // and the nine-tile at 95+2+95; TaskGame2 places the CLEAR/START letters at fixed offsets,
        // 137 pixels tall; Shape's comment gives logoFloor 512x256.
        static readonly (string, int, int)[] textures =
        {
            ("NowLoading", 480, 96), ("heloli", 30, 20),
            ("balloon", 1024, 384), ("nineTile", 192, 192), ("hands", 128, 128), ("handsGray", 128, 128),
            ("con_top_persp1", 512, 320),
            ("clearC", 133, 137), ("clearL", 119, 137), ("clearE", 113, 137), ("clearA", 159, 137),
            ("clearR", 135, 137), ("clear1", 53, 137),
            ("startS", 126, 137), ("startT", 110, 137), ("startA", 159, 137), ("startR", 126, 137),
            ("startT2", 139, 137),
            ("logoFloor", 512, 256), ("rubik", 256, 256), ("cards", 256, 256), ("cardsWB", 256, 256),
            ("dice01", 256, 256), ("dice02", 256, 256),
            ("arrow", 128, 128), ("marker", 64, 64),
            ("titleTrim", 1024, 384), ("box", 76, 95), ("ball", 56, 56), ("question", 128, 128),
            ("yo1komorigames", 512, 256), ("congratulations", 1024, 128), ("thankyou", 768, 96),
        };

        // Pictures drawn over the 3D scenes (logo, title, ending) are half-transparent white, so the
        // scene shows through; the loading screen's tile picture is grey, so that the white "Now
        // Loading" stands out over its tiles; the rest are opaque white.
        static readonly string[] overlays = { "yo1komorigames", "titleTrim", "congratulations", "thankyou" };
        const string Grey = "heloli";

        // Shape.Initialize loads these families by number: cube0..3, seal0..3, dots0..5, check0..4,
        // tile0..2.
        static readonly (string, int)[] families = { ("cube", 4), ("seal", 4), ("dots", 6), ("check", 5), ("tile", 3) };

        // MyGame.seInfoList, under Sound.seContentPath.
        static readonly string[] sounds =
        {
            "action1", "action2", "cancel", "cursol", "cursol2", "cursol3", "decide", "error", "goal",
            "Icon", "jump", "menu_open", "push", "rolling", "word", "camera", "zoom_in", "zoom_out",
            "jingle_clear", "jingle_start", "cheer", "skip", "walk", "footstep",
        };

        // Motion.cs's clip names and their lengths in seconds: one for the step cycles, two for
        // the rest.
        static readonly (string, int)[] clips =
        {
            ("Jump", 1), ("Push", 1), ("Run", 1), ("Walk", 1), ("testmot_04_jump05", 1),
            ("testmot_05_wk02", 1), ("testmot_05_wk02r", 1), ("testmot_06_idl", 2), ("testmot_06_idl_ex", 2),
            ("mot_idle_orz", 2), ("mot_idle_tired", 2), ("mot_giveup", 2), ("mot_point", 2), ("mot_joy", 2),
            ("mot_request", 2), ("mot_search", 2), ("mot_understand", 2),
        };

        public const int SampleRate = 22050;

        public static void Build(string source, string output)
        {
            foreach (var (name, width, height) in textures)
                WriteTexture(output, name, width, height);
            foreach (var (name, count) in families)
                for (int i = 0; i < count; i++)
                    WriteTexture(output, name + i, 256, 256);

            foreach (string name in sounds)
                WriteXnb(Path.Combine(output, "sound", "wav", name + ".xnb"), "Microsoft.Xna.Framework.Content.SoundEffectReader", w =>
                {
                    // WAVEFORMATEX: PCM, mono, 16 bits; then half a second of silence, looped whole.
                    w.Write(18);
                    w.Write((short)1); w.Write((short)1); w.Write(SampleRate); w.Write(SampleRate * 2);
                    w.Write((short)2); w.Write((short)16); w.Write((short)0);
                    w.Write(SampleRate);
                    w.Write(new byte[SampleRate]);
                    w.Write(0); w.Write(SampleRate / 2); w.Write(500);
                });

            foreach (var (name, seconds) in clips)
                WriteXnb(Path.Combine(output, "fbx", name + ".xnb"), "CustomAvatarAnimation.CustomAvatarAnimationDataReader, Selmetro", w =>
                {
                    w.Write(name);
                    w.Write(TimeSpan.FromSeconds(seconds).Ticks);
                    w.Write(0);
                });

            XactFiles.Build(output);
        }

        static void WriteTexture(string output, string name, int width, int height)
        {
            WriteXnb(Path.Combine(output, "texture", name + ".xnb"), "Microsoft.Xna.Framework.Content.Texture2DReader", w =>
            {
                // SurfaceFormat.Color (premultiplied alpha), one level.
                w.Write(0); w.Write(width); w.Write(height); w.Write(1);
                byte[] pixels = new byte[width * height * 4];
                Array.Fill(pixels, (byte)(Array.IndexOf(overlays, name) >= 0 ? 128 : name == Grey ? 160 : 255));
                if (name == Grey)
                    for (int i = 3; i < pixels.Length; i += 4)
                        pixels[i] = 255;
                w.Write(pixels.Length);
                w.Write(pixels);
            });
        }

        // An .xnb for DesktopGL, uncompressed, with one type reader and no shared resources.
        static void WriteXnb(string path, string reader, Action<BinaryWriter> writeObject)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var body = new MemoryStream();
            var w = new BinaryWriter(body);
            w.Write((byte)1);
            w.Write(reader);
            w.Write(0);
            w.Write((byte)0);
            w.Write((byte)1);
            writeObject(w);
            w.Flush();

            using var file = new BinaryWriter(File.Create(path));
            file.Write("XNBd"u8);
            file.Write((byte)5);
            file.Write((byte)0);
            file.Write((int)(10 + body.Length));
            file.Write(body.ToArray());
        }
    }
}
