/*
 * Loads WAV sound effects from Content/Sounds by name on first request and caches them in a
 * dictionary keyed by that name. Effects play as one-shots at FxVolume, while a single looped
 * instance plays the current song. That instance is tracked with its name so PlaySong can skip a
 * restart. StopSong disposes the instance, and DisposeObjects stops it before disposing the cached
 * effects it was made from.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace FarseerGames.FarseerXNAGame.Components.Sound
{
    /// <summary>
    /// Plays the game's sound effects and its looped songs. Both are WAV files under
    /// Content/Sounds, loaded by name on first use and kept.
    /// </summary>
    public class SoundManagerComponent : GameComponent
    {
        private const string SOUNDS_FOLDER = "Content/Sounds/";

        private Dictionary<string, SoundEffect> soundEffects = new Dictionary<string, SoundEffect>();
        private SoundEffectInstance song;
        private string songName;
        private float fxVolume = 1f;
        private float songVolume = 1f;

        /// <param name="soundBankName">The name of the game's sound bank.</param>
        public SoundManagerComponent(Game game, string soundBankName) : base(game) { }

        public float FxVolume
        {
            get { return fxVolume; }
            set { fxVolume = value; }
        }

        public float SongVolume
        {
            get { return songVolume; }
            set
            {
                songVolume = value;
                if (song != null)
                    song.Volume = value;
            }
        }

        public SoundEffect GetSoundEffect(string name)
        {
            SoundEffect soundEffect;
            // A miss loads the file and caches it; if loading throws, nothing is added, so the
            // next request tries again.
            if (!soundEffects.TryGetValue(name, out soundEffect))
            {
                soundEffect = SoundEffect.FromFile(SOUNDS_FOLDER + name + ".wav");
                soundEffects.Add(name, soundEffect);
            }
            return soundEffect;
        }

        public void PlayFX(string name)
        {
            // Pitch and pan are zero, and a later FxVolume change does not reach effects that are
            // already playing.
            GetSoundEffect(name).Play(fxVolume, 0f, 0f);
        }

        /// <summary>
        /// Plays the song looped, unless it is already playing.
        /// </summary>
        public void PlaySong(string name)
        {
            // The same name is restarted only once its instance is no longer playing, for example
            // when it was stopped or paused.
            if (name == songName && IsPlayingMusic())
                return;

            StopSong();
            // Each song gets its own instance over the shared cached effect, so stopping and
            // disposing it leaves the effect usable.
            song = GetSoundEffect(name).CreateInstance();
            song.IsLooped = true;
            song.Volume = songVolume;
            song.Play();
            songName = name;
        }

        public void StopSong()
        {
            if (song == null)
                return;
            song.Stop();
            song.Dispose();
            song = null;
            songName = null;
        }

        public bool IsPlayingMusic()
        {
            return song != null && song.State == SoundState.Playing;
        }

        public void DisposeObjects()
        {
            StopSong();
            foreach (SoundEffect soundEffect in soundEffects.Values)
                soundEffect.Dispose();
            soundEffects.Clear();
        }
    }
}
