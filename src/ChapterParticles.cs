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

	// The actions name no holder, so the effect stops in whichever holder has it.
	public void StopParticle(string particleName, bool loop = false)
	{
		bool found = false;
		foreach(string holderName in new[] { "ParticlesFront", "ParticlesBack" })
		{
			Transform particle = transform.Find(holderName + "/" + particleName);
			if(particle == null)
				continue;
			found = true;
			ParticleSystem effect = particle.GetComponent<ParticleSystem>();
			if(loop)
				effect.loop = false;
			effect.Stop();
		}
		if(!found)
			Debug.Log("No particle named " + particleName);
	}
}
