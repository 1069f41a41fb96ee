/*
 * Each LateUpdate, moves the sound source to the first live particle, treating that particle's
 * position as local to this object's transform.
 */
using UnityEngine;

public class DeadPursuerSound : MonoBehaviour
{
	private void LateUpdate()
	{
		if (this.particleSystem && this.particleSystem.IsAlive() && this.particleSystem.GetParticles(DeadPursuerSound.particles, 1) > 0 && this.sound)
		{
			this.sound.transform.position = base.transform.TransformPoint(DeadPursuerSound.particles[0].position);
		}
	}

	public ParticleSystem particleSystem;

	public JALVIRIOSoundSource sound;

	private static ParticleSystem.Particle[] particles = new ParticleSystem.Particle[1];
}
