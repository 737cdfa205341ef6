/*
 * Wraps XACT audio. The constructor loads one audio engine, one sound bank and three wave banks
 * from fixed content paths. Music and background sound each keep a single current Cue, which is
 * stopped before a new one starts. Sound effects build up in a list that Update clears of cues
 * that have stopped playing. All cues are looked up by name in the sound bank.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;

namespace TEA
{
    public class Sound
    {
        public AudioEngine audio_engine;
        public WaveBank bgmusic;
        public WaveBank soundfx;
        public WaveBank bgsound;
        public SoundBank sound_bank;
        public Cue bgm;
        public Cue bgs;
        public List<Cue> sfx;

        public Sound()
        {
            // Create our audio engine, wave banks, and sound banks.
            this.audio_engine = new AudioEngine("Content\\Audio\\Music_Archive.xgs");
            this.sound_bank = new SoundBank(this.audio_engine, "Content\\Audio\\Sound.xsb");
            this.bgmusic = new WaveBank(this.audio_engine, "Content\\Audio\\BGM.xwb");
            this.bgsound = new WaveBank(this.audio_engine, "Content\\Audio\\BGS.xwb");
            this.soundfx = new WaveBank(this.audio_engine, "Content\\Audio\\SFX.xwb");

            this.sfx = new List<Cue>();
        }

        public void Update(GameTime gametime)
        {
            // This pruning only happens when Update is called, so until then the list holds every
            // effect played.
            sfx.RemoveAll(c1 => c1.IsPlaying == false);
        }

        public void Load(string first_song)
        {
        }

        public void PlayMusic(string song_name)
        {
           // Stopping first means only one music cue plays at a time.
           StopMusic();

           bgm = sound_bank.GetCue(song_name);

           bgm.Play();
        }

        public void StopMusic()
        {
            // When no music has played, bgm is null and Stop throws; the empty catch swallows that
            // and any other error, so StopMusic can be called when nothing is playing.
            try
            {
                this.bgm.Stop(AudioStopOptions.Immediate);
                this.bgm = null;
                this.audio_engine.Update();
            }
            catch
            {
            }
        }

        public void PauseMusic()
        {
            // Unlike StopMusic, this has no guard, so calling it before any music has played
            // throws.
            this.bgm.Pause();
        }


        public void PlayBGSound(string cue_name)
        {
            StopBGSound();

            bgs = sound_bank.GetCue(cue_name);

            bgs.Play();
        }

        public void StopBGSound()
        {
            try
            {
                // The same pattern as StopMusic: with no background sound, the exception from the
                // null cue is swallowed.
                this.bgs.Stop(AudioStopOptions.Immediate);
                this.bgs = null;
                this.audio_engine.Update();
            }
            catch
            {
            }
        }

        public void PlaySfx(string cue_name)
        {
            // GetCue returns a new cue on each call, so the same effect can overlap itself, and
            // the list keeps each cue until Update finds it has stopped.
            this.sfx.Add(this.sound_bank.GetCue(cue_name));
            sfx[sfx.Count-1].Play();
        }

        public void StopSfx()
        {
        }
    }
}
