/*
 * Turns each vehicle's engine power and speed into one-off audio events by comparing them with
 * previous values kept in parallel lists, one slot per vehicle index. The vehicle's owner runs
 * this in Tick, copying input into engine power while it holds the controller; other peers run the
 * same comparison whenever engine power arrives in OnPhotonSerializeView. Most events are
 * edge-triggered: a sound starts when a value crosses a threshold, and a flag keeps it from
 * repeating until the matching stop rearms it.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

namespace Bowser.RCVehicle
{
    /// <summary>
    /// RC engine audio handler based on our input and physics data.
    /// </summary>
    public class RCVehicleEngineAudioHandler : IBowserPunObservable
    {
        private IVehicleEngineAudioFeedbackTrigger audioTriggerHandler;
        /// <summary>
        /// Power above 0.01 counts as engaged, and speed below 0.01 counts as standing still.
        /// </summary>
        private const float speedThresholdConstant = 0.01f;

        //data
        private List<RCVehicleEngineAudioData> vehicles = new();
        private List<bool> isMaxSpeedPrevious = new (4);
        private List<bool> maxSpeedSoundOn = new (4);
        private List<bool> isZeroSpeedPrevious = new (4);
        private List<bool> hasCalledStopped = new (4);
        private List<int> zeroSpeedTimestamp = new (4);

        private List<float> forwardPowerPrevious = new (4);
        private List<float> reversePowerPrevious = new (4);
        private List<bool> reverseSoundOn = new (4);

        private List<float> sidePowerPrevious = new (4);
        private List<bool> sideSoundOn = new (4);

        /// <summary>
        /// vehicles, vehiclePhysics and controllers are read at the same index, so they must share
        /// order and hold at least vehicles.Count entries. Each vehicle also gets one slot in every
        /// state list, which keeps later index lookups in range.
        /// </summary>
        public RCVehicleEngineAudioHandler(
            List<RCVehicleEngineAudioData> vehicles,
            List<RCVehiclePhysicsData> vehiclePhysics,
            RCControllerData[] controllers,
            IVehicleEngineAudioFeedbackTrigger audioTriggerHandler)
        {
            this.vehicles = vehicles;

            for (var i = 0; i < vehicles.Count; i++)
            {
                var vehicle = vehicles[i];
                vehicle.index = i;
                vehicle.input = vehiclePhysics[i].inputState;
                vehicle.grabbable = controllers[i].grabbableData;
                vehicle.rigidbodySyncView = controllers[i].vehicle.rigidbodySyncView;

                // The vehicle is registered as the instance, and it comes back as the third
                // argument of OnPhotonSerializeView.
                vehicle.photonObservableProxy.AddHandlerTarget(this, vehicle);

                this.isMaxSpeedPrevious.Add(false);
                this.maxSpeedSoundOn.Add(false);
                this.isZeroSpeedPrevious.Add(false);
                this.hasCalledStopped.Add(false);
                this.zeroSpeedTimestamp.Add(0);

                this.forwardPowerPrevious.Add(0);
                this.reversePowerPrevious.Add(0);
                this.reverseSoundOn.Add(false);
                this.sidePowerPrevious.Add(0);
                this.sideSoundOn.Add(false);
            }

            this.audioTriggerHandler = audioTriggerHandler;
        }

        /// <summary>
        /// Clears the list handed to the constructor, which is the caller's own object, so Tick
        /// does nothing afterwards. Null entries and missing proxies are skipped.
        /// </summary>
        public void Stop()
        {
            foreach (var vehicle in vehicles)
            {
                if (vehicle != null)
                {
                    vehicle.photonObservableProxy?.RemoveHandlerTarget(this, vehicle);
                }
            }

            vehicles.Clear();
        }

        public void Tick()
        {
            for (var i = 0; i < vehicles.Count; i++)
            {
                var vehicle = vehicles[i];

                // Non-owners skip this; their sounds are driven by incoming stream data.
                if (!vehicle.networkOwnedObject.IsMine)
                {
                    continue;
                }

                // An owner that is not holding the controller keeps its last engine power values.
                if (vehicle.grabbable.IsLocallyGrabbed)
                {
                    vehicle.enginePowerForward = vehicle.input.forward;
                    vehicle.enginePowerReverse = vehicle.input.reverse;
                    vehicle.enginePowerX = vehicle.input.steer;
                }

                UpdateEngineSound(vehicle);
            }
        }

        private void UpdateEngineSound(RCVehicleEngineAudioData vehicle)
        {
            var index = vehicle.index;
            var forwardPower = vehicle.enginePowerForward;
            var reversePower = vehicle.enginePowerReverse;
            var sidePower = vehicle.enginePowerX;
            var isForward = forwardPower > speedThresholdConstant;
            var isReverse = reversePower > speedThresholdConstant;
            float velocityMagnitude = 0;

            // The holder reads its own rigidbody; everyone else uses the velocity from the
            // rigidbody sync.
            if (vehicle.grabbable.IsLocallyGrabbed)
            {
                velocityMagnitude = vehicle.physicsData.myRigidbody.velocity.magnitude;
            }
            else
            {
                velocityMagnitude = vehicle.rigidbodySyncView.syncedVelocity.magnitude;
            }

            // Check max speed
            var isMaxSpeed = velocityMagnitude > 1.5f;

            // Fires once, on the tick speed passes 1.5 while forward is engaged, and stays blocked
            // until forward power drops and the stop-acceleration branch clears maxSpeedSoundOn.
            if (maxSpeedSoundOn[index] == false && isForward && isMaxSpeed && isMaxSpeedPrevious[index] == false)
            {
                audioTriggerHandler.OnReachedMaxSpeed(vehicle.transform, vehicle.audioIdentifier);
                maxSpeedSoundOn[index] = true;
            }

            isMaxSpeedPrevious[index] = isMaxSpeed;

            // Check im still
            var isZeroSpeed = velocityMagnitude < speedThresholdConstant;

            // Fires on the first tick below the threshold and stamps the server time the rest
            // began.
            if (isZeroSpeed && isZeroSpeedPrevious[index] == false)
            {
                audioTriggerHandler.OnReachedZeroSpeed(vehicle.transform, vehicle.audioIdentifier);
                zeroSpeedTimestamp[index] = PhotonNetwork.ServerTimestamp;
            }

            isZeroSpeedPrevious[index] = isZeroSpeed;

            // Time before calling im stopped
            var zeroSpeedDurationMilliseconds = 2000;
            // Example: speed reaches zero at server time 50000, and from 52000 on, with no side
            // sound playing, the stood-still event fires once. hasCalledStopped then blocks it
            // until a forward, reverse or side start clears the flag.
            if (hasCalledStopped[index] == false && isZeroSpeed && sideSoundOn[index] == false && PhotonNetwork.ServerTimestamp - zeroSpeedTimestamp[index] >= zeroSpeedDurationMilliseconds)
            {
                audioTriggerHandler.OnHasStoodStillForXSeconds(vehicle.transform, vehicle.audioIdentifier);
                hasCalledStopped[index] = true;
            }

            // Power increased from previous state
            // Forward acceleration
            if (isForward && forwardPowerPrevious[index] < speedThresholdConstant)
            {
                audioTriggerHandler.OnStartAcceleration(vehicle.transform, vehicle.audioIdentifier, velocityMagnitude);
                hasCalledStopped[index] = false;
                // Restarting the zero-speed clock means the stood-still event needs another full
                // 2000 ms of rest after this press.
                zeroSpeedTimestamp[index] = PhotonNetwork.ServerTimestamp;
            }

            // Power decreased to zero from previous state
            if (isForward == false && forwardPowerPrevious[index] > speedThresholdConstant)
            {
                audioTriggerHandler.OnStopAcceleration(vehicle.transform, vehicle.audioIdentifier, velocityMagnitude);
                maxSpeedSoundOn[index] = false;
            }

            // Reverse start
            if (reverseSoundOn[index] == false && isReverse && reversePower > reversePowerPrevious[index])
            {
                // Starts when reverse is engaged and higher than last tick; reverseSoundOn blocks
                // repeats while it is held.
                audioTriggerHandler.OnStartReverseAcceleration(vehicle.transform, vehicle.audioIdentifier, velocityMagnitude);
                hasCalledStopped[index] = false;
                zeroSpeedTimestamp[index] = PhotonNetwork.ServerTimestamp;
                reverseSoundOn[index] = true;
            }

            // Reverse stop
            if (reverseSoundOn[index] && isReverse == false && reversePowerPrevious[index] > 0 && reversePowerPrevious[index] > reversePower)
            {
                // Example: reverse 0.5 last tick and 0 now ends the sound.
                audioTriggerHandler.OnStopReverseAcceleration(vehicle.transform, vehicle.audioIdentifier, velocityMagnitude);
                reverseSoundOn[index] = false;
            }

            // Side acceleration
            if (sideSoundOn[index] == false && isForward == false && isReverse == false && sidePower != 0)
            {
                // Plays only for pure steering, with forward and reverse both disengaged.
                audioTriggerHandler.OnStartSideAcceleration(vehicle.transform, vehicle.audioIdentifier, velocityMagnitude);
                hasCalledStopped[index] = false;
                zeroSpeedTimestamp[index] = PhotonNetwork.ServerTimestamp;
                sideSoundOn[index] = true;
            }

            // | binds tighter than &&, so this reads sideSoundOn && (steer is 0 or forward engaged
            // or reverse engaged), and pressing throttle hands the sound over to the acceleration
            // events.
            if (sideSoundOn[index] && sidePower == 0 | isForward | isReverse)
            {
                audioTriggerHandler.OnStopSideAcceleration(vehicle.transform, vehicle.audioIdentifier, velocityMagnitude);
                zeroSpeedTimestamp[index] = PhotonNetwork.ServerTimestamp;
                sideSoundOn[index] = false;
            }

            // Stored after all the checks, so every comparison above used last tick's values.
            forwardPowerPrevious[index] = forwardPower;
            reversePowerPrevious[index] = reversePower;
            sidePowerPrevious[index] = sidePower;

            // Landing sound
            if (vehicle.physicsData.isGrounded && vehicle.physicsData.isGroundedPrevious == false)
            {
                // Landing is the rising edge of isGrounded in the physics data; the vertical speed
                // at that moment is passed on.
                audioTriggerHandler.OnBoatLand(vehicle.vehicleTransform, vehicle.audioIdentifier, vehicle.physicsData.myRigidbody.velocity.y);
            }
        }

        /// <summary>
        /// Writer and reader must keep the order forward, reverse, X. On receipt the sound is
        /// updated at once, so remote audio changes at the rate stream updates arrive rather than
        /// once per frame.
        /// </summary>
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info, UnityEngine.Object instance)
        {
            var vehicle = (RCVehicleEngineAudioData)instance;
            if (stream.IsWriting)
            {
                stream.SendNext(vehicle.enginePowerForward);
                stream.SendNext(vehicle.enginePowerReverse);
                stream.SendNext(vehicle.enginePowerX);
            }
            else
            {
                vehicle.enginePowerForward = (float)stream.ReceiveNext();
                vehicle.enginePowerReverse = (float)stream.ReceiveNext();
                vehicle.enginePowerX = (float)stream.ReceiveNext();

                UpdateEngineSound(vehicle);
            }
        }
    }
}
