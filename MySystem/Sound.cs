/*
 * Plays sound effects and background music through XNA, keeping every effect loaded in memory and
 * looked up by name. Initialize creates the XACT engine, banks and the two categories. LoadContent
 * then builds a ring of reusable instances for each effect. Update must run once per frame: it
 * advances the frame counter that playSe uses to limit repeats, pumps the audio engine and applies
 * the music fade. At most one music cue is held at a time, and the two master-volume delegates are
 * called without a null check, so they need to be assigned before any sound or music plays.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Utility;

namespace MySystem
{
    /// <summary>
    /// Describes one effect to load: path is appended to seContentPath, name is the key later
    /// passed to playSe, and maxInstance caps the size of its instance ring.
    /// </summary>
    public class SeInfo
    {
        public string path;
        public string name;
        public float volume;
        public int maxInstance;

        /// <summary>
        /// A default cap of 300 instances, so for most effects the count is set by duration in
        /// LoadContent.
        /// </summary>
        public SeInfo(string path, string name, float volume) :
            this(path, name, volume, 300)
        {
        }
        public SeInfo(string path, string name, float volume, int maxInstance)
        {
            this.path = path;
            this.name = name;
            this.volume = volume;
            this.maxInstance = maxInstance;
        }
    }

    public class Sound
    {
        /// <summary>
        /// Per-effect playback state: sei is a ring of preallocated instances, top is the next slot
        /// to use, and lastFrame is the updateCount of the last play.
        /// </summary>
        private class SoundStat
        {
            public SoundEffectInstance[] sei;
            public int top;
            public uint lastFrame;
            public float volume;
            public int replay_count = -1;
        }

        public static readonly Sound Instance = new Sound();

        /// <summary>
        /// Maps an effect name to its index in seStatList. The two collections are filled together
        /// and must stay in step.
        /// </summary>
        Dictionary<string, int> seIndexList = new Dictionary<string,int>();

        Dictionary<string, SoundEffect> seList = new Dictionary<string, SoundEffect>();
        List<SoundStat> seStatList = new List<SoundStat>();

        public virtual string audioEngineFile { get { return "Content\\Audio.xgs"; } }
        public virtual string waveBankFile { get { return "Content\\Wave Bank.xwb"; } }
        public virtual string soundBankFile { get { return "Content\\Sound Bank.xsb"; } }
        public virtual string seContentPath { get { return "sound\\"; } }

        /// <summary>
        /// Measured in frames at 60 per second, and used only to size each effect's instance ring.
        /// </summary>
        public virtual int minimumSePlayInterval { get { return 4; } }

        public delegate float GetMasterVolume();
        public GetMasterVolume getMasterSeVolume;
        public GetMasterVolume getMasterBgmVolume;

        AudioEngine audioEngine;
        WaveBank waveBank;
        SoundBank soundBank;
        AudioCategory audioCategoryDefault;
        AudioCategory audioCategoryMusic;
        /// <summary>
        /// A uint, so the subtraction in playSe wraps around and stays correct after the counter
        /// overflows.
        /// </summary>
        uint updateCount;

        /// <summary>
        /// Must run before Update, playBgm or the Music category is used, since those rely on the
        /// objects created here.
        /// </summary>
        public void Initialize()
        {
            audioEngine = new AudioEngine(audioEngineFile);
            waveBank = new WaveBank(audioEngine, waveBankFile);
            soundBank = new SoundBank(audioEngine, soundBankFile);
            audioCategoryDefault = audioEngine.GetCategory("Default");
            audioCategoryMusic = audioEngine.GetCategory("Music");
        }

        /// <summary>
        /// A name that appears twice makes Dictionary.Add throw after the effect has loaded but
        /// before its state is added.
        /// </summary>
        public void LoadContent(ContentManager Content, SeInfo[] seInfoList)
        {
            int se_instance_sum = 0;

            foreach (var seInfo in seInfoList)
            {
                SoundEffect se = Content.Load<SoundEffect>(seContentPath + seInfo.path);

                seIndexList.Add(seInfo.name, seStatList.Count);
                SoundStat stat = new SoundStat();

                // There are enough instances to restart every minimumSePlayInterval frames over
                // the full duration. For example, 4 frames is 66.7 ms, so a 500 ms effect gets
                // (int)7.5 + 1 = 8 instances.
                int instanceCount = (int)(se.Duration.TotalMilliseconds / (minimumSePlayInterval * 1000 / 60.0f)) + 1;
                instanceCount = Math.Min(instanceCount, seInfo.maxInstance);
                stat.sei = new SoundEffectInstance[instanceCount];
                for (int i = 0; i < stat.sei.Length; ++i)
                {
                    stat.sei[i] = se.CreateInstance();
                    ++se_instance_sum;
                }

                stat.top = 0;
                // Counts as played long ago, so the first play is never skipped.
                stat.lastFrame = updateCount - int.MaxValue;

                // The two factors cancel, so stat.volume equals seInfo.volume.
                stat.volume = seInfo.volume * 0.5f * 2;

                seStatList.Add(stat);

            }
        }

        Cue bgmCue;
        float bgmVolume;
        float bgmVolumeVelocity;

        public void Update()
        {
            ++updateCount;
            audioEngine.Update();

            if (bgmCue != null && bgmCue.IsPlaying)
            {
                bgmVolume = FMath.Clamp(bgmVolume + bgmVolumeVelocity, 0.0f, 1.0f);
                // Music volume is master × 2 × √bgmVolume. For example, master 0.5 with bgmVolume
                // 0.25 gives 0.5 × 2 × 0.5 = 0.5.
                audioCategoryMusic.SetVolume(getMasterBgmVolume() * 2.0f * FMath.Pow(bgmVolume, 0.5f));
            }
        }

        public void PlaySeCursor()
        {
            playSe("cursol");
        }

        public void PlaySeDecide()
        {
            playSe("decide");
        }

        public void PlaySeCancel()
        {
            playSe("action2");
        }

        public void PlaySeError()
        {
            playSe("error");
        }

        public void PlaySeMenu()
        {
            playSe("menu_open");
        }

        public void PlaySeScriptSkip()
        {
            playSe("skip");
        }

        public void PlaySeRoll()
        {
            playSe("rolling");
        }

        public void PlaySeJump()
        {
            playSe("jump");
        }

        public void PlaySePush()
        {
            playSe("push");
        }

        public void PlaySeTurnCamera()
        {
            playSe("camera");
        }

        public void PlaySeUndo()
        {
            playSe("cancel");
        }

        public void PlaySeMoveBall()
        {
            playSe("walk");
        }

        public void PlaySeFootstep()
        {
            playSe("footstep");
        }

        public void playSe(string name)
        {
            playSe(name, 0.0f);
        }

        public void playSe(string name, float pan)
        {
            playSe(name, 1, pan);
        }

        /// <summary>
        /// An unknown name throws KeyNotFoundException from the dictionary. The effect is skipped
        /// if it last played no more than sameFrame updates ago, so the default of 1 lets a given
        /// effect play at most every other frame.
        /// </summary>
        public void playSe(string name, int sameFrame, float pan)
        {
            int seIndex = seIndexList[name];
            SoundStat stat = seStatList[seIndex];
            if (updateCount - stat.lastFrame <= sameFrame)
                return;
            // Slots are reused in round-robin order, so the oldest instance is replayed once the
            // ring wraps.
            SoundEffectInstance sei = stat.sei[stat.top];
            sei.Play();
            sei.Volume = stat.volume * getMasterSeVolume();
            // Pan is scaled by 0.004 and clamped to [-1, 1]. For example, 250 gives 1.0 and -100
            // gives -0.4.
            sei.Pan = Math.Min(Math.Max(-1.0f, pan * 0.004f), 1.0f);
            if (++stat.top == stat.sei.Length)
                stat.top = 0;
            stat.lastFrame = updateCount;
        }

        /// <summary>
        /// The previous cue is stopped and disposed first, so only one music cue is ever held.
        /// Volume then restarts at full with no fade.
        /// </summary>
        public void playBgm(string name)
        {
            stopBgm();
            bgmCue = soundBank.GetCue(name);
            bgmCue.Play();
            bgmVolume = 1.0f;
            bgmVolumeVelocity = 0.0f;
        }

        public void stopBgm()
        {
            if (bgmCue != null)
            {
                bgmCue.Stop(AudioStopOptions.Immediate);
                bgmCue.Dispose();
                bgmCue = null;
            }
        }

        public void PauseBgm()
        {
            if (bgmCue != null && bgmCue.IsPlaying)
            {
                bgmCue.Pause();
            }
        }

        public void ResumeBgm()
        {
            if (bgmCue != null && bgmCue.IsPaused)
            {
                bgmCue.Resume();
            }
        }

        /// <summary>
        /// Sets a per-frame step, so Update lowers bgmVolume from 1 to 0 over the given number of
        /// frames (60 gives -1/60). The cue itself is not stopped here.
        /// </summary>
        public void FadeOutBgm(int frame)
        {
            bgmVolumeVelocity = -1.0f / frame;
        }

        public Cue GetBgmCue()
        {
            // Returns null when no music has been started, or after stopBgm.
            return bgmCue;
        }
    }
}
