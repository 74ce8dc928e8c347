/*
 * Static helpers that map saved volume settings (0 to 100) onto XNA's global sound-effect and
 * music volumes. Every play or instance request first reapplies the saved effect volume, replacing
 * any relative volume set earlier.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;

namespace AvatarGrandPrix {
    sealed class Audio{
        public static void setSoundEffectVolume() { setSoundEffectVolume(Game1.mainStorage.gameSaveData.soundEffectVolume); }
        public static void setSoundEffectVolume(int value) {
            
            SoundEffect.MasterVolume=(float)value/100f;
        }
        public static void setSoundEffectVolumeRelativeToGameVolume(int value) {
            // Scales the saved effect volume by a percentage: value 50 with a saved 80 gives 0.5 ×
            // 0.8 = 0.4.
            SoundEffect.MasterVolume = value / 100f*(Game1.mainStorage.gameSaveData.soundEffectVolume/100f);
        }
        public static void playSoundEffect(SoundEffect s) { playSoundEffect(s, 1f, 0f);  }
        public static void playSoundEffect(SoundEffect s, float volume) { playSoundEffect(s, volume, 0f);  }
        public static void playSoundEffect(SoundEffect s, float volume, float pitch) {
            setSoundEffectVolume();
            // Volume is clamped to 0..1, pitch to -1..1, and pan is fixed at centre.
            s.Play(MathHelper.Clamp(volume, 0, 1), MathHelper.Clamp(pitch, -1, 1), 0);
        }
        public static SoundEffectInstance getSoundEffectInstance(SoundEffect s) {
            setSoundEffectVolume();
            return s.CreateInstance();
        }
        public static void setMediaPlayerVolume() { setMediaPlayerVolume(Game1.mainStorage.gameSaveData.musicVolume); }
        public static void setMediaPlayerVolume(int value) {
            MediaPlayer.IsMuted = value == 0;
            MediaPlayer.Volume = value / 100f;
        }
        public static void setMediaPlayerVolumeRelativeToGameVolume(int value) {
            // Mutes when either the given percentage or the saved music volume is zero.
            MediaPlayer.IsMuted = value*Game1.mainStorage.gameSaveData.musicVolume == 0;
            MediaPlayer.Volume = value / 100f*(Game1.mainStorage.gameSaveData.musicVolume/100f);
        }
        public static void playSong(Song s, bool repeat) {
            // Reapplies the saved music volume, so any relative setting is dropped when a new song
            // starts.
            setMediaPlayerVolume();
            MediaPlayer.IsRepeating = repeat;
            MediaPlayer.Play(s);
        }
    }
}
