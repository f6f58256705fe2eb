/*
 * Holds the per-vehicle tuning and runtime state that RCVehiclePhysicsHandler reads and writes on
 * each physics step. The handler's constructor fills inputState and initialPosition. Its tick sets
 * drivePower, the grounded flags and airFrameCounter, and clears isInContact at the end.
 * OnCollisionStay sets isInContact again on the next step the body touches something.
 * SetSurfaceState raises OnSurfaceStateChanged on each transition, and Clear drops every
 * subscriber.
 */
using System;
using Bowser;
using InspectorToolkit;
using UnityEngine;
using UnityEngine.Serialization;

namespace Bowser.RCVehicle
{
    public class RCVehiclePhysicsData : MonoBehaviour, IDataLifecycle
    {
        [FormerlySerializedAs("rigidbody")]
        public Rigidbody myRigidbody;

        [Header("Drive Force")]
        public AnimationCurve driveForceCurve                   = AnimationCurve.Linear(-1f, -1f, 1f, 1f);
        public float forwardDriveForceRateOfChange              = 1f;
        public float reverseDriveForceRateOfChange              = 1f;
        public float idleDriveForceRateOfChange                 = 1f;
        public float driveForceRateOfChange                     = 0.1f;
        public float forwardMaxSpeed                            = 5f;
        public float reverseMaxSpeed                            = 3f;
        /// <summary>
        /// Multiplies the ramp rate while the target drive input and the current one have opposite
        /// signs. With 2, a forward rate of 1 becomes 2 units per second.
        /// </summary>
        public float directionChangeDriveForceScalar            = 2f;
        [NonSerialized, ShowInInspector]
        public float driveForceInput                            = 0f;

        [Header("Turn")]
        public float turnSpeed              = 30f;
        /// <summary>
        /// Multiplies turn torque when steering opposes the current yaw spin.
        /// </summary>
        public float turnChangeScalar       = 2f;

        [Header("Drag")]
        public DragData airDrag;
        public DragData groundDrag;

        [Header("Gravity")]
        public bool enableCustomGravity;

        [ConditionalField("enableCustomGravity")]
        public Vector3 customGravity = new Vector3(0f, 9.81f, 0f);

        [Header("Buoyancy")]
        public bool enableBuoyancy;

        [ConditionalField("enableBuoyancy")]
        public float buoyancyWorldY;

        [ConditionalField("enableBuoyancy")]
        public float buoyancyStiffness = 1f;

        [ConditionalField("enableBuoyancy")]
        public float buoyancyDamping = 1f;

        [Header("Stay Upright")]
        public bool enableStayUpright;

        [ConditionalField("enableStayUpright")]
        public float stayUprightSpeed = 0.03f;

        [Header("Debug")]
        public bool debugDrawForces;

        [NonSerialized, ShowInInspector]
        public RCVehicleInputState inputState;

        [NonSerialized, ShowInInspector]
        public Vector3 initialPosition;

        /// <summary>
        /// Counts consecutive fixed steps spent above buoyancyWorldY. The surface state stays
        /// Grounded until this reaches 10.
        /// </summary>
        [NonSerialized, ShowInInspector]
        public int airFrameCounter;

        /// <summary>
        /// Set by OnCollisionStay and cleared at the end of each handler tick, so it reflects only
        /// contacts reported since the previous tick.
        /// </summary>
        [NonSerialized, ShowInInspector]
        public bool isInContact;

        [NonSerialized, ShowInInspector]
        public bool isGrounded;

        [NonSerialized]
        public bool isGroundedPrevious;

        /// <summary>
        /// Signed drive value, already scaled by a max speed. It is multiplied by the forward
        /// vector and added as a velocity change while grounded.
        /// </summary>
        [NonSerialized]
        public float drivePower;

        [NonSerialized, ShowInInspector]
        public SurfaceState surfaceState;


        public event Action<SurfaceState, SurfaceState> OnSurfaceStateChanged;
        
        /// <summary>
        /// Sets the surface state. Raises <see cref="OnSurfaceStateChanged"/> event
        /// when the passed state is different than the vehicles current.
        /// </summary>
        public void SetSurfaceState(SurfaceState newSurfaceState)
        {
            // Compared before assigning, so subscribers receive both the old and new state. A
            // repeated call with the same state raises nothing.
            if (surfaceState != newSurfaceState)
            {
                OnSurfaceStateChanged?.Invoke(surfaceState, newSurfaceState);
            }
            surfaceState = newSurfaceState;
        }
        
        /// <summary>
        /// Play-mode inspector button. It uses the position recorded by the handler's constructor;
        /// before that runs, initialPosition is the zero vector.
        /// </summary>
        [ButtonMethod(PlayModeVisibility.OnlyPlayMode, ButtonMethodDrawOrder.AfterInspector)]
        private void ResetToInitialPosition()
        {
            myRigidbody.MovePosition(initialPosition);
            // Zeroing both velocities stops the body from carrying its momentum away from the
            // reset point.
            myRigidbody.velocity = Vector3.zero;
            myRigidbody.angularVelocity = Vector3.zero;
        }


        /// <summary>
        /// Unity calls this on each physics step the body keeps touching a collider. The handler
        /// reads the flag for its stay-upright rule.
        /// </summary>
        public void OnCollisionStay(Collision collision)
        {
            isInContact = true;
        }

        public void Clear()
        {
            // Removes every subscriber at once; the handler's Stop calls this for each vehicle.
            OnSurfaceStateChanged = null;
        }

        [Serializable]
        public struct DragData
        {
            public float velocityDrag;
            public float lateralVelocityDrag;
            public float angularDrag;
        }

        /// <summary>
        /// Grounded is the first member, so a new surfaceState starts as Grounded. The handler only
        /// ever sets Grounded or InAir.
        /// </summary>
        public enum SurfaceState
        {
            Grounded,
            InAir,
            None,
        }
    }
}
