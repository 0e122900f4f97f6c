/*
 * Plays the award sound once when the object starts, through an AudioSource added at runtime whose
 * volume comes from the MusicControl effects setting.
 */
using Assets.Resources.Scripts.Controls;
using Assets.Resources.Scripts.Utils;
using UnityEngine;

namespace Assets.Resources.Scripts.GameObjects.InterfaceShortScripts {

	/// <summary>
	/// звук показа объекта награды
	/// </summary>
	public class AwardSoundPlayOnAppear : MonoBehaviour {

		//путь к звуку, обязательно Resources/Sound/Award/award_sound
		private const string AWARD_SOUND_PATH = "Sound/Award/award_sound";

		void Start () {
			try {
				var source = gameObject.AddComponent<AudioSource>();
				// Needs a MusicControl in the scene; without one this throws, the catch logs it
				// and no sound plays.
				source.volume = FindObjectOfType<MusicControl>().getEffectsVolume();
				source.clip = UnityEngine.Resources.Load<AudioClip>(AWARD_SOUND_PATH);
				source.Play();
			} catch(System.Exception e) {
				SimpleLogger.Error("Award sound play error. ", e);
			}
		}
	}
}
