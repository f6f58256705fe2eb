/*
 * Declares engine-audio callbacks for a vehicle's movement transitions: landing, lifting, reaching
 * max or zero speed, standing still, and starting or stopping forward, reverse or side
 * acceleration. Each call carries the vehicle's transform and an audio identifier string, and most
 * also carry a speed value.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Bowser.RCVehicle
{
    public interface IVehicleEngineAudioFeedbackTrigger
    {
        /// <summary>
        /// boatYSpeed is a vertical speed, separate from the boatSpeed that the acceleration
        /// callbacks receive.
        /// </summary>
        void OnBoatLand(Transform transform, string audioIdentifier, float boatYSpeed);
        void OnBoatLift(Transform transform, string audioIdentifier, float boatYSpeed);
        void OnStartAcceleration(Transform transform, string audioIdentifier, float boatSpeed);
        void OnStopAcceleration(Transform transform, string audioIdentifier, float boatSpeed);
        void OnReachedMaxSpeed(Transform transform, string audioIdentifier);
        void OnReachedZeroSpeed(Transform transform, string audioIdentifier);
        void OnHasStoodStillForXSeconds(Transform transform, string audioIdentifier);
        void OnStartReverseAcceleration(Transform transform, string audioIdentifier, float boatSpeed);
        void OnStopReverseAcceleration(Transform transform, string audioIdentifier, float boatSpeed);
        void OnStartSideAcceleration(Transform transform, string audioIdentifier, float boatSpeed);
        void OnStopSideAcceleration(Transform transform, string audioIdentifier, float boatSpeed);
    }
}
