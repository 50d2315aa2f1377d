using UnityEngine;

/// <summary>
/// The game's interface and phone sounds, one AudioSource each. Lives across scenes.
/// </summary>
public class SoundManager : MonoBehaviour {

	private static SoundManager instance;
	public AudioSource buttonClick;
	public AudioSource failSound;
	public AudioSource clockTicking;
	public AudioSource smsSound;
	public AudioSource phoneRinging;
	public AudioSource phoneDialing;
	public AudioSource successSound;

	public static SoundManager Instance {
		get {
			if(instance == null)
				instance = FindObjectOfType(typeof (SoundManager)) as SoundManager;
			return instance;
		}
	}

	void Awake()
	{
		GameObject.DontDestroyOnLoad(gameObject);
	}

	public void Play_ButtonClick()
	{
		buttonClick.Play();
	}

	public void Play_FailSound()
	{
		failSound.Play();
	}

	public void Play_ClockTicking()
	{
		clockTicking.Play();
	}

	public void Play_SmsSound()
	{
		smsSound.Play();
	}

	public void Play_PhoneRinging()
	{
		phoneRinging.Play();
	}

	public void Play_PhoneDialing()
	{
		phoneDialing.Play();
	}

	public void Play_SuccessSound()
	{
		successSound.Play();
	}

	// Stops the looping sounds (ringing, dialing, clock) when a new line comes.
	public void CheckAndStopSounds()
	{
		if(phoneRinging.isPlaying)
			phoneRinging.Stop();
		if(phoneDialing.isPlaying)
			phoneDialing.Stop();
		if(clockTicking.isPlaying)
			clockTicking.Stop();
	}
}
