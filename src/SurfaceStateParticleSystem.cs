/*
 * Plays the assigned particle system when the vehicle enters the configured surface state and
 * stops it when the vehicle leaves.
 */
using Bowser;
using UnityEngine;
using UnityEngine.Serialization;

namespace Bowser.RCVehicle
{
    public class SurfaceStateParticleSystem : SurfaceStateComponent
    {
        [FormerlySerializedAs("particleSystem")]
        public ParticleSystem surfaceParticleSystem;

        public override void OnStateEnabled()
        {
            surfaceParticleSystem.Play();
        }

        public override void OnStateDisabled()
        {
            surfaceParticleSystem.Stop();
        }
    }
}
