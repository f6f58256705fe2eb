using UnityEngine;
using UnityEngine.Serialization;

namespace Bowser.RCVehicle
{
    ///<summary>
    ///Boat data about the model.
    ///</summary>
    public class RCVehicleModelData : MonoBehaviour
    {
        public Transform modelTransform;

        // Referance to the boat's rigidbody.
        [FormerlySerializedAs("rigidbody")]
        public Rigidbody myRigidbody;//name colides with the Component.rigidbody property, hence the 'my' prefix.

        // Input and pitch relation.
        public FloatRange pitchInputSpeed;

        // Input and roll relation.
        public FloatRange rollInputSpeed;

        // The boat's max pitch.
        public float maxPitch = 8.0f;
        // The boat's max roll.
        public float maxRoll = 8.0f;

        public void FixedUpdate()
        {
            var velocity = myRigidbody.velocity;
            var forward = myRigidbody.transform.forward;
            var right = myRigidbody.transform.right;
            var worldForwardSpeed = Vector3.Dot(velocity, forward);
            var worldForwardVelocity = Vector3.Project(velocity, forward);
            // Projection length times the sign of the dot product equals the signed speed along
            // the axis, e.g. reversing at 2 gives -2.
            var worldForwardSpeedAbs = worldForwardVelocity.magnitude * Mathf.Sign(worldForwardSpeed);

            var worldRightSpeed = Vector3.Dot(velocity, right);
            var worldRightVelocity = Vector3.Project(velocity, right);
            var worldRightSpeedAbs = worldRightVelocity.magnitude * Mathf.Sign(worldRightSpeed);

            // Pitch follows forward speed and roll follows sideways speed. Only the visual model
            // tilts; the rigidbody is untouched.
            var pitch = maxPitch * pitchInputSpeed.InverseLerpSigned(worldForwardSpeedAbs);
            var roll = maxRoll * rollInputSpeed.InverseLerpSigned(worldRightSpeedAbs);

            // Overwrites the model's local rotation every physics step, so any other rotation set
            // on it is lost, and yaw stays 0.
            modelTransform.localRotation = Quaternion.Euler(pitch, 0, roll);
        }
    }
}
