/*
 * Steps the physics of a fixed set of RC vehicles. Each FixedTick runs one pass per vehicle: it
 * ramps drive input, applies buoyancy, gravity, drag, drive and turn as velocity changes, levels
 * the hull and updates the surface state. Input is ignored while raceInfo reports Countdown. The
 * constructor must run first, because it creates each vehicle's inputState and records its start
 * position. Stop clears every vehicle's surface-state subscribers.
 */
using System.Collections.Generic;
using Bowser;
using UnityEngine;

namespace Bowser.RCVehicle
{
    public class RCVehiclePhysicsHandler
    {
        private List<RCVehiclePhysicsData> vehicles;
        private RCRaceInfo raceInfo;

        public RCVehiclePhysicsHandler(IEnumerable<RCVehiclePhysicsData> vehicles, RCRaceInfo raceInfo)
        {
            // Copies the sequence into the handler's own list, so later changes to the caller's
            // collection do not change which vehicles are stepped.
            this.vehicles = new List<RCVehiclePhysicsData>(vehicles);
            this.raceInfo = raceInfo;

            foreach (var vehicle in vehicles)
            {
                // Replaces any existing input state. Anything still holding the old object must
                // fetch the new one after construction.
                vehicle.inputState      = new RCVehicleInputState();
                vehicle.initialPosition = vehicle.myRigidbody.position;
            }
        }

        public void FixedTick()
        {
            foreach (var vehicle in vehicles)
            {
                // Depends only on the shared race state, so all vehicles are locked out together
                // during the countdown.
                var canUseInput = raceInfo.raceState != RaceState.Countdown;

                FixedTickVehicle(vehicle, canUseInput);
            }
        }

        private void FixedTickVehicle(RCVehiclePhysicsData vehicle, bool canUseInput)
        {
            var dt = Time.fixedDeltaTime;

            var accelAndBrakeData = vehicle.inputState;

            // 0.1 acts as a dead zone, so a slight press neither drives the vehicle nor counts as
            // pressing.
            var isAccelerating      = accelAndBrakeData.forward > 0.1f;
            var isBraking           = accelAndBrakeData.reverse > 0.1f;

            var boatPosition    = vehicle.myRigidbody.transform.position;
            var boatForward     = vehicle.myRigidbody.transform.forward;
            var boatRight       = vehicle.myRigidbody.transform.right;

            if (canUseInput)
            {
                var driveInput = 0f;
                var rateOfChange = vehicle.idleDriveForceRateOfChange;
                // Pressing both or neither targets zero at the idle rate. For example, forward 0.8
                // with reverse 0 targets 0.8 at forwardDriveForceRateOfChange.
                if (isAccelerating && !isBraking)
                {
                    driveInput = accelAndBrakeData.forward;
                    rateOfChange = vehicle.forwardDriveForceRateOfChange;
                }
                else if (isBraking && !isAccelerating)
                {
                    driveInput = -accelAndBrakeData.reverse;
                    // Mathf.Abs removes this sign below, so only the magnitude of each rate
                    // matters.
                    rateOfChange = -vehicle.reverseDriveForceRateOfChange;
                }

                // Example: a current input of 0.5 and a target of -1 differ in sign. With scalar 2
                // and reverse rate 1, the input moves 2 per second and reaches zero in 0.25 s.
                if (IsSignDifferent(driveInput, vehicle.driveForceInput))
                {
                    rateOfChange *= vehicle.directionChangeDriveForceScalar;
                }

                // MoveTowards never overshoots, so the ramp stops exactly at driveInput.
                vehicle.driveForceInput = Mathf.MoveTowards(vehicle.driveForceInput, driveInput, dt * Mathf.Abs(rateOfChange));
            }
            else
            {
                // Resetting instead of freezing means the vehicle starts from zero drive when the
                // countdown ends.
                vehicle.driveForceInput = 0f;
            }

            var driveForceInputCurveValue = vehicle.driveForceCurve.Evaluate(vehicle.driveForceInput);
            // With the default curve and speeds, an input of -0.5 gives -0.5 * 3 = -1.5, and an
            // input of 0.5 gives 0.5 * 5 = 2.5.
            if (driveForceInputCurveValue < 0)
            {
                vehicle.drivePower = driveForceInputCurveValue * vehicle.reverseMaxSpeed;
            }
            else
            {
                vehicle.drivePower = driveForceInputCurveValue * vehicle.forwardMaxSpeed;
            }

            var velocity            = vehicle.myRigidbody.velocity;
            var velocityNormalized  = velocity.normalized;
            // Scales the whole velocity by how sideways it points. Moving straight sideways keeps
            // the full velocity, straight ahead gives zero, and at rest normalized is zero, so the
            // result is zero.
            var lateralVelocity     = velocity * Mathf.Abs(Vector3.Dot(velocityNormalized, boatRight));

            var force = Vector3.zero;

            // Grounded/In Air

            vehicle.isGroundedPrevious  = vehicle.isGrounded;
            // Grounded by default, and only the buoyancy branch can mark the vehicle airborne.
            // With buoyancy off, the vehicle is always treated as grounded.
            vehicle.isGrounded          = true;

            if (vehicle.enableBuoyancy)
            {
                if (boatPosition.y < vehicle.buoyancyWorldY)
                {
                    var displacement        = boatPosition.y - vehicle.buoyancyWorldY;
                    var targetDisplacement  = 0f;
                    // A damped spring toward the water line. Example: 0.2 below the line, with
                    // stiffness 1, damping 1 and vertical speed -0.5, gives 0.2 + 0.5 = 0.7
                    // upward.
                    var buoyancy = -vehicle.buoyancyStiffness * (displacement - targetDisplacement) - vehicle.buoyancyDamping * velocity.y;

                    force += Vector3.up * buoyancy;

                    vehicle.airFrameCounter = 0;
                }
                else
                {
                    vehicle.isGrounded = false;
                    vehicle.airFrameCounter++;
                }
            }

            // Gravity

            if (vehicle.enableCustomGravity && !vehicle.isGrounded)
            {
                // Custom gravity is skipped while grounded, which leaves buoyancy as the only
                // vertical force this handler adds then.
                force += -vehicle.customGravity;
            }

            // Drag

            var drag = vehicle.isGrounded ? vehicle.groundDrag : vehicle.airDrag;
            // Rigidbody drag is overwritten every tick, so the DragData in use replaces any values
            // set on the Rigidbody itself.
            vehicle.myRigidbody.drag           = drag.velocityDrag;
            vehicle.myRigidbody.angularDrag    = drag.angularDrag;

            var dragForce = -lateralVelocity * drag.lateralVelocityDrag;

            var turnTorque = 0f;
            if (canUseInput)
            {
                turnTorque = accelAndBrakeData.steer * vehicle.turnSpeed;
                // Compares against the current yaw spin, so steering against an existing turn is
                // multiplied by turnChangeScalar.
                if (IsSignDifferent(turnTorque, vehicle.myRigidbody.angularVelocity.y))
                {
                    turnTorque *= vehicle.turnChangeScalar;
                }
            }

            var driveForce = boatForward * vehicle.drivePower;
            // Drive and lateral drag act only while grounded. Airborne, this handler adds nothing
            // but custom gravity.
            if (vehicle.isGrounded)
            {
                force += driveForce;
                force += dragForce;
            }

            // VelocityChange ignores mass and is applied once per fixed step, so these values are
            // speed changes per step, not per second.
            vehicle.myRigidbody.AddForce(force, ForceMode.VelocityChange);
            vehicle.myRigidbody.AddRelativeTorque(0f, turnTorque, 0f, ForceMode.VelocityChange);

            // Stay Upright
            if (vehicle.enableStayUpright)
            {
                // Levelling is skipped only when the vehicle is airborne and touching a collider.
                if (vehicle.isGrounded || !vehicle.isInContact)
                {
                    vehicle.myRigidbody.MoveRotation(
                        Quaternion.Slerp(
                            vehicle.myRigidbody.rotation
                            , Quaternion.Euler(0f, vehicle.myRigidbody.rotation.eulerAngles.y, 0f)
                            , vehicle.stayUprightSpeed));
                }
            }

            // Stays Grounded while airFrameCounter is 1 to 9, so hops shorter than 10 fixed steps
            // do not change the state; the 10th airborne step switches it to InAir.
            var newState = (vehicle.isGrounded || vehicle.airFrameCounter < 10 ? RCVehiclePhysicsData.SurfaceState.Grounded : RCVehiclePhysicsData.SurfaceState.InAir);
            vehicle.SetSurfaceState(newState);

            // Cleared after use. OnCollisionStay sets it again during the next physics step if the
            // contact continues.
            vehicle.isInContact = false;
        }

        private bool IsSignDifferent(float a, float b)
        {
            // Returns false when either value is zero, so starting from rest never triggers the
            // direction-change scalars.
            return ((a < 0f && b > 0f) || (a > 0f && b < 0f));
        }

        public void Stop()
        {
            foreach (var vehicle in vehicles)
            {
                vehicle.Clear();
            }
        }
    }
}
