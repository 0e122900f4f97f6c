/*
 * Plays looping background music and one-shot interface sounds through two AudioSources added to a
 * single object that survives scene loads. The sources are static, so static methods such as
 * playMusic, stop and playPageSlipSound reach the same sources from any script, while the instance
 * methods suit UI event bindings. Nothing plays until Start has created the sources.
 */
using System;
using Assets.Resources.Scripts.Sources;
using UnityEngine;
using Assets.Resources.Scripts.Utils;

namespace Assets.Resources.Scripts.Controls
{
    public class MusicControl : MonoBehaviour
    {
        private const string MIGHT_CLICK_SOUND_PATH = "Sound/Menu/buttons/might_button_blick";
        private const string PAGE_SLIP_SOUND = "Sound/Quests/page_slip";
        private const string HARD_CLICK_SOUND_PATH = "Sound/Menu/buttons/hard_button_click";
        private const string MAIN_BCKGR_PATH = "Sound/Menu/menu_bckgr_loop";

        private static AudioSource audioSourceBackground;
        private static AudioSource audioSourceSounds;

        public void setMusicVolume(float volume)
        {
            audioSourceBackground.volume = volume;
        }

        public void setSoundVolume(float volume)
        {
            audioSourceSounds.volume = volume;
        }

        public void playMightClick()
        {
            playSound(MIGHT_CLICK_SOUND_PATH);
        }

        public static void playPageSlipSound()
        {
            playSound(PAGE_SLIP_SOUND);
        }

        public void playHardClick()
        {
            playSound(HARD_CLICK_SOUND_PATH);
        }

        /// <summary>
        /// Returns 0 until Start has created the source; the volume setters have no such check and
        /// need Start to have run first.
        /// </summary>
        public float getMusicVolume()
        {
            if (audioSourceBackground != null)
            {
                return audioSourceBackground.volume;
            }

            return 0f;
        }

        public float getEffectsVolume()
        {
            if (audioSourceSounds != null)
            {
                return audioSourceSounds.volume;
            }

            return 0f;
        }

        /// <summary>
        /// Each call swaps the clip on the single effects source, so a new sound cuts off one that
        /// is still playing. Exceptions are written to the Unity log and swallowed.
        /// </summary>
        private static void playSound(string path)
        {
            try
            {
                audioSourceSounds.clip = UnityEngine.Resources.Load<AudioClip>(path);
                audioSourceSounds.Play();
            }
            catch (Exception ex)
            {
                Debug.Log("Sound play problem: " + ex.Message);
            }
        }

        private void playMainBackgroundTheme(string path)
        {
            try
            {
                audioSourceBackground.Stop();
                audioSourceBackground.clip = UnityEngine.Resources.Load<AudioClip>(path);
                audioSourceBackground.Play();
            }
            catch (Exception ex)
            {
                Debug.Log("Background play problem: " + ex.Message);
            }
        }

        /// <summary>
        /// Keeps this object, and the AudioSources added to it, across scene changes.
        /// </summary>
        void Awake()
        {
            DontDestroyOnLoad(transform.gameObject);
        }

        void Start()
        {
            // The background source loops its track, while the effects source plays each clip
            // once.
            audioSourceBackground = gameObject.AddComponent<AudioSource>();
            audioSourceBackground.loop = true;
            audioSourceBackground.playOnAwake = true;

            audioSourceSounds = gameObject.AddComponent<AudioSource>();
            audioSourceSounds.loop = false;
            audioSourceSounds.playOnAwake = true;

            playMainBackgroundTheme(MAIN_BCKGR_PATH);
        }

        public static void stop()
        {
            if (audioSourceBackground != null)
            {
                audioSourceBackground.Stop();
            }
        }

        public static void playMusic(string clipName)
        {
            try
            {
                // A null or empty name is logged, and the current track keeps playing.
                if (string.IsNullOrEmpty(clipName))
                {
                    SimpleLogger.Error("Wrong name of clip: " + clipName);
                    return;
                }
                audioSourceBackground.Stop();
                // Quest tracks are loaded by name from Sound/QuestBackground, after the previous
                // track has been stopped.
                audioSourceBackground.clip = UnityEngine.Resources.Load<AudioClip>("Sound/QuestBackground/" + clipName);
                audioSourceBackground.Play();
            }
            catch (Exception e)
            {
                SimpleLogger.Error("Error during playing clip with name: " + clipName, e);
            }
        }
    }
}
