/*
 * Turns trail emission on when the vehicle enters the configured surface state and off when it
 * leaves.
 */
using UnityEngine;

namespace Bowser.RCVehicle
{
    public class SurfaceStateTrailRenderer : SurfaceStateComponent
    {
        public TrailRenderer trailRenderer;
        /// <summary>
        /// When set, entering the state also erases any trail points left from earlier.
        /// </summary>
        public bool clearOnEnable;

        public override void OnStateEnabled()
        {
            trailRenderer.emitting = true;

            if (clearOnEnable)
            {
                trailRenderer.Clear();
            }
        }

        public override void OnStateDisabled()
        {
            trailRenderer.emitting = false;
        }
    }
}
