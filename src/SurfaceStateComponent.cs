/*
 * Base class for effects tied to one surface state. Subscribed to a vehicle's surface-state event,
 * it calls OnStateDisabled on leaving its state and OnStateEnabled on entering it.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Bowser.RCVehicle
{
    public abstract class SurfaceStateComponent : MonoBehaviour
    {
        public RCVehiclePhysicsData.SurfaceState surfaceState;

        public abstract void OnStateEnabled();

        public abstract void OnStateDisabled();

        public void OnSurfaceStateChanged(RCVehiclePhysicsData.SurfaceState oldSurfaceState, RCVehiclePhysicsData.SurfaceState newSurfaceState)
        {
            // Leaving is checked first. The event fires only on a real change, so the old and new
            // states cannot both match.
            if (oldSurfaceState == surfaceState)
            {
                OnStateDisabled();
            }
            else if (newSurfaceState == surfaceState)
            {
                OnStateEnabled();
            }
        }
    }
}
