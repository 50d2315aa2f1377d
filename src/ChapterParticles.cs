using UnityEngine;

/// <summary>
/// The chapter's particle effects, children of "ParticlesFront" and "ParticlesBack" named after them.
/// </summary>
public class ChapterParticles : MonoBehaviour {

	private static ChapterParticles instance;

	public static ChapterParticles Instance {
		get {
			if(instance == null)
				instance = FindObjectOfType(typeof (ChapterParticles)) as ChapterParticles;
			return instance;
		}
	}

	public void PlayParticle(string particleName, string holderName, bool loop = false)
	{
		Transform particle = transform.Find(holderName + "/" + particleName);
		if(particle == null)
		{
			Debug.Log("No particle named " + particleName + " in " + holderName);
			return;
		}
		ParticleSystem effect = particle.GetComponent<ParticleSystem>();
		effect.loop = loop;
		effect.Play();
	}

	public void StopParticle(string particleName, bool loop = false)
	{
		Transform particle = transform.Find("ParticlesFront/" + particleName);
		if(particle == null)
			particle = transform.Find("ParticlesBack/" + particleName);
		if(particle == null)
		{
			Debug.Log("No particle named " + particleName);
			return;
		}
		ParticleSystem effect = particle.GetComponent<ParticleSystem>();
		if(loop)
			effect.loop = false;
		effect.Stop();
	}
}
