/*
 * Sounds are looked up by name on every call; a missing name logs a message and the call does
 * nothing.
 */
using UnityEngine;

/// <summary>
/// The chapter scene's sounds: one child AudioSource per sound, named after it, and the music.
/// </summary>
public class SoundManagerChapters : MonoBehaviour {

	private static SoundManagerChapters instance;
	public AudioSource bgMusic;

	public static SoundManagerChapters Instance {
		get {
			if(instance == null)
				instance = FindObjectOfType(typeof (SoundManagerChapters)) as SoundManagerChapters;
			return instance;
		}
	}

	private AudioSource FindSound(string soundName)
	{
		// Transform.Find with a plain name searches only direct children.
		Transform sound = transform.Find(soundName);
		if(sound == null)
		{
			Debug.Log("No sound named " + soundName);
			return null;
		}
		return sound.GetComponent<AudioSource>();
	}

	public void PlaySound(string soundName)
	{
		Play(soundName, false);
	}

	public void PlaySoundLoop(string soundName)
	{
		Play(soundName, true);
	}

	private void Play(string soundName, bool loop)
	{
		AudioSource sound = FindSound(soundName);
		if(sound != null)
		{
			// Loop is set on every play, so a sound once played looping plays only once when later
			// started with PlaySound.
			sound.loop = loop;
			sound.Play();
		}
	}

	/// <summary>
	/// Stopping ends the sound whether it was started looping or not.
	/// </summary>
	public void StopSound(string soundName)
	{
		AudioSource sound = FindSound(soundName);
		if(sound != null)
			sound.Stop();
	}

	public void StopBgMusic()
	{
		bgMusic.Stop();
	}

	public void PlayBgMusic()
	{
		bgMusic.Play();
	}
}
