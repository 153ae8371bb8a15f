// Silent XACT project files for Sound.Initialize: the settings (Audio.xgs, categories Global,
// Default and Music), a wave bank of one second of silence (Wave Bank.xwb) and a sound bank
// (Sound Bank.xsb) whose cues title, menu, BGM_01 and BGM_02 loop that wave in category Music.
// The layouts are those that MonoGame's AudioEngine, WaveBank, SoundBank, XactSound and XactClip
// read.
using System.IO;
using System.Text;

namespace ContentPacker
{
    static class XactFiles
    {
        static readonly string[] categories = { "Global", "Default", "Music" };
        static readonly string[] cues = { "title", "menu", "BGM_01", "BGM_02" };
        const string WaveBankName = "Wave Bank";
        // XACT's byte for a volume of 0 dB.
        const byte ZeroDecibels = 180;

        public static void Build(string output)
        {
            Write(Path.Combine(output, "Audio.xgs"), WriteSettings);
            Write(Path.Combine(output, "Wave Bank.xwb"), WriteWaveBank);
            Write(Path.Combine(output, "Sound Bank.xsb"), WriteSoundBank);
        }

        static void Write(string path, System.Action<BinaryWriter> write)
        {
            using var w = new BinaryWriter(File.Create(path));
            write(w);
        }

        static void WriteSettings(BinaryWriter w)
        {
            const int header = 77, categoryData = header, categoryNames = categoryData + 3 * 10;
            w.Write("XGSF"u8);
            w.Write((short)46); w.Write((short)42); w.Write((short)0); w.Write(0); w.Write(0); w.Write((byte)1);
            // Categories, variables, two unread counts, RPC curves, DSP presets, DSP parameters.
            w.Write((short)categories.Length); w.Write((short)0); w.Write((short)0); w.Write((short)0);
            w.Write((short)0); w.Write((short)0); w.Write((short)0);
            // Offsets: categories, variables, four unread, category names, variable names, RPC
            // curves, one unread, DSP parameters.
            w.Write(categoryData); w.Write(categoryNames); w.Write(0); w.Write(0); w.Write(0); w.Write(0);
            w.Write(categoryNames); w.Write(categoryNames); w.Write(0); w.Write(0); w.Write(0);
            foreach (string name in categories)
            {
                // No instance limit, no fades, volume 0 dB, public; Music is background music.
                w.Write((byte)255); w.Write((short)0); w.Write((short)0); w.Write((byte)0); w.Write((short)-1);
                w.Write(ZeroDecibels);
                w.Write((byte)(name == "Music" ? 3 : 2));
            }
            foreach (string name in categories)
                w.Write(Encoding.ASCII.GetBytes(name + "\0"));
        }

        static void WriteWaveBank(BinaryWriter w)
        {
            const int rate = Placeholders.SampleRate;
            const int bankData = 52, bankDataLength = 84, entries = bankData + bankDataLength, entryLength = 24;
            const int waves = entries + entryLength, waveLength = rate * 2;
            w.Write("WBND"u8);
            w.Write(43); w.Write(42);
            // Segments: bank data, entry metadata, seek tables, entry names, wave data.
            w.Write(bankData); w.Write(bankDataLength); w.Write(entries); w.Write(entryLength);
            w.Write(0); w.Write(0); w.Write(0); w.Write(0); w.Write(waves); w.Write(waveLength);
            // In-memory bank, one entry, its name, metadata size, no names, alignment.
            w.Write(0); w.Write(1); w.Write(Padded(WaveBankName, 64)); w.Write(entryLength); w.Write(0); w.Write(4);
            // PCM, mono, 16 bits, block alignment 2; offset and length in the wave data; no loop region.
            w.Write(0); w.Write((1 << 2) | (rate << 5) | (2 << 23) | (1 << 31)); w.Write(0); w.Write(waveLength); w.Write(0); w.Write(0);
            w.Write(new byte[waveLength]);
        }

        static void WriteSoundBank(BinaryWriter w)
        {
            const int header = 74, waveBankNames = header, cueData = waveBankNames + 64, sound = cueData + 4 * 5;
            const int events = sound + 10 + 9, cueNames = events + 17;
            int cueNamesLength = 0;
            foreach (string cue in cues)
                cueNamesLength += cue.Length + 1;
            w.Write("SDBK"u8);
            w.Write((short)46); w.Write((short)43); w.Write((short)0); w.Write(0); w.Write(0); w.Write((byte)1);
            // Simple cues, complex cues, two unread, wave banks, sounds, cue names' length, unread.
            w.Write((short)cues.Length); w.Write((short)0); w.Write((short)0); w.Write((short)0);
            w.Write((byte)1); w.Write((short)1); w.Write((short)cueNamesLength); w.Write((short)0);
            // Offsets: simple cues, complex cues, cue names, three unread, wave bank names, three unread.
            w.Write(cueData); w.Write(0); w.Write(cueNames); w.Write(0); w.Write(0); w.Write(0);
            w.Write(waveBankNames); w.Write(0); w.Write(0); w.Write(0);
            w.Write(Padded(WaveBankName, 64));
            // Every cue plays the one sound.
            foreach (string cue in cues)
            {
                w.Write((byte)0); w.Write(sound);
            }
            // A complex sound in Music at 0 dB with one clip, whose one event plays wave 0 of
            // bank 0 from time 0, looping forever (loop count 255).
            w.Write((byte)1); w.Write((short)2); w.Write(ZeroDecibels); w.Write((short)0); w.Write((byte)0); w.Write((short)0);
            w.Write((byte)1);
            w.Write(ZeroDecibels); w.Write(events); w.Write((short)0); w.Write((short)0);
            w.Write((byte)1);
            w.Write(1); w.Write((short)0); w.Write((byte)0); w.Write((byte)0); w.Write((short)0); w.Write((byte)0);
            w.Write((byte)255); w.Write((short)0); w.Write((short)0);
            foreach (string cue in cues)
                w.Write(Encoding.ASCII.GetBytes(cue + "\0"));
        }

        static byte[] Padded(string text, int length)
        {
            byte[] bytes = new byte[length];
            Encoding.ASCII.GetBytes(text).CopyTo(bytes, 0);
            return bytes;
        }
    }
}
